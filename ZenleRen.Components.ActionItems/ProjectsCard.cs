/*
 * Loads every Planner plan of the signed-in user through the supplied Graph client, then renders a
 * card linking to at most ten of them. Initialization fills plans page by page and sets ready only
 * after the last page, so until then the card shows a loading text. The header icon and an
 * ellipsis row both lead to the full projects page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;

namespace ZenleRen.Components.ActionItems;
public class ProjectsCard : ComponentBase
{
    [Inject]
    ZenleRenUser thisUser { get; set; }
    [Inject]
    ActivityLogService? _logger { get; set; }
    [Parameter]
    public GraphServiceClient _graph { get; set; }
    [Inject]
    private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
    [Inject]
    private NavigationManager _navman { get; set; }

    protected override async Task OnInitializedAsync() {
        // The list starts empty on each initialization and is filled only by the iterator callback
        // below.
        plans = new List<PlannerPlan>();
        var ps = await _graph.Me.Planner.Plans.GetAsync();
        await PageIterator<PlannerPlan, PlannerPlanCollectionResponse>.CreatePageIterator(
                  _graph, ps,
                  (p) => {
                      plans.Add(p);
                      return true;
                  }
              ).IterateAsync();
        // This is set after iteration completes; Blazor re-renders when OnInitializedAsync
        // finishes, which replaces the loading text with the list.
        ready = true;
    }
    bool ready { get; set; }
    List<PlannerPlan> plans { get; set; }
    private void OnIconClick() {
        // With forceLoad false, navigation stays inside the client app, and with replace false it
        // adds a history entry.
        _navman.NavigateTo("/projects", false, false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => {
            content.OpenElement(2, "h2");
            content.OpenElement(3, "span");
            content.AddContent(4, Loc["Projects"]);
            content.CloseElement();
            content.OpenElement(5, "span");
            content.AddAttribute(6, "style", "float:right;");
            content.OpenComponent<RadzenIcon>(7);
            content.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => OnIconClick()));
            content.AddAttribute(9, "Icon", "card_travel");
            content.AddAttribute(10, "Style", "cursor:pointer;");
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();
            if (ready) {
                // Example: with 13 plans, the first 10 become links to /project/{Id}, and the
                // check below adds a single ellipsis row linking to /projects.
                foreach (var p in plans.Take(10)) {
                    content.OpenElement(11, "div");
                    content.AddAttribute(12, "class", "row");
                    content.OpenElement(13, "div");
                    content.AddAttribute(14, "class", "col-12 text-truncate");
                    content.OpenElement(15, "a");
                    content.AddAttribute(16, "href", "/project/" + p.Id);
                    content.AddContent(17, p.Title);
                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();
                }
                if (plans.Count > 10) {
                    content.AddMarkupContent(18, "<div class=\"row\"><div class=\"col-12 text-truncate\"><a href=\"/projects\">...</a></div></div>");
                }
            }
            else {
                content.OpenElement(19, "p");
                content.AddContent(20, Loc["Loading"]);
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }
}
