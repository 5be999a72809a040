/*
 * Shows a card of the signed-in user's joined teams, fetched through Microsoft Graph.
 * OnInitializedAsync loads the first page and follows any further pages into teams, then sets
 * ready. Until then, BuildRenderTree shows a localized loading line. Once ready, up to ten teams
 * appear as links to their own page, with an ellipsis link to /teams when there are more. The
 * header icon also navigates to /teams.
 */
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Radzen.Blazor;

namespace ZenleRen.Components;
public class MyTeamCard: ComponentBase {
    [Inject]
    private ZenleRenUser thisUser { get; set; }

    [Inject]
    private ActivityLogService _logger { get; set; }

    [Inject]
    private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

    [Inject]
    private NavigationManager _navman { get; set; }

    /// <summary>
    /// Graph client supplied by the parent. It must be set before initialization, because
    /// OnInitializedAsync calls it directly.
    /// </summary>
    [Parameter]
    public GraphServiceClient _graph { get; set; }

    public List<Team> teams { get; set; }

    /// <summary>
    /// Set only after every page has been read. The render path checks it before touching teams,
    /// which is still null during the first render while the request is pending.
    /// </summary>
    public bool ready { get; set; } = false;

    protected override async Task OnInitializedAsync()
    {
        var myTeams = await _graph.Me.JoinedTeams.GetAsync();
        
        
        teams = new List<Team>();
        // PageIterator walks the first response and any next-page links. The callback adds each
        // team and returns true to keep iterating.
        var pageIterator = PageIterator<Team, TeamCollectionResponse>.CreatePageIterator(
            _graph,
            myTeams,
            (m) =>
            {
                    teams.Add(m);
                
                return true;
            }
        );
        await pageIterator.IterateAsync();
        ready = true;
    }

    private void OnIconClick()
    {
        _navman.NavigateTo("/teams");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "h2");
            content.OpenElement(3, "span");
            content.AddContent(4, Loc["Teams"].Value);
            content.CloseElement();
            content.OpenElement(5, "span");
            content.AddAttribute(6, "style", "float:right;");
            content.OpenComponent<RadzenIcon>(7);
            content.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnIconClick()));
            content.AddAttribute(9, "Icon", "group");
            content.AddAttribute(10, "Style", "cursor:pointer;");
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();

            if (ready)
            {
                // Only the first ten teams are rendered. For example, 13 teams give ten links plus
                // the ellipsis row below.
                foreach (var team in teams.Take(10))
                {
                    content.OpenElement(11, "div");
                    content.AddAttribute(12, "class", "row");
                    content.OpenElement(13, "div");
                    content.AddAttribute(14, "class", "col-12 text-truncate");
                    content.OpenComponent<RadzenLink>(15);
                    content.AddAttribute(16, "Path", "/team/" + team.Id);
                    content.AddAttribute(17, "Text", team.DisplayName);
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                }
                if (teams.Count > 10)
                {
                    content.AddMarkupContent(18, "<div class=\"row\"><div class=\"col-12 text-truncate\"><a href=\"/teams\">...</a></div></div>");
                }
            }
            else
            {
                content.OpenElement(19, "p");
                content.AddContent(20, Loc["Loading"].Value);
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }
}
