/*
 * Renders MyTeamCard and ProfileImageCard with data taken from the Graph client and checks what
 * each card shows.
 */
using Bunit;
using Microsoft.Graph.Models;
using Radzen.Blazor;
using ZenleRen.Components;
using Xunit;

namespace ZenleRen.Tests;

public class GraphCardTests : ComponentTestBase
{
    [Fact]
    public void MyTeamCardLinksTenTeamsAcrossPagesAndMarksTheRest()
    {
        var cut = Render<MyTeamCard>(p => p.Add(c => c._graph, Graph));
        // The format {i:00} pads to two digits, so the first ten links are /team/team-01 to
        // /team/team-10. The instance holds 12 teams, and the ones past ten are reached through
        // the "..." link to /teams.
        cut.WaitForAssertion(() => Assert.Equal(Enumerable.Range(1, 10).Select(i => $"/team/team-{i:00}"), cut.FindAll("a").Take(10).Select(a => a.GetAttribute("href"))), Wait);
        Assert.Equal("...", cut.Find("a[href='/teams']").TextContent);
        Assert.Equal(12, cut.Instance.teams.Count);
    }

    [Fact]
    public async Task ProfileImageCardShowsTheUserFromGraph()
    {
        var user = await Graph.Me.GetAsync();
        var cut = Render<ProfileImageCard>(p => p.Add(c => c.user, user).Add(c => c.photo, "data:image/png;base64,AA=="));

        Assert.Equal("Ann Example", cut.Find("h3").TextContent);
        Assert.Equal("Project Manager", cut.Find("p").TextContent);
        Assert.Contains("Building 1", cut.Find("li").TextContent);
        Assert.Equal("data:image/png;base64,AA==", cut.Find("img").GetAttribute("src"));
        // Without a photo parameter the card renders no img element at all.
        Assert.Empty(Render<ProfileImageCard>(p => p.Add(c => c.user, user)).FindAll("img"));
    }
}
