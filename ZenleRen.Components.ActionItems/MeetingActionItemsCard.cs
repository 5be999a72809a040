/*
 * Renders a card listing a meeting's action items, each shown as a clickable paragraph that opens
 * an edit dialog for that task. Outside guest mode the header also carries an add icon that opens
 * a picker dialog bound to the same meeting, and the card re-renders once that dialog closes.
 * Completed items are drawn with an overline, open ones without.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;

namespace ZenleRen.Components.ActionItems;
public class MeetingActionItemsCard : ComponentBase
{
    [Inject]
    ZenleRenUser thisUser { get; set; }
    [Inject]
    ActivityLogService? _logger { get; set; }
    [Parameter]
    public IMeeting runningMeeting { get; set; }
    [Parameter]
    public bool GuestMode { get; set; }
    bool expanded { get; set; }
    [Inject]
    private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
    private void onExpandClicked()
    {
        this.expanded = !expanded;
    }

    /// <summary>
    /// The add icon's callback gets this method as a plain action, so the callback completes at
    /// once. The explicit StateHasChanged is what rebuilds the list from runningMeeting.ActionItems
    /// after the picker dialog closes.
    /// </summary>
    private async void OnAddClick() {
        await this.dialogService.OpenAsync<ActionItemsPicker>(Loc["AddActionItems"], new Dictionary<string, object> { { "runningMeeting", this.runningMeeting } });
        StateHasChanged();
    }
    /// <summary>
    /// Opens the edit dialog with the clicked task as its model parameter. The EventCallback is
    /// created with this card as receiver, so the card re-renders after the returned task
    /// completes.
    /// </summary>
    private async Task TaskClicked(ZenleRenTask thisTask) {
        await this.dialogService.OpenAsync<EditActionItem>(Loc["EditActionItem"], new Dictionary<string, object> { { "model", thisTask } });
    }
    [Inject]
    private DialogService dialogService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => {
            content.OpenElement(2, "h3");
            content.OpenElement(3, "span");
            content.AddContent(4, Loc["ActionItems"]);
            content.CloseElement();
            content.OpenElement(5, "span");
            content.AddAttribute(6, "style", "float:right;");
            // Guest mode hides only the add icon; the expand icon and the item list are still
            // rendered.
            if (!GuestMode) {
                content.OpenComponent<RadzenIcon>(7);
                content.AddAttribute(8, "Icon", "add");
                content.AddAttribute(9, "Style", "cursor:pointer;");
                content.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                content.CloseComponent();
            }
            content.OpenComponent<RadzenIcon>(11);
            content.AddAttribute(12, "Icon", "expand_more");
            content.AddAttribute(13, "Style", "cursor:pointer;");
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();
            // A null ActionItems collection renders the header alone, with no item paragraphs.
            if (runningMeeting.ActionItems != null) {
                // The foreach variable is fresh on each iteration, so each click lambda captures
                // its own task rather than the last one.
                foreach (var task in runningMeeting.ActionItems) {
                    // The two branches use separate sequence numbers (14–17 and 18–21), so the
                    // renderer's diff treats completed and open items as distinct structures.
                    if (task.Completed) {
                        content.OpenElement(14, "p");
                        content.AddAttribute(15, "style", "text-decoration:overline; cursor:pointer");
                        content.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TaskClicked(task)));
                        content.AddContent(17, task.title);
                        content.CloseElement();
                    }
                    else {
                        content.OpenElement(18, "p");
                        content.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TaskClicked(task)));
                        content.AddAttribute(20, "style", "cursor:pointer");
                        content.AddContent(21, task.title);
                        content.CloseElement();
                    }
                }
            }
        }));
        builder.CloseComponent();
    }
}
