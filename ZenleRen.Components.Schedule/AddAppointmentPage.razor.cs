/*
 * Renders a form inside a Radzen dialog that creates an event on the signed-in user's Microsoft
 * Graph calendar. Parameters and input callbacks all write into one shared ZenleRenAppointment,
 * and an optional recurrence is picked through a second dialog and kept in Recurrance until
 * submit. On Save, OnSubmit turns the model into a Graph Event, posts it, copies the returned Id
 * into the model and closes the dialog with that model. Cancel closes the dialog with null, so the
 * opener can tell the two outcomes apart. The markup is written by hand in BuildRenderTree rather
 * than in Razor.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Graph.Models;
using Microsoft.Graph;
using Microsoft.Extensions.Localization;

using Radzen;
using Radzen.Blazor;

using static ZenleRen365.Shared.ZenleRenConstants;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public class AddAppointmentPage : ComponentBase
    {
        /// <summary>
        /// CSS class strings shared by the Title, Start and End rows so that their label, cell and
        /// input styling stay identical.
        /// </summary>
        private const string LabelClass = "block text-sm font-medium text-gray-700 sm:mt-px sm:pt-2";
        private const string FieldClass = "mt-1 sm:col-span-2 sm:mt-0";
        private const string InputClass = "block w-full max-w-lg rounded-md border-gray-300 shadow-sm focus:border-indigo-500 focus:ring-indigo-500 sm:max-w-xs sm:text-sm";

        /// <summary>
        /// Injected services. _graph posts the event, thisUser supplies the attendee for recurring
        /// events, Loc resolves every visible label by key, and _dialogService closes this dialog
        /// and opens the recurrence dialog.
        /// </summary>
        [Inject]
        private ILogger<AddAppointmentPage> _SysLogger { get; set; }
        [Inject]
        ZenleRenUser thisUser { get; set; }
        [Inject]
        private DialogService _dialogService { get; set; }
        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject]
        private GraphServiceClient _graph { get; set; }

        /// <summary>
        /// The Start parameter has no backing field of its own and reads and writes model.Start
        /// directly. Setting it also sets End to one hour later, so Start 09:00 gives End 10:00
        /// until OnParametersSet applies the End parameter.
        /// </summary>
        [Parameter]
        public DateTime Start
        {
            get { return model.Start; }
            set
            {
                model.Start = value;
                model.End = value.AddHours(1);
            }
        }
        /// <summary>
        /// Optional end time. When it is null, OnParametersSet derives End from Start, so 09:00
        /// gives 10:00.
        /// </summary>
        [Parameter]
        public DateTime? End { get; set; }

        /// <summary>
        /// The single object bound to every input. The input callbacks mutate it in place, and
        /// OnSubmit returns it through the dialog result.
        /// </summary>
        ZenleRenAppointment model = new ZenleRenAppointment();
        [Parameter]
        public DialogService? DialogService { get; set; }
        DateTime? startPicked;

        /// <summary>
        /// Set only by MakeRecurring. It stays null until a pattern dialog returns a result, and
        /// that null is what OnSubmit uses to choose the non-recurring branch.
        /// </summary>
        private ZenleRenRecurrance Recurrance { get; set; }

        /// <summary>
        /// Blazor assigns parameters before this runs, so model.End is taken from the End
        /// parameter. This replaces the Start + 1 hour that the Start setter stored. If the caller
        /// omits End, it is one hour after Start.
        /// </summary>
        protected override void OnParametersSet()
        {
            _SysLogger.LogDebug($"START: {Start}");
            // With End passed as 11:00 and Start as 09:00, this leaves model.End at 11:00 and not
            // at the setter's 10:00.
            model.Start = Start;
            model.End = End ?? Start.AddHours(1);
            SetStartPicked(Start);
        }

        private void SetStartPicked(DateTime? value)
        {
            startPicked = value;
        }

        /// <summary>
        /// Bound to a ButtonType.Button, so it closes the dialog without triggering the form's
        /// Submit.
        /// </summary>
        private void Cancel()
        {
            _dialogService.Close(null);
        }

        /// <summary>
        /// The parameter hides the model field of the same name. The event is built from the value
        /// the form hands to Submit.
        /// </summary>
        private async Task OnSubmit(ZenleRenAppointment model)
        {
            Event e = new Event();
            // The two branches build the same subject, body, times and location. Only the
            // recurring branch adds a Recurrence and a single required attendee, so a
            // non-recurring event is posted with no attendees list.
            if(Recurrance != null)
            {
                _SysLogger.LogDebug($"Adding item with recurrance");
                e = new Event
                {
                    Subject = model.Title,
                    Body = new ItemBody
                    {
                        ContentType = BodyType.Text,
                        Content = model.Details
                    },
                    Start = new DateTimeTimeZone
                    {
                        DateTime = model.Start.ToString("yyyy-MM-ddTHH:mm:ss.000000"),
                        TimeZone = TimeZoneInfo.Local.Id
                    },
                    End = new DateTimeTimeZone
                    {
                        DateTime = model.End.ToString("yyyy-MM-ddTHH:mm:ss.000000"),
                        TimeZone = TimeZoneInfo.Local.Id
                    },
                    Location = new Location
                    {
                        DisplayName = model.Location
                    },
                    Recurrence = new PatternedRecurrence
                    {
                        Pattern = Recurrance.Recurrance,
                        Range = Recurrance.RecurrenceRange
                    },
                    Attendees = new List<Attendee>
                        {
                            new Attendee
                            {
                                // The attendee is built from the injected ZenleRenUser, so Email
                                // and DisplayName must be filled before saving.
                                EmailAddress = new EmailAddress
                                {
                                    Address = thisUser.Email,
                                    Name = thisUser.DisplayName
                                },
                                Type = AttendeeType.Required
                            }
                        }
                };
            }
            else
            {
                // Non-recurring event, built from the same model fields but without Recurrence or
                // Attendees.
                e = new Event
                {
                    Subject = model.Title,
                    Body = new ItemBody
                    {
                        ContentType = BodyType.Text,
                        Content = model.Details
                    },
                    Start = new DateTimeTimeZone
                    {
                        DateTime = model.Start.ToString("yyyy-MM-ddTHH:mm:ss.000000"),
                        TimeZone = TimeZoneInfo.Local.Id
                    },
                    End = new DateTimeTimeZone
                    {
                        DateTime = model.End.ToString("yyyy-MM-ddTHH:mm:ss.000000"),
                        TimeZone = TimeZoneInfo.Local.Id
                    },
                    Location = new Location
                    {
                        DisplayName = model.Location
                    }
                };
            }

            // Posts to the current user's default calendar and waits for the created event, whose
            // Id is assigned by the service. If this call throws, Close below is never reached and
            // the dialog stays open.
            Event postedEvent = await _graph.Me.Calendar.Events.PostAsync(e);
            model.iD = postedEvent.Id;

            // The opener receives the same model object, now carrying the Graph Id in iD.
            _dialogService.Close(model);
        }

        /// <summary>
        /// The recurrence dialog is opened with the current Start as its dueDate parameter.
        /// Dismissing it leaves any earlier pattern in place, so choosing a pattern and then
        /// dismissing a later attempt still saves the event as recurring.
        /// </summary>
        async Task MakeRecurring()
        {
            // The dialog result is null when the pattern dialog is dismissed. Any non-null result
            // must be a ZenleRenRecurrance, or the cast below throws.
            dynamic results =  await _dialogService.OpenAsync<RecurrencePattern>(Loc["Recurrence"], new Dictionary<string, object> { { "dueDate", model.Start } });
            if(results != null)
            {
                _SysLogger.LogDebug($"AddAppointment - Got RecurrancePatternBack");
                this.Recurrance = (ZenleRenRecurrance)results;
            }
        }
        /// <summary>
        /// End is always reset to Start plus one hour, so an End the user typed earlier is
        /// overwritten. Moving Start to 14:00 sets End to 15:00. StateHasChanged re-renders so the
        /// End input shows the new value.
        /// </summary>
        void StartChanged(DateTime date)
        {
            model.End = date.AddHours(1);
            model.Start = date;
            StateHasChanged();
        }

        /// <summary>
        /// Sequence numbers must stay constant literals for each source position so that the
        /// renderer's diff can match frames between renders. Gaps are allowed, but reusing a number
        /// for a different frame would confuse the diff.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTemplateForm<ZenleRenAppointment>>(0);
            builder.AddAttribute(1, "Data", model);
            builder.AddAttribute(2, "Submit", EventCallback.Factory.Create<ZenleRenAppointment>(this, OnSubmit));
            // RadzenTemplateForm passes its EditContext into ChildContent, and this fragment
            // writes the form's inner markup with its own builder, numbered from 4 upward.
            RenderFragment<EditContext> formContent = context => form =>
            {
                form.OpenElement(4, "div");
                form.AddAttribute(5, "class", "space-y-6 sm:space-y-5");

                // Title
                form.OpenElement(6, "div");
                form.AddAttribute(7, "class", "sm:grid sm:grid-cols-3 sm:items-start sm:gap-4 sm:border-t sm:border-gray-200 sm:pt-5");
                form.OpenElement(8, "label");
                form.AddAttribute(9, "for", "title");
                form.AddAttribute(10, "class", LabelClass);
                form.AddContent(11, Loc["Title"].Value);
                form.CloseElement();
                form.OpenElement(13, "div");
                form.AddAttribute(14, "class", FieldClass);
                form.OpenComponent<InputText>(15);
                form.AddAttribute(16, "type", "text");
                form.AddAttribute(17, "name", "title");
                form.AddAttribute(18, "id", "title");
                form.AddAttribute(19, "class", InputClass);
                form.AddAttribute(20, "Value", model.Title);
                form.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Title = value));
                // InputText and InputDate require ValueExpression to identify the bound field for
                // the EditContext, and rendering them throws without it.
                form.AddAttribute(22, "ValueExpression", (Expression<Func<string>>)(() => model.Title));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                // Start
                form.OpenElement(24, "div");
                form.AddAttribute(25, "class", "sm:grid sm:grid-cols-3 sm:items-start sm:gap-4  sm:pt-5");
                form.OpenElement(26, "label");
                form.AddAttribute(27, "for", "start");
                form.AddAttribute(28, "class", LabelClass);
                form.AddContent(29, Loc["Start"].Value);
                form.CloseElement();
                form.OpenElement(31, "div");
                form.AddAttribute(32, "class", FieldClass);
                form.OpenComponent<InputDate<DateTime>>(33);
                // DateTimeLocal makes the browser show a combined date and time picker, whose
                // value is bound as a DateTime.
                form.AddAttribute(34, "Type", InputDateType.DateTimeLocal);
                form.AddAttribute(35, "name", "start");
                form.AddAttribute(36, "id", "start");
                form.AddAttribute(37, "class", InputClass);
                form.AddAttribute(38, "Value", model.Start);
                // Editing Start moves End to one hour after it; End can still be edited after that.
                form.AddAttribute(39, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, StartChanged));
                form.AddAttribute(40, "ValueExpression", (Expression<Func<DateTime>>)(() => model.Start));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                // End
                form.OpenElement(42, "div");
                form.AddAttribute(43, "class", "sm:grid sm:grid-cols-3 sm:items-start sm:gap-4 sm:pt-5");
                form.OpenElement(44, "label");
                form.AddAttribute(45, "for", "end");
                form.AddAttribute(46, "class", LabelClass);
                form.AddContent(47, Loc["End"].Value);
                form.CloseElement();
                form.OpenElement(49, "div");
                form.AddAttribute(50, "class", FieldClass);
                form.OpenComponent<InputDate<DateTime>>(51);
                form.AddAttribute(52, "Type", InputDateType.DateTimeLocal);
                form.AddAttribute(53, "name", "end");
                form.AddAttribute(54, "id", "end");
                form.AddAttribute(55, "class", InputClass);
                form.AddAttribute(56, "Value", model.End);
                // Editing End does not touch Start, so End can be set earlier than Start; nothing
                // in this form prevents that.
                form.AddAttribute(57, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => model.End = value));
                form.AddAttribute(58, "ValueExpression", (Expression<Func<DateTime>>)(() => model.End));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                // Closes the outer spacing div opened at the start of the fragment, so the
                // recurrence, location, details and button rows render after it, still inside the
                // form.
                form.CloseElement();

                // Recurrence
                form.OpenElement(60, "div");
                form.AddAttribute(61, "class", "row");
                form.AddAttribute(62, "style", "margin-bottom:16px;");
                form.OpenElement(63, "div");
                form.AddAttribute(64, "class", "col-md-12");
                form.OpenComponent<RadzenButton>(65);
                form.AddAttribute(66, "Icon", "autorenew");
                form.AddAttribute(67, "Text", Loc["MakeRecurring"].Value);
                // Opens the recurrence dialog on top of this one. The pattern is only stored here
                // and is not shown anywhere in this form.
                form.AddAttribute(68, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, MakeRecurring));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                // Location
                form.OpenElement(70, "div");
                form.AddAttribute(71, "class", "row");
                form.AddAttribute(72, "style", "margin-bottom: 16px");
                form.OpenElement(73, "div");
                form.AddAttribute(74, "class", "col-md-12");
                form.OpenComponent<RadzenLabel>(75);
                form.AddAttribute(76, "Text", Loc["Location"].Value);
                form.CloseComponent();
                // RadzenTextBox and RadzenTextArea are bound with the same Value, ValueChanged and
                // ValueExpression trio as the inputs above, writing straight into model.
                form.OpenComponent<RadzenTextBox>(78);
                form.AddAttribute(79, "Name", "Location");
                form.AddAttribute(80, "Style", "width:100%;");
                form.AddAttribute(81, "Value", model.Location);
                form.AddAttribute(82, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Location = value));
                form.AddAttribute(83, "ValueExpression", (Expression<Func<string>>)(() => model.Location));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                // Details
                form.OpenElement(85, "div");
                form.AddAttribute(86, "class", "row");
                form.AddAttribute(87, "style", "margin-bottom: 16px");
                form.OpenElement(88, "div");
                form.AddAttribute(89, "class", "col-md-12");
                form.OpenComponent<RadzenLabel>(90);
                form.AddAttribute(91, "Text", Loc["Details"].Value);
                form.CloseComponent();
                form.OpenComponent<RadzenTextArea>(93);
                form.AddAttribute(94, "Name", "Details");
                form.AddAttribute(95, "Style", "width:100%;");
                form.AddAttribute(96, "Value", model.Details);
                form.AddAttribute(97, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Details = value));
                form.AddAttribute(98, "ValueExpression", (Expression<Func<string>>)(() => model.Details));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                // Buttons
                form.OpenElement(100, "div");
                form.AddAttribute(101, "class", "row");
                form.OpenElement(102, "div");
                form.AddAttribute(103, "class", "col-3");
                form.OpenComponent<RadzenButton>(104);
                form.AddAttribute(105, "style", "float:left;");
                form.AddAttribute(106, "ButtonType", ButtonType.Button);
                form.AddAttribute(107, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                form.AddAttribute(108, "Text", Loc["Cancel"].Value);
                form.CloseComponent();
                form.CloseElement();
                form.OpenElement(110, "div");
                form.AddAttribute(111, "class", "col-9");
                form.OpenComponent<RadzenButton>(112);
                form.AddAttribute(113, "style", "float:right;");
                // Submit type makes this button submit the enclosing form, which raises the Submit
                // callback registered on the form and runs OnSubmit.
                form.AddAttribute(114, "ButtonType", ButtonType.Submit);
                form.AddAttribute(115, "Text", Loc["Save"].Value);
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
            };
            // Attached after the fragment is built, under sequence 3, which sits between the
            // form's other attributes and the numbers used inside the fragment.
            builder.AddAttribute(3, "ChildContent", formContent);
            builder.CloseComponent();
        }
    }
}
