/*
 * A Blazor component that lists a user's uncompleted action items, loaded through the Graph
 * client, and lets the user choose which of them belong to the running meeting. OnInitializedAsync
 * fills totalactionitems and sets ready, and BuildRenderTree shows a progress bar until then.
 * After that it shows one row per item with a button whose label comes from isInMeeting. Clicking
 * a row button calls onSelected, which adds or removes that item in runningMeeting.ActionItems
 * directly. Save calls Notify on the meeting and closes the dialog, while Cancel only closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;
using Microsoft.Graph;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Diagnostics;

namespace ZenleRen.Components.ActionItems
{
    public class ActionItemsPicker : Microsoft.AspNetCore.Components.ComponentBase
    {

        /// <summary>
        /// Holds the full list loaded from Graph. Rendering reads its ActionItems, and NewClicked
        /// puts new items at the front of it.
        /// </summary>
        private ZenleRenActionItems? totalactionitems { get; set; } = new ZenleRenActionItems();
        /// <summary>
        /// Controls what is rendered. While false, a progress bar shows instead of the list. It is
        /// set true after loading, and set false and then true again around the new-item dialog.
        /// </summary>
        private bool ready = false;
        [Microsoft.AspNetCore.Components.Inject]
        private ZenleRen365.Shared.AppConfiguration _config { get; set; }
        [Microsoft.AspNetCore.Components.Inject]
        private ZenleRenUser thisUser { get; set; }
        [Microsoft.AspNetCore.Components.Inject]
        private ActivityLogService _logger { get; set; }
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        [Microsoft.AspNetCore.Components.Inject]
        private Radzen.DialogService dialogService { get; set; }
        [Microsoft.AspNetCore.Components.Inject]
        private GraphServiceClient _graph { get; set; }
        [Microsoft.AspNetCore.Components.Parameter]
        public IMeeting runningMeeting { get; set; }

        protected override async Task OnInitializedAsync()
        {
            Stopwatch mysw = new Stopwatch();
            mysw.Start();
            // StateHasChanged runs before the log post, so the list appears without waiting for
            // the log call to finish.
            await totalactionitems.LoadItemsAsync(_graph);
            ready = true;
            StateHasChanged();
            mysw.Stop();
            await _logger.PostMessageAsync(eventtype: "Initialized", title: "ActionItemsPicker", duration: mysw.ElapsedMilliseconds, description: "Initialized", source: "zenleRen.Components.ActionItemsPicker", template: "", user: thisUser.Email);



        }

        /// <summary>
        /// Matches by id and not by object, and scans the whole list even after a match. For
        /// example, a row item with id X counts as selected if any meeting entry has id X. Each
        /// render calls it once per shown row, so each render also posts one log message per row.
        /// </summary>
        private bool isInMeeting(ZenleRenTask item)
        {
            Stopwatch mysw = new Stopwatch();
            mysw.Start();
            bool isin = false;
            foreach (ZenleRenTask mtask in runningMeeting.ActionItems)
            {
                if (mtask.id == item.id)
                {
                    isin = true;
                }
            }
            mysw.Stop();
            _logger.PostMessageAsync("IsInMeeting", "zenleRenTask " + item.title, mysw.ElapsedMilliseconds, "Checking if Item is in meeting", "zenleRen.Components.ActionItemsPicker", "", thisUser.Email);
            return isin;
        }
        /// <summary>
        /// Toggles membership. An item not found by id is appended, and an item found by id is
        /// removed.
        /// </summary>
        private void onSelected(ZenleRenTask item)
        {
            if (!isInMeeting(item))
            {
                runningMeeting.ActionItems.Add(item);
            }
            else
            { //is in already so remove
                // Looks the entry up by id, so the object removed is the one the meeting list
                // holds, which may differ from the row's item.
                ZenleRenTask removeitem = runningMeeting.ActionItems.Where(a => a.id == item.id).First();
                runningMeeting.ActionItems.Remove(removeitem);
            }
            StateHasChanged();
        }

        private void SaveClicked()
        {
            // The selection changes were already made to runningMeeting as each button was
            // clicked. Notify is what tells the meeting about them, and it runs before the dialog
            // closes.
            _logger.PostMessageAsync("SaveClicked", "Saving the Chosen Tasks", 0, "Checking if Item is in meeting", "zenleRen.Components.ActionItemsPicker", "", thisUser.Email);
            runningMeeting.Notify();
            dialogService.Close(null);
        }

        /// <summary>
        /// Closes without Notify. Any toggles made earlier stay in runningMeeting.ActionItems,
        /// since that list was edited in place.
        /// </summary>
        private void CancelClicked()
        {
            dialogService.Close(null);
        }

        private async Task NewClicked()
        {
            ready = false;
            StateHasChanged();
            _logger.PostMessageAsync("NewClicked", "Add New Action Item", 0, "Adding a New Action Item", "zenleRen.Components.ActionItemsPicker", "", thisUser.Email);
            // Awaits the dialog's result. A null result, such as from closing without a value,
            // adds nothing.
            var newAction = await dialogService.OpenAsync<AddActionItem>(Loc["AddActionItem"]);
            if (newAction != null)
            {
                // Inserting at index 0 puts the new item first in the rendered list.
                totalactionitems.ActionItems.Insert(0, newAction);
                if (_config.AddActionItemsToMeetingAutomatically)
                {
                    // Only when the configuration flag is set does the new item also join the
                    // meeting. Otherwise the user must select it.
                    runningMeeting.ActionItems.Add(newAction);
                }
                
            }
            ready = true;
            StateHasChanged();
        }

        /// <summary>
        /// Builds the markup by hand. Each sequence number belongs to one position in this code, so
        /// the loop reuses numbers 5 to 22 for every row, and Blazor's diffing relies on that.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "max-height:400px;overflow-y:scroll");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-12");
            if (ready)
            {
                // Only items with Completed false get a row.
                foreach (ZenleRenTask item in totalactionitems.ActionItems.Where(a => !a.Completed))
                {
                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "class", "row d-flex align-items-baseline");
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "col-lg-4 col-4 py-2");
                    // The two branches use different sequence numbers (9 and 12), so a toggle
                    // replaces the button rather than updating it. The selected button keeps the
                    // default style, and the unselected one uses Light.
                    if (isInMeeting(item))
                    {
                        builder.OpenComponent<RadzenButton>(9);
                        builder.AddAttribute(10, "Text", (string)Loc["Selected"]);
                        builder.AddAttribute(11, "Click", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => onSelected(item)));
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenComponent<RadzenButton>(12);
                        builder.AddAttribute(13, "Text", (string)Loc["Select"]);
                        builder.AddAttribute(14, "ButtonStyle", ButtonStyle.Light);
                        builder.AddAttribute(15, "Click", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => onSelected(item)));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(16, "\n");
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "col-lg-8 col-8");
                    builder.AddContent(19, item.title);
                    builder.AddContent(20, " [");
                    // The due date is converted to local time and shown as a short date inside
                    // brackets after the title.
                    builder.AddContent(21, item.dueDateTime.ToLocalTime().ToShortDateString());
                    builder.AddMarkupContent(22, "]\n");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // Shown while ready is false. The Indeterminate mode makes the bar animate, and
                // Value 100 with ShowValue false keeps it full and unlabeled.
                builder.OpenComponent<RadzenProgressBar>(23);
                builder.AddAttribute(24, "Value", 100d);
                builder.AddAttribute(25, "ShowValue", false);
                builder.AddAttribute(26, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(27, "Style", "margin-bottom: 20px");
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "row");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col-4 py-2");
            builder.OpenComponent<RadzenButton>(33);
            builder.AddAttribute(34, "Text", (string)Loc["New"]);
            builder.AddAttribute(35, "Click", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, NewClicked));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(36, "\n");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "col-4 py-2");
            builder.AddAttribute(39, "style", "text-align:center");
            builder.OpenComponent<RadzenButton>(40);
            builder.AddAttribute(41, "Text", (string)Loc["Cancel"]);
            builder.AddAttribute(42, "Click", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n");

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "col-4 py-2");
            builder.OpenComponent<RadzenButton>(46);
            // Marked as a submit button and floated right. Its click still goes to SaveClicked.
            builder.AddAttribute(47, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(48, "style", "float:right;");
            builder.AddAttribute(49, "Text", (string)Loc["Save"]);
            builder.AddAttribute(50, "Click", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, SaveClicked));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
