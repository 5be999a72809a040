/*
 * Collects one email address in a dialog and adds it as a required attendee to the signed-in
 * user's calendar event through Microsoft Graph. The form is built by hand in BuildRenderTree: a
 * Radzen template form is bound to the nested Model, whose Email is reset from emailAddress each
 * time parameters are set. When the form submits, OnSubmit reads the event by MeetingId, appends
 * the new attendee to the existing ones, patches the event, then adds the address to
 * runningMeeting and closes the dialog with the model. Cancel closes with null, and a failure
 * leaves the dialog open with an error notification.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using Radzen;
using ZenleRen365.Shared;
using Radzen.Blazor;
using Microsoft.Extensions.Logging;
using Microsoft.Graph.Models;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;

namespace ZenleRen.Components.Schedule
{
    public class AddParticipant : ComponentBase
    {
        /// <summary>
        /// Passed as the Popup setting of both validators; it is only read here, so its default
        /// false applies.
        /// </summary>
        bool popup;

        /// <summary>
        /// Graph event id, used by both the read and the patch in OnSubmit.
        /// </summary>
        [Parameter]
        public string MeetingId { get; set; }

        /// <summary>
        /// Receives the new attendee only after Graph accepts the patch, so the caller's meeting
        /// shows the change without reading the event again.
        /// </summary>
        [Parameter]
        public IMeeting runningMeeting { get; set; }


        /// <summary>
        /// Copied into model.Email by OnParametersSet; the text box writes to model.Email directly,
        /// not here.
        /// </summary>
        public string emailAddress { get; set; }
        /// <summary>
        /// Passed as the form's Data and read by OnSubmit, so both work on the same instance.
        /// </summary>
        Model model;
        public Attendee Attmodel { get; set; }

        [Inject]
        ILogger<AddParticipant> _SysLogger { get; set; }

        [Inject]
        ZenleRenUser thisUser { get; set; }

        [Inject]
        DialogService _dialogService { get; set; }

        [Inject]
        IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject]
        GraphServiceClient _graph { get; set; }

        [Inject]
        DialogService dialogService { get; set; }

        [Inject]
        NotificationService _notification { get; set; }

        /// <summary>
        /// Runs on first render and again whenever the parent passes parameters, so each run
        /// creates a new Model and drops any address already typed.
        /// </summary>
        protected override void OnParametersSet()
        {
            model = new Model();
            model.Email = emailAddress;
        }

        async Task OnSubmit()
        {
            try
            {
                // The existing attendees are read first because the patch sends the whole list,
                // old entries plus the new one.
                var liveEvent = await _graph.Me.Events[MeetingId].GetAsync();

                // A new Event carrying only Attendees, so the patch sends no other field of the
                // event.
                Event updateEvent = new Event();
                if (liveEvent.Attendees != null)
                {
                    updateEvent.Attendees = liveEvent.Attendees;
                }
                else
                {
                    // An event with no attendees gives null here; an empty list lets the append
                    // below work.
                    updateEvent.Attendees = new List<Attendee>();
                }

                // Copied into a List so Add works whatever collection type Graph returned.
                List<Attendee> attendees = updateEvent.Attendees.ToList();
                // model.Email is appended as given; the code makes no comparison with addresses
                // already present.
                attendees.Add(new Attendee
                {
                    EmailAddress = new EmailAddress
                    {
                        Address = model.Email
                    },
                    Type = AttendeeType.Required
                });

                updateEvent.Attendees = attendees;

                _SysLogger.LogDebug("Updating Meeting in Graph");
                await _graph.Me.Events[MeetingId].PatchAsync(updateEvent);
                _SysLogger.LogDebug("Done");


                // Reached only if PatchAsync did not throw, so on failure runningMeeting is left
                // unchanged.
                runningMeeting.Attendees.Add(new MeetingAttendee
                {
                    Email = model.Email
                });

                // The model becomes the dialog's result for the code that opened it.
                dialogService.Close(model);
            }
            catch (Exception exp)
            {
                // The dialog stays open, so the address can be sent again or the dialog cancelled.
                _notification.Notify(NotificationSeverity.Error, Loc["ErrorOccurred"], exp.Message, duration: 3000);
            }
        }

        void OnChange(string value)
        {
            emailAddress = value;
        }

        void OnInvalidSubmit(FormInvalidSubmitEventArgs args)
        {

        }

        /// <summary>
        /// Form data type; its Email is bound to the text box and checked by both validators.
        /// </summary>
        public class Model
        {
            public string Email { get; set; }
        }

        void Cancel()
        {
            dialogService.Close(null);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Ignores the EditContext and wraps the fields in a fieldset whose content comes from
            // BuildFieldsetContent.
            RenderFragment<EditContext> formContent = context => formBuilder =>
            {
                formBuilder.OpenComponent<RadzenFieldset>(5);
                formBuilder.AddAttribute(6, "Text", Loc["EnterEmail"].Value);
                formBuilder.AddAttribute(7, "ChildContent", new RenderFragment(BuildFieldsetContent));
                formBuilder.CloseComponent();
            };

            builder.OpenComponent<RadzenTemplateForm<Model>>(0);
            builder.AddAttribute(1, "Data", model);
            // The Model argument is discarded; OnSubmit reads the field model, which is the same
            // object passed as Data.
            builder.AddAttribute(2, "Submit", EventCallback.Factory.Create<Model>(this, args => OnSubmit()));
            builder.AddAttribute(3, "InvalidSubmit", EventCallback.Factory.Create<FormInvalidSubmitEventArgs>(this, OnInvalidSubmit));
            builder.AddAttribute(4, "ChildContent", formContent);
            builder.CloseComponent();
        }

        void BuildFieldsetContent(RenderTreeBuilder builder)
        {
            // Lets the text box tell the form which field it edits, so validation applies to
            // model.Email.
            Expression<Func<string>> emailExpression = () => model.Email;

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row");
            builder.AddAttribute(10, "style", "margin-bottom: 48px");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-md-4 align-right");
            builder.OpenComponent<RadzenLabel>(13);
            builder.AddAttribute(14, "Text", Loc["Email"].Value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col");

            builder.OpenComponent<RadzenTextBox>(18);
            builder.AddAttribute(19, "style", "display: block");
            // Must match the validators' Component value "Email"; renaming either one breaks the
            // link.
            builder.AddAttribute(20, "Name", "Email");
            builder.AddAttribute(21, "Value", model.Email);
            builder.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Email = value));
            builder.AddAttribute(23, "ValueExpression", emailExpression);
            builder.CloseComponent();

            builder.OpenComponent<RadzenRequiredValidator>(25);
            builder.AddAttribute(26, "Component", "Email");
            builder.AddAttribute(27, "Text", Loc["EmailRequired"].Value);
            builder.AddAttribute(28, "Popup", popup);
            // Absolute positioning takes the message out of the layout flow, so it does not push
            // the rows below it.
            builder.AddAttribute(29, "Style", "position: absolute");
            builder.CloseComponent();

            builder.OpenComponent<RadzenEmailValidator>(31);
            builder.AddAttribute(32, "Component", "Email");
            builder.AddAttribute(33, "Text", Loc["EmailInvalid"].Value);
            builder.AddAttribute(34, "Popup", popup);
            builder.AddAttribute(35, "Style", "position: absolute");
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "row");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "col-3");
            builder.OpenComponent<RadzenButton>(41);
            builder.AddAttribute(42, "Text", Loc["Cancel"].Value);
            builder.AddAttribute(43, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "col-9");
            builder.OpenComponent<RadzenButton>(47);
            builder.AddAttribute(48, "Style", "float:right;");
            // A submit button with no click handler: it triggers the form, which runs the
            // validators and then OnSubmit.
            builder.AddAttribute(49, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(50, "Text", Loc["Save"].Value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
