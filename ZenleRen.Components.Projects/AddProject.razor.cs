/*
 * Dialog content that creates a Planner plan for one of the signed-in user's joined Teams. On
 * initialization it loads the teams through Microsoft Graph while a progress bar is shown, then
 * renders a form with a required title and a required team chosen by display name. On submit it
 * creates the plan owned by that team, reads the plan details to get their ETag, patches them to
 * share the plan with the current user, adds a "To do" bucket and closes the dialog with the new
 * plan as the result. The ready flag switches the render between the form and the progress bar in
 * each phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;
using User = Microsoft.Graph.Models.User;
using Group = Microsoft.Graph.Models.Group;
using Task = System.Threading.Tasks.Task;

namespace ZenleRen.Components.Projects
{
    public class AddProject : ComponentBase
    {
        [Inject]
        private ILogger<AddProject> _SysLogger { get; set; }
        [Inject]
        private ZenleRenUser thisUser { get; set; }
        [Inject]
        private ActivityLogService _logger { get; set; }
        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        [Inject]
        private DialogService DialogService { get; set; }

        [Inject]
        private GraphServiceClient _graph { get; set; }
        [Inject]
        private NotificationService _notification { get; set; }
        /// <summary>
        /// Used only as the form's data object: its DisplayName is bound to the title box and
        /// becomes the new plan's Title, and no other Group property is read.
        /// </summary>
        Group model = new Group();
        /// <summary>
        /// Text under the progress bar; LoadData sets it to a running count, for example
        /// "Processing 2 of 5" after the second of five teams, built from localized words.
        /// </summary>
        public string loadingMessage { get; set; }
        /// <summary>
        /// Teams from LoadData, in the order Graph returned them; both the form's team list and
        /// OnSubmit's owner lookup read it, so it must be loaded before the form is rendered.
        /// </summary>
        public List<Team> groups { get; set; }
        /// <summary>
        /// False until LoadData finishes and again while OnSubmit runs; BuildRenderTree shows the
        /// form only when it is true.
        /// </summary>
        private bool ready { get; set; }
        /// <summary>
        /// Holds the chosen team's display name from the dropdown, not an id; OnSubmit turns it
        /// back into a team id.
        /// </summary>
        public string GroupId { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // ready stays false until this completes, so the form, which reads groups, is never
            // built from an unloaded list.
            await LoadData();
            ready = true;
        }
        private async Task LoadData()
        {
            // Only the Value collection of the response is read.
            var grps = (await _graph.Me.JoinedTeams.GetAsync()).Value;
            groups = new List<Team>();
            int count = 0;
            foreach (var grp in grps)
            {
                groups.Add(grp);
                count++;
                loadingMessage = $"{Loc["Processing"]} {count} {Loc["of"]} {grps.Count}";
                StateHasChanged();
            }
        }

        protected override void OnParametersSet()
        {
            
        }

        /// <summary>
        /// Wired as the form's Submit callback. If a Graph call fails, the error is shown and the
        /// form comes back in place of the progress bar, with the dialog still open.
        /// </summary>
        async Task OnSubmit(Microsoft.Graph.Models.Group model)
        {
            ready = false;
            StateHasChanged();
            PlannerPlan newPlan = new PlannerPlan();
            // The dropdown offers distinct display names, so when two teams share a name, the
            // first team in groups with that name owns the plan. This lookup runs before the try
            // block.
            newPlan.Owner = groups.Where(a => a.DisplayName == GroupId).First().Id;
            newPlan.Title = model.DisplayName;
            try
            {
                var thisPlan = await _graph.Planner.Plans.PostAsync(newPlan);
                _SysLogger.LogDebug("Created Planner Plan with Id " + thisPlan.Id);
                User me = await _graph.Me.GetAsync();
                // The details are read only for their ETag, which the patch below sends in its
                // If-Match header so that Planner accepts the update.
                PlannerPlanDetails toBeUpdated = await _graph.Planner.Plans[thisPlan.Id]
                    .Details
                    .GetAsync();
                PlannerPlanDetails updatedDetails = new PlannerPlanDetails();
                // SharedWith is a map keyed by user id; adding the caller's id with the value true
                // shares the plan with the current user.
                updatedDetails.SharedWith = new PlannerUserIds
                {
                    AdditionalData = new Dictionary<string, object> { { me.Id, true } }
                };

                // The ETag comes from the GET just above, so the details must be read before this
                // patch.
                await _graph.Planner.Plans[thisPlan.Id]
                    .Details
                    .PatchAsync(updatedDetails, request => request.Headers.Add("If-Match", toBeUpdated.AdditionalData["@odata.etag"].ToString()));
                PlannerBucket bucket = new PlannerBucket();
                bucket.Name = "To do";
                bucket.PlanId = thisPlan.Id;
                // Fixed order hint string, passed to Planner as it stands.
                bucket.OrderHint = " !";

                await _graph.Planner.Buckets.PostAsync(bucket);

                ready = true;
                // The created plan becomes the dialog's result for whoever opened it.
                DialogService.Close(thisPlan);
            }
            catch (Exception exp)
            {
                // Steps that succeeded before the failure stay done; for example, if the patch
                // fails, the plan already exists without the bucket.
                _notification.Notify(NotificationSeverity.Error, Loc["ErrorOccurred"], exp.Message, duration: 3000);
                ready = true;
            }
        }

        private void OnCancel()
        {
            DialogService.Close();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Shows the form while ready is true, otherwise the progress bar and loadingMessage;
            // this covers both the initial load and a running submit.
            if (ready)
            {
                // Sequence numbers are fixed literals so the Blazor diff can match elements across
                // renders; the validators find their inputs by the Name values "Title" and
                // "group".
                builder.OpenComponent<RadzenTemplateForm<Group>>(0);
                builder.AddAttribute(1, "Data", model);
                builder.AddAttribute(2, "Submit", EventCallback.Factory.Create<Group>(this, OnSubmit));
                builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenElement(4, "div");
                    form.AddAttribute(5, "class", "row");
                    form.AddAttribute(6, "style", "margin-bottom: 16px");
                    form.OpenElement(7, "div");
                    form.AddAttribute(8, "class", "col-md-3");
                    form.OpenComponent<RadzenLabel>(9);
                    form.AddAttribute(10, "Text", (string)Loc["Title"]);
                    form.CloseComponent();
                    form.CloseElement();
                    form.OpenElement(12, "div");
                    form.AddAttribute(13, "class", "col");
                    form.OpenComponent<RadzenTextBox>(14);
                    form.AddAttribute(15, "Style", "width:100%;");
                    form.AddAttribute(16, "Name", "Title");
                    form.AddAttribute(17, "Value", model.DisplayName);
                    form.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.DisplayName = value));
                    form.AddAttribute(19, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => model.DisplayName));
                    form.CloseComponent();
                    form.OpenComponent<RadzenRequiredValidator>(21);
                    form.AddAttribute(22, "Text", (string)Loc["TitleRequired"]);
                    form.AddAttribute(23, "Component", "Title");
                    form.CloseComponent();
                    form.CloseElement();
                    form.CloseElement();

                    form.OpenElement(25, "div");
                    form.AddAttribute(26, "class", "row");
                    form.AddAttribute(27, "style", "margin-bottom: 16px");
                    form.OpenElement(28, "div");
                    form.AddAttribute(29, "class", "col-md-3");
                    form.OpenComponent<RadzenLabel>(30);
                    form.AddAttribute(31, "Text", (string)Loc["Team"]);
                    form.CloseComponent();
                    form.CloseElement();
                    form.OpenElement(33, "div");
                    form.AddAttribute(34, "class", "col");
                    form.OpenElement(35, "p");
                    form.OpenComponent<RadzenDropDown<string>>(36);
                    form.AddAttribute(37, "Style", "width:100%;");
                    // Distinct display names of the loaded teams; the selected one is stored in
                    // GroupId.
                    form.AddAttribute(38, "Data", groups.Select(g => g.DisplayName).Distinct());
                    form.AddAttribute(39, "Name", "group");
                    form.AddAttribute(40, "Value", GroupId);
                    form.AddAttribute(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => GroupId = value));
                    form.AddAttribute(42, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => GroupId));
                    form.CloseComponent();
                    form.CloseElement();
                    form.OpenComponent<RadzenRequiredValidator>(44);
                    form.AddAttribute(45, "Text", (string)Loc["GroupRequired"]);
                    form.AddAttribute(46, "Component", "group");
                    form.CloseComponent();
                    form.CloseElement();
                    form.CloseElement();

                    form.OpenElement(48, "div");
                    form.AddAttribute(49, "class", "row");
                    form.OpenElement(50, "div");
                    form.AddAttribute(51, "class", "col-3");
                    form.OpenComponent<RadzenButton>(52);
                    // The plain button type keeps Cancel from submitting the form; it only closes
                    // the dialog with no result.
                    form.AddAttribute(53, "ButtonType", ButtonType.Button);
                    form.AddAttribute(54, "Text", (string)Loc["Cancel"]);
                    form.AddAttribute(55, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                    form.CloseComponent();
                    form.CloseElement();
                    form.OpenElement(57, "div");
                    form.AddAttribute(58, "class", "col-9");
                    form.OpenComponent<RadzenButton>(59);
                    form.AddAttribute(60, "style", "float:right;");
                    // The submit button triggers form validation, and OnSubmit is called through
                    // the form's Submit callback once both required validators pass.
                    form.AddAttribute(61, "ButtonType", ButtonType.Submit);
                    form.AddAttribute(62, "Text", (string)Loc["Save"]);
                    form.CloseComponent();
                    form.CloseElement();
                    form.CloseElement();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenProgressBar>(63);
                // In indeterminate mode, the fixed Value of 100 shows no real progress, and no
                // number is displayed.
                builder.AddAttribute(64, "Value", 100d);
                builder.AddAttribute(65, "ShowValue", false);
                builder.AddAttribute(66, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(67, "Style", "margin-bottom: 20px");
                builder.CloseComponent();
                builder.OpenElement(69, "p");
                builder.AddContent(70, loadingMessage);
                builder.CloseElement();
            }
        }
    }
}
