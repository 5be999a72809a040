/*
 * Dialog content that lets the user link a running meeting to one of their Planner plans. Plans
 * are loaded from Microsoft Graph on initialization and offered by title in a dropdown, and
 * picking a title stores the matching plan. Save writes that plan to the meeting, loads all of the
 * plan's tasks as the meeting's action items and closes the dialog with the plan. Create New opens
 * AddProject and then reloads the list.
 */
using System.Collections.Generic;
using System.Linq;
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;
using Task = System.Threading.Tasks.Task;

namespace ZenleRen.Components.Projects
{
    public class ProjectChooser : ComponentBase
    {
        [Inject]
        private ILogger<ProjectChooser> _SysLogger { get; set; }
        [Inject]
        private ZenleRenUser thisUser { get; set; }
        [Inject]
        private ActivityLogService _logger { get; set; }

        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }
        [Inject]
        private GraphServiceClient _graph { get; set; }
        [Inject]
        private NotificationService _notification { get; set; }
        [Parameter]
        public IMeeting runningMeeting { get; set; }
        /// <summary>
        /// Null until the dropdown changes; after any change it holds a plan from ProjectsList or,
        /// when no title matches, a new empty PlannerPlan.
        /// </summary>
        PlannerPlan? chosenPlan { get; set; }
        /// <summary>
        /// Starts empty so the dropdown can render before the Graph call returns; it is then
        /// replaced by the response's Value.
        /// </summary>
        IEnumerable<PlannerPlan> ProjectsList { get; set; } = new List<PlannerPlan>();

        protected override async Task OnInitializedAsync()
        {
            var allPlans = await _graph.Me.Planner.Plans.GetAsync();

            ProjectsList = allPlans.Value;


        }
        /// <summary>
        /// A failure to read the plan's tasks is shown, and the dialog still closes with the plan,
        /// which the meeting is already linked to.
        /// </summary>
        async Task OnSave()
        {
            if (chosenPlan != null)
            {
                // The meeting is linked and notified before tasks are fetched, so listeners see
                // the new project even if task loading fails; it is notified again with the tasks.
                runningMeeting.Project = chosenPlan;
                runningMeeting.Notify();

                // Filled by the page iterator across all pages before any task is added to the
                // meeting.
                List<PlannerTask> tasks = new List<PlannerTask>();

                try
                {
                    // Only the first page comes from this call; the iterator below requests the
                    // following pages through the same client.
                    var tasksPageOne = await _graph.Planner.Plans[chosenPlan.Id].Tasks.GetAsync();
                    // Create an iterator to maintain state between requests
                    var pageIterator = PageIterator<PlannerTask, PlannerTaskCollectionResponse>
                        .CreatePageIterator(
                            _graph,
                            tasksPageOne,
                            // Callback executed for each item in the collection
                            (m) =>
                            {
                                tasks.Add(m);
                                // Returning true tells the iterator to continue with the next item
                                // and page.
                                return true;
                            }
                        );
                    await pageIterator.IterateAsync();

                    foreach (var task in tasks)
                    {
                        _SysLogger.LogDebug("Adding Action item " +task.Title);
                        // Tasks are appended to the meeting's existing action items; earlier items
                        // are not removed.
                        runningMeeting.ActionItems.Add(new ZenleRenTask(task));

                    }
                }
                catch (Exception exp)
                {
                    _notification.Notify(NotificationSeverity.Error, Loc["ErrorOccurred"], exp.Message, duration: 3000);
                }
                // Second notification, now including the tasks; it runs whether task loading
                // succeeded or not.
                runningMeeting.Notify();
                dialogService.Close(chosenPlan);
            }
            else
            {
                // With nothing chosen, the dialog closes with null.
                dialogService.Close(null!);
            }


        }
        void OnChange(object value, string name)
        {
            // A multi-value selection arrives as an enumerable and is joined, so [A, B] becomes
            // "A, B"; a single title passes through unchanged.
            var output = value is IEnumerable<object> ? string.Join(", ", (IEnumerable<object>)value) : value;
            _SysLogger.LogDebug(output.ToString());
            // Titles are shown distinct, so when several plans share a title, the first one in
            // ProjectsList is chosen.
            chosenPlan = ProjectsList.Where(a => a.Title == (string)output).FirstOrDefault(new PlannerPlan());
            
        }


        /// <summary>
        /// After the create dialog closes, reloads the plans so a newly created one appears in the
        /// list; if they cannot be read, the error is shown and the list stays as it was.
        /// </summary>
        async Task NewClicked()
        {
          // Waits for the create dialog to close; its result is not used.
          await dialogService.OpenAsync<Projects.AddProject>(Loc["CreateNewProject"], new Dictionary<string, object>());
            try
            {
                // chosenPlan is not reset here, so a previous choice stays selected after the
                // reload.
                ProjectsList = (await _graph.Me.Planner.Plans.GetAsync()).Value;
            }
            catch (Exception exp)
            {
                _notification.Notify(NotificationSeverity.Error, Loc["ErrorOccurred"], exp.Message, duration: 3000);
            }
            
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(2, "h3");
                card.AddContent(3, (string)Loc["ChooseProject"]);
                card.CloseElement();
                card.OpenComponent<RadzenDropDown<string>>(5);
                // Only titles go into the dropdown; OnChange maps the chosen title back to a plan.
                card.AddAttribute(6, "Data", ProjectsList.Select(c => c.Title).Distinct());
                card.AddAttribute(7, "Change", EventCallback.Factory.Create<object>(this, args => OnChange(args, "DropDown")));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-12 py-2");
            builder.OpenElement(13, "span");
            builder.OpenComponent<RadzenButton>(14);
            builder.AddAttribute(15, "Text", (string)Loc["CreateNew"]);
            builder.AddAttribute(16, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, NewClicked));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "style", "float:right;");
            builder.OpenComponent<RadzenButton>(19);
            builder.AddAttribute(20, "Text", (string)Loc["Save"]);
            builder.AddAttribute(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
