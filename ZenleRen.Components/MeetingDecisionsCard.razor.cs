/*
 * Renders a card listing a meeting's decisions and lets the user add or edit them through a
 * dialog. The header shows a localized title and, unless GuestMode is set, an add icon wired to
 * onAddDecision. Each decision row is clickable and calls EditDecision with that decision. Both
 * handlers open the AddDecision dialog, write the returned decision into runningMeeting.Decisions,
 * call runningMeeting.Notify and then StateHasChanged so the card redraws. A null dialog result
 * adds or replaces nothing.
 */
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Radzen.Blazor;
namespace ZenleRen.Components;
public class MeetingDecisionsCard: ComponentBase {

    [Inject]
    private ZenleRenUser thisUser { get; set; }

    [Inject]
    private ActivityLogService _logger { get; set; }

    [Inject]
    private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

    [Inject]
    private DialogService dialogService { get; set; }

    /// <summary>
    /// Meeting whose Decisions list this component changes in place. It defaults to a fresh
    /// ZenleRenMeeting when no value is bound.
    /// </summary>
    [Parameter]
    public IMeeting runningMeeting { get; set; } = new ZenleRenMeeting();

    /// <summary>
    /// When true, the header omits the add icon, but rows stay clickable and still open the edit
    /// dialog.
    /// </summary>
    [Parameter]
    public bool GuestMode { get; set; }
    protected override void OnAfterRender(bool firstRender) {
    }

    /// <summary>
    /// Handler for the header add icon. It passes the meeting to the dialog, awaits the result and
    /// appends it to the list.
    /// </summary>
    public async void onAddDecision()
    {
        var newDecision =  await dialogService.OpenAsync<AddDecision>(Loc["AddDecision"], 
            new Dictionary<string, object>(){{"runningMeeting",runningMeeting}});
        // The list is created before the null-result check, so even a cancelled dialog leaves
        // Decisions non-null for the render loop.
        if (runningMeeting.Decisions == null)
            runningMeeting.Decisions = new List<MeetingDecision>();
        if (newDecision == null)
            return;
        runningMeeting.Decisions.Add(newDecision);
        runningMeeting.Notify();
        // Because this handler is async void, the event callback's automatic re-render runs when
        // it first yields, before the dialog closes. This explicit call draws the added row.
        StateHasChanged();
    }

    /// <summary>
    /// Opens the same dialog with the existing decision passed as "model". The result replaces the
    /// original in the slot that IndexOf finds, and a null result changes nothing.
    /// </summary>
    public async Task EditDecision(MeetingDecision Decision)
    {
        var newDecision = await dialogService.OpenAsync<AddDecision>("Edit Decision",
            new Dictionary<string, object>()
            {
                { "runningMeeting", runningMeeting },
                { "model", Decision }
            });
        if (newDecision != null)
        {
            runningMeeting.Decisions[runningMeeting.Decisions.IndexOf(Decision)] = newDecision;
            runningMeeting.Notify();
            StateHasChanged();
        }
        
    }

    /// <summary>
    /// Hand-written render tree: a RadzenCard whose ChildContent holds a header line and one row
    /// per decision.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "h3");
            content.OpenElement(3, "span");
            content.AddContent(4, Loc["Decisions"].Value);
            content.CloseElement();
            content.OpenElement(5, "span");
            content.AddAttribute(6, "style", "float:right;");
            if (!GuestMode)
            {
                content.OpenComponent<RadzenIcon>(7);
                content.AddAttribute(8, "Icon", "add");
                content.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onAddDecision));
                content.AddAttribute(10, "Style", "cursor:pointer;");
                content.CloseComponent();
            }
            content.CloseElement();
            content.CloseElement();

            // Null entries are skipped. A status that matches no case renders no row.
            foreach (var decision in runningMeeting.Decisions)
            {
                if (decision == null)
                    continue;

                // The four branches emit the same markup and differ only in icon colour: green for
                // Agreed, red for Rejected, blue for New and grey for Pending. Each branch uses
                // its own sequence numbers, so the renderer's diff can tell the branches apart
                // when a decision's status changes.
                switch (decision.Status)
                {
                    case MeetingDecisionStatus.Agreed:
                        content.OpenElement(11, "div");
                        content.AddAttribute(12, "class", "row");
                        content.OpenElement(13, "div");
                        content.AddAttribute(14, "class", "col-12 text-truncate");
                        content.OpenElement(15, "span");
                        content.AddAttribute(16, "style", "cursor:pointer;");
                        // The lambda captures the foreach variable, which C# scopes per iteration,
                        // so each row opens the edit dialog for its own decision.
                        content.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditDecision(decision)));
                        content.OpenComponent<RadzenIcon>(18);
                        // A missing IconName is passed as an empty string rather than null.
                        content.AddAttribute(19, "Icon", decision.IconName ?? "");
                        content.AddAttribute(20, "style", "color:green;");
                        content.CloseComponent();
                        content.AddContent(21, " ");
                        content.AddContent(22, decision.Title);
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();
                        break;
                    case MeetingDecisionStatus.Rejected:
                        content.OpenElement(23, "div");
                        content.AddAttribute(24, "class", "row");
                        content.OpenElement(25, "div");
                        content.AddAttribute(26, "class", "col-12 text-truncate");
                        content.OpenElement(27, "span");
                        content.AddAttribute(28, "style", "cursor:pointer;");
                        content.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditDecision(decision)));
                        content.OpenComponent<RadzenIcon>(30);
                        content.AddAttribute(31, "Icon", decision.IconName ?? "");
                        content.AddAttribute(32, "style", "color:red;");
                        content.CloseComponent();
                        content.AddContent(33, " ");
                        content.AddContent(34, decision.Title);
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();
                        break;
                    case MeetingDecisionStatus.New:
                        content.OpenElement(35, "div");
                        content.AddAttribute(36, "class", "row");
                        content.OpenElement(37, "div");
                        content.AddAttribute(38, "class", "col-12 text-truncate");
                        content.OpenElement(39, "span");
                        content.AddAttribute(40, "style", "cursor:pointer;");
                        content.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditDecision(decision)));
                        content.OpenComponent<RadzenIcon>(42);
                        content.AddAttribute(43, "Icon", decision.IconName ?? "");
                        content.AddAttribute(44, "style", "color:blue;");
                        content.CloseComponent();
                        content.AddContent(45, " ");
                        content.AddContent(46, decision.Title);
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();
                        break;
                    case MeetingDecisionStatus.Pending:
                        content.OpenElement(47, "div");
                        content.AddAttribute(48, "class", "row");
                        content.OpenElement(49, "div");
                        content.AddAttribute(50, "class", "col-12 text-truncate");
                        content.OpenElement(51, "span");
                        content.AddAttribute(52, "style", "cursor:pointer");
                        content.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditDecision(decision)));
                        content.OpenComponent<RadzenIcon>(54);
                        content.AddAttribute(55, "Icon", decision.IconName ?? "");
                        content.AddAttribute(56, "style", "color:grey;");
                        content.CloseComponent();
                        content.AddContent(57, " ");
                        content.AddContent(58, decision.Title);
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();
                        break;
                }
            }
        }));
        builder.CloseComponent();
    }
}
