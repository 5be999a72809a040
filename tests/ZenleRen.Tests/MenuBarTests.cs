/*
 * Renders the menu bar and the pre-login home page in bUnit. The tests check which links signed-in
 * users and visitors see, which link is marked current, and where the login and sign-up buttons
 * navigate.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using ZenleRen.Components;
using Xunit;

namespace ZenleRen.Tests;

public class MenuBarTests : ComponentTestBase
{
    [Fact]
    public void ShowsTheLinksAndHighlightsTheOneClicked()
    {
        AddAuthorization().SetAuthorized("ann@contoso.com");
        var cut = Render<MenuBar>();

        Assert.Equal(new[] { "/", "/Scheduler", "/ActionItems", "/Projects", "/Settings", "/Agendas", "/MeetingRecordings", "/About" },
            cut.FindAll("a[href^='/']").Select(a => a.GetAttribute("href")));
        // Before any click the root link carries aria-current=page, and clicking another link
        // moves that marker to it.
        Assert.Equal("/", cut.Find("a[aria-current=page]").GetAttribute("href"));

        cut.Find("a[href='/Agendas']").Click();
        Assert.Equal("/Agendas", cut.Find("a[aria-current=page]").GetAttribute("href"));
        Assert.Contains("ann@contoso.com", cut.Markup);
        Assert.Contains("authentication/logout", cut.Markup);
    }

    [Fact]
    public void VisitorsSeeNoMeetingLinksUntilTheMobileMenuOpens()
    {
        // No user is set as authorized here, so the desktop menu shows no meeting links and offers
        // login instead.
        AddAuthorization();
        var cut = Render<MenuBar>();
        Assert.Empty(cut.FindAll("a[href='/Scheduler']"));
        Assert.Contains("authentication/login", cut.Markup);

        cut.Find("button[aria-controls=mobile-menu]").Click();
        Assert.Single(cut.FindAll("#mobile-menu a[href='/Scheduler']"));

        // Following a link from the opened mobile menu is expected to close it, so the
        // #mobile-menu element disappears.
        cut.Find("#mobile-menu a[href='/About']").Click();
        Assert.Empty(cut.FindAll("#mobile-menu"));
    }

    [Fact]
    public void PreLoginButtonsGoToTheLoginPage()
    {
        var navigation = Services.GetRequiredService<NavigationManager>();
        var cut = Render<PreLoginHomePage>();
        foreach (var button in new[] { "Login", "SignUp" })
        {
            // Navigation is reset to the root before each button, so the EndsWith check reflects
            // this button's click rather than the previous one's.
            navigation.NavigateTo("/");
            cut.FindAll("button").First(b => b.TextContent.Contains(button)).Click();
            Assert.EndsWith("/authentication/login", navigation.Uri);
        }
    }
}
