/*
 * Card in a meeting view that shows which Planner plan the running meeting is linked to. When
 * expanded, it shows the plan title, which opens the plan's page in a new browser tab, or a
 * localized no-association message. Outside guest mode it also shows an add icon that opens
 * ProjectChooser in a dialog, passing the same meeting object; ProjectChooser sets the meeting's
 * Project, and the card reads it again once the dialog closes. When collapsed, it shows only the
 * header and the icon that expands it again.
 */
using System.Collections.Generic;
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Radzen;
using Radzen.Blazor;
using Task = System.Threading.Tasks.Task;

namespace ZenleRen.Components.Projects
{
    public class MeetingProjectCard : ComponentBase
    {
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private NavigationManager _navman { get; set; }
        [Inject]
        private ZenleRenUser thisUser { get; set; }
        [Inject]
        private ActivityLogService _logger { get; set; }

        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }


        [Parameter]
        public IMeeting runningMeeting { get; set; }

        [Parameter]
        public bool GuestMode { get; set; }
        /// <summary>
        /// Starts expanded; ExpandCard flips it on each click of the header icon.
        /// </summary>
        bool isExpanded { get; set; } = true;
        [Inject]
        DialogService dialogService { get; set; }
        /// <summary>
        /// True while the chooser dialog is open, which hides the project line until the dialog
        /// closes.
        /// </summary>
        bool loading { get; set; }

        private void ExpandCard()
        {
            isExpanded = !isExpanded;
        }
        public async Task OpenProjectChooser()
        {
            loading = true;
            StateHasChanged();
            // Waits until the dialog closes; the result is ignored because the chooser sets
            // runningMeeting.Project itself. Because this runs as an event callback, the component
            // re-renders after it returns and shows the new project.
            await dialogService.OpenAsync<Projects.ProjectChooser>(Loc["ChooseOrCreate"],
                new Dictionary<string, object>() { { "runningMeeting", runningMeeting } });
            loading = false;
        }
        private async Task ProjectClicked()
        {
            // Calls the browser's window.open with target "_blank"; for a project id abc, a new
            // tab opens at /Project/abc.
            await JS.InvokeVoidAsync("open", "/Project/" + runningMeeting.Project.Id, "_blank");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (isExpanded)
            {
                builder.OpenComponent<RadzenCard>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenElement(2, "h3");
                    card.OpenElement(3, "span");
                    card.AddContent(4, (string)Loc["Project"]);
                    card.CloseElement();
                    card.OpenElement(5, "span");
                    card.AddAttribute(6, "style", "float:right;");
                    // Guests get no add icon, so they cannot open the chooser from this card.
                    if (!GuestMode)
                    {
                        card.OpenComponent<RadzenIcon>(7);
                        card.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenProjectChooser));
                        card.AddAttribute(9, "Icon", "add");
                        card.AddAttribute(10, "Style", "cursor:pointer;");
                        card.CloseComponent();
                    }
                    card.OpenComponent<RadzenIcon>(11);
                    card.AddAttribute(12, "Icon", "expand_more");
                    card.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExpandCard));
                    card.AddAttribute(14, "Style", "cursor:pointer;");
                    card.CloseComponent();
                    card.CloseElement();
                    card.CloseElement();
                    if (!loading)
                    {
                        // Tests only whether Project is set; when it is, its Title is shown as
                        // text, and clicking it calls ProjectClicked.
                        if (runningMeeting.Project == null)
                        {
                            card.OpenElement(15, "p");
                            card.AddContent(16, (string)Loc["NoAssoc"]);
                            card.CloseElement();
                        }
                        else
                        {
                            card.OpenElement(17, "p");
                            card.AddAttribute(18, "style", "cursor:pointer");
                            card.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ProjectClicked));
                            card.AddContent(20, runningMeeting.Project.Title);
                            card.CloseElement();
                        }
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenCard>(21);
                builder.AddAttribute(22, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenElement(23, "h3");
                    card.OpenElement(24, "span");
                    card.AddContent(25, (string)Loc["Project"]);
                    card.CloseElement();
                    card.OpenElement(26, "span");
                    card.AddAttribute(27, "style", "float:right;");
                    card.OpenComponent<RadzenIcon>(28);
                    card.AddAttribute(29, "Icon", "expand_less");
                    card.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExpandCard));
                    card.AddAttribute(31, "Style", "cursor:pointer;");
                    card.CloseComponent();
                    card.CloseElement();
                    card.CloseElement();
                }));
                builder.CloseComponent();
            }
        }
    }
}
