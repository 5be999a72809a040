using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;
using System.Diagnostics;
using System.Linq.Expressions;

namespace ZenleRen.Components.ActionItems
{
    public class AddActionItem : ComponentBase
    {
        [Inject]
        private NotificationService? _notification { get; set; }
        [Inject]
        private ZenleRenUser thisUser { get; set; }
        [Inject]
        private ActivityLogService _logger { get; set; }
        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        [Parameter]
        public ZenleRenTask model { get; set; } = new ZenleRenTask();
        [Inject]
        DialogService _dialogService { get; set; }


        [Inject]
        GraphServiceClient _graph { get; set; }
        /// <summary>
        /// Only MakeRecurring assigns this, and only with a non-null dialog result, so a pattern
        /// chosen once stays for every later submit of this component.
        /// </summary>
        private ZenleRenRecurrance recurrance { get; set; }
        /// <summary>
        /// Holds the star count, 1 to 3, shared between the rating control and OnSubmit; it stays 0
        /// when the model's importance is not one of the three names handled below.
        /// </summary>
        public int rating { get; set; } = 0;

        /// <summary>
        /// This runs on every parameter update, not only the first. Each run logs again, and a
        /// model without a due date gets one seven days from now.
        /// </summary>
        protected override void OnParametersSet()
        {
            // The returned task is not awaited, so parameter handling goes on without waiting for
            // the log call.
            _logger.PostMessageAsync("Initialized", $"AddActionItem", 0, "Initialized", "zenleRen.Components.AddActionItem", "",thisUser.Email);
            // DateTime.MinValue is the default for an unset DateTime, so a freshly created model
            // is the case caught here.
            if (model.dueDateTime == DateTime.MinValue)
            {
                model.dueDateTime = DateTime.Now.AddDays(7);
            }
            // For example "High" gives 3 stars; null or any other text leaves rating at its
            // current value.
            switch (model.importance)
            {
                case "Normal":
                    this.rating = 2;
                    break;
                case "High":
                    this.rating = 3;
                    break;
                case "Low":
                    this.rating = 1;
                    break;
            }
        }
        /// <summary>
        /// The Submit callback supplies the form's bound item, and this parameter hides the model
        /// property inside the method.
        /// </summary>
        private async Task OnSubmit(ZenleRenTask model)
        {
            Stopwatch mysw = new Stopwatch();
            mysw.Start();
            // Rating back to importance: 3 gives High, 2 stays Normal, and 1 or 0 gives Low, so an
            // item whose importance text went unrecognised and whose stars were never clicked is
            // saved as Low.
            Importance importance = Importance.Normal;
            if (rating == 3)
            { importance = Importance.High; }
            if (rating < 2)
            { importance = Importance.Low; }
            // Stores the enum name, e.g. "High", so the next OnParametersSet maps it back to the
            // same star count.
            model.importance = importance.ToString();
            TodoTask todoTask = new TodoTask();

            // The two branches build the same task, except that the second also sets Recurrence
            // from the stored pattern.
            if (recurrance == null)
            {
                todoTask = new TodoTask
                {
                    Title = model.title,
                    Importance = importance,
                    DueDateTime = new DateTimeTimeZone
                    {
                        DateTime = model.dueDateTime.ToString("yyyy-MM-ddTHH:mm:ss"),
                        TimeZone = TimeZoneInfo.Local.Id
                    },
                    Body = new ItemBody
                    {
                        Content = model.body,
                        ContentType = BodyType.Html
                    }
                };
               

            }
            else
            {
                todoTask = new TodoTask
                {
                    Title = model.title,
                    Importance = importance,
                    DueDateTime = new DateTimeTimeZone
                    {
                        DateTime = model.dueDateTime.ToString("yyyy-MM-ddTHH:mm:ss"),
                        TimeZone = TimeZoneInfo.Local.Id
                    },
                    Recurrence = new PatternedRecurrence
                    {
                        Pattern = recurrance.Recurrance,
                        Range = recurrance.RecurrenceRange
                    },
                    Body = new ItemBody
                    {
                        Content = model.body,
                        ContentType = BodyType.Html
                    }
                };
            }
            try
            {
                // The task goes into whichever list comes first in the response; no list is chosen
                // by name.
                var todoListPost = await _graph.Me.Todo.Lists.GetAsync();
                // The id Graph assigns to the created task is copied into the model so the caller
                // can refer to the saved item.
                model.id = (await _graph.Me.Todo.Lists[todoListPost.Value[0].Id].Tasks
               .PostAsync(todoTask)).Id;
                // The elapsed time covers everything from the start of the submit, both Graph
                // round trips included, and is passed to the log entry.
                mysw.Stop();
                await _logger.PostMessageAsync("Saved", $"Action Item " + todoTask.Title, mysw.ElapsedMilliseconds, "Added", "zenleRen.Components.ActionItemsAdd", "", thisUser.Email);
                // The dialog closes with the model only once the task is saved; after an error it
                // stays open.
                _dialogService.Close(model);


                 
            }
            catch (Exception exp)
            {
                // A failure in the Graph calls or the log call shows the exception message for
                // 3000 ms, and the model keeps its values so Save can be pressed again.
                _notification.Notify(NotificationSeverity.Error, Loc["ErrorOccurred"], exp.Message, duration:3000);
 
               
            }

        }
        /// <summary>
        /// Closing with null lets the caller tell a cancel apart from a save, which closes with the
        /// model.
        /// </summary>
        private void CancelClicked()
        {
            _dialogService.Close(null);

        }

           /// <summary>
           /// The Change callback is an EventCallback on this component, so the new rating is fed
           /// back to the stars on the following render.
           /// </summary>
           void OnRatingChange(int value)
        {
            this.rating = value;
        }
        private async Task MakeRecurring()
        {
           
            // The current due date is handed to the recurrence dialog under the "dueDate"
            // parameter name; a null result means it was dismissed, and any earlier pattern is
            // kept.
            var rp = await this._dialogService.OpenAsync<RecurrencePattern>(Loc["Recurrence"], new Dictionary<string, object>() { { "dueDate", model.dueDateTime } });
            if (rp != null)
            {
                recurrance = rp;
            }
 
        }

        /// <summary>
        /// The sequence numbers are fixed so the renderer can diff frames between renders, and
        /// every Open call below is paired with a matching Close.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTemplateForm<ZenleRenTask>>(0);
            builder.AddAttribute(1, "Data", model);
            builder.AddAttribute(2, "Submit", EventCallback.Factory.Create<ZenleRenTask>(this, OnSubmit));
            // The EditContext argument is not used; the fragment only lays out the rows of the
            // form.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)(context => form =>
            {
                form.OpenElement(4, "div");
                form.AddAttribute(5, "class", "row");
                form.AddAttribute(6, "style", "margin-bottom: 16px");
                form.OpenElement(7, "div");
                form.AddAttribute(8, "class", "col-md-12");
                form.OpenComponent<RadzenLabel>(9);
                form.AddAttribute(10, "Text", Loc["Title"].Value);
                form.CloseComponent();
                form.OpenComponent<RadzenTextBox>(12);
                // This name must match the validator's Component value, "Title", or the required
                // check no longer finds the text box.
                form.AddAttribute(13, "Name", "Title");
                form.AddAttribute(14, "Style", "width:100%;");
                form.AddAttribute(15, "Value", model.title);
                form.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.title = value));
                // The expression tells the form's EditContext which model field this input edits,
                // which validation relies on.
                form.AddAttribute(17, "ValueExpression", (Expression<Func<string>>)(() => model.title));
                form.CloseComponent();
                form.OpenComponent<RadzenRequiredValidator>(19);
                form.AddAttribute(20, "Text", Loc["TitleValidator"].Value);
                form.AddAttribute(21, "Component", "Title");
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(23, "div");
                form.AddAttribute(24, "class", "row");
                form.AddAttribute(25, "style", "margin-bottom: 16px");
                form.OpenElement(26, "div");
                form.AddAttribute(27, "class", "col-md-12");
                form.OpenComponent<RadzenLabel>(28);
                form.AddAttribute(29, "Text", Loc["Importance"].Value);
                form.CloseComponent();
                form.OpenComponent<RadzenRating>(31);
                // Three stars keeps the rating within the 1 to 3 range that OnSubmit and
                // OnParametersSet map.
                form.AddAttribute(32, "Stars", 3);
                form.AddAttribute(33, "Change", EventCallback.Factory.Create<int>(this, OnRatingChange));
                form.AddAttribute(34, "Value", rating);
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(36, "div");
                form.AddAttribute(37, "class", "row");
                form.AddAttribute(38, "style", "margin-bottom:16px;");
                form.OpenElement(39, "div");
                form.AddAttribute(40, "class", "col-4");
                form.OpenComponent<RadzenButton>(41);
                form.AddAttribute(42, "Icon", "autorenew");
                form.AddAttribute(43, "Text", Loc["MakeRecurring"].Value);
                // The lambda returns MakeRecurring's task, so the callback waits for the nested
                // dialog before re-rendering.
                form.AddAttribute(44, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => MakeRecurring()));
                form.CloseComponent();
                form.CloseElement();
                form.OpenElement(46, "div");
                form.AddAttribute(47, "class", "col-8");
                form.OpenComponent<RadzenLabel>(48);
                form.AddAttribute(49, "Text", Loc["Due"].Value);
                form.CloseComponent();
                form.OpenComponent<Blazorise.DateEdit<DateTime>>(51);
                form.AddAttribute(52, "InputMode", Blazorise.DateInputMode.Date);
                form.AddAttribute(53, "Date", model.dueDateTime);
                // The picked date replaces model.dueDateTime, which is both the Graph due date and
                // the dueDate passed to the recurrence dialog.
                form.AddAttribute(54, "DateChanged", EventCallback.Factory.Create<DateTime>(this, value => model.dueDateTime = value));
                form.AddAttribute(55, "DateExpression", (Expression<Func<DateTime>>)(() => model.dueDateTime));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(57, "div");
                form.AddAttribute(58, "class", "row");
                form.AddAttribute(59, "style", "margin-bottom: 16px");
                form.OpenElement(60, "div");
                form.AddAttribute(61, "class", "col-12");
                form.OpenComponent<RadzenLabel>(62);
                form.AddAttribute(63, "Text", "Details");
                form.CloseComponent();
                form.OpenComponent<RadzenHtmlEditor>(65);
                form.AddAttribute(66, "style", "height: 300px; margin-bottom: 1rem;");
                form.AddAttribute(67, "Value", model.body);
                form.AddAttribute(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.body = value));
                form.AddAttribute(69, "ValueExpression", (Expression<Func<string>>)(() => model.body));
                // Sets the editor's toolbar: undo and redo, text styling, colors and format
                // removal, split by separators.
                form.AddAttribute(70, "ChildContent", (RenderFragment)(tools =>
                {
                    tools.OpenComponent<RadzenHtmlEditorUndo>(71);
                    tools.CloseComponent();
                    tools.OpenComponent<RadzenHtmlEditorRedo>(73);
                    tools.CloseComponent();
                    tools.OpenComponent<RadzenHtmlEditorSeparator>(75);
                    tools.CloseComponent();
                    tools.OpenComponent<RadzenHtmlEditorBold>(77);
                    tools.CloseComponent();
                    tools.OpenComponent<RadzenHtmlEditorItalic>(79);
                    tools.CloseComponent();
                    tools.OpenComponent<RadzenHtmlEditorUnderline>(81);
                    tools.CloseComponent();
                    tools.OpenComponent<RadzenHtmlEditorStrikeThrough>(83);
                    tools.CloseComponent();
                    tools.OpenComponent<RadzenHtmlEditorSeparator>(85);
                    tools.CloseComponent();
                    tools.OpenComponent<RadzenHtmlEditorColor>(87);
                    tools.CloseComponent();
                    tools.OpenComponent<RadzenHtmlEditorBackground>(89);
                    tools.CloseComponent();
                    tools.OpenComponent<RadzenHtmlEditorRemoveFormat>(91);
                    tools.CloseComponent();
                }));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(93, "div");
                form.AddAttribute(94, "class", "row");
                form.OpenElement(95, "div");
                form.AddAttribute(96, "class", "col-md-3");
                form.OpenComponent<RadzenButton>(97);
                // A plain button type keeps Cancel from submitting the form, so it closes the
                // dialog without running validation or OnSubmit.
                form.AddAttribute(98, "ButtonType", ButtonType.Button);
                form.AddAttribute(99, "Text", Loc["Cancel"].Value);
                form.AddAttribute(100, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => CancelClicked()));
                form.CloseComponent();
                form.CloseElement();
                form.OpenElement(102, "div");
                form.AddAttribute(103, "class", "col");
                form.OpenComponent<RadzenButton>(104);
                // As the submit button, Save triggers the form's validation, and OnSubmit only
                // runs once the title passes the required check.
                form.AddAttribute(105, "ButtonType", ButtonType.Submit);
                form.AddAttribute(106, "style", "float:right;");
                form.AddAttribute(107, "Text", Loc["Save"].Value);
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
            }));
            builder.CloseComponent();
        }

    }
}
