/*
 * Checks the Meeting page in two ways. First it renders the page for a posted event with two
 * attendees and waits for the title, attendees and body. Then it starts the app in a
 * WebApplicationFactory host that shares the test's Graph client and follows the sign-in redirects
 * and cookie by hand.
 */
using System.Net;
using Bunit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using ZenleRen365.Components.Pages;
using ZenleRen365.Shared;
using Xunit;

namespace ZenleRen.Tests;

public class MeetingPageTests : ComponentTestBase
{
    [Fact]
    public async Task TheMeetingPageShowsTheEventsTitleAttendeesAndNotes()
    {
        var posted = await AddEvent("Quarterly planning", DateTime.Now.AddDays(1), "bob@contoso.com", "carol@fabrikam.com");
        await Services.GetRequiredService<ZenleRenUser>().PopulateAsync(Graph);
        MeasureGauges();

        var cut = RenderWithDialogs<Meeting>(p => p.Add(c => c.Id, posted.Id));

        cut.WaitForAssertion(() => Assert.Equal("Quarterly planning", cut.Find("h2").TextContent), Wait);
        Assert.Contains("bob@contoso.com - None", cut.Markup);
        Assert.Contains("carol@fabrikam.com - None", cut.Markup);
        Assert.Contains("<p>Agenda: budget</p>", cut.Markup);
    }

    [Fact]
    public async Task APageAddressTypedSignedOutGoesToTheSignInWhoseCookieKeepsThePagesOpenUntilLogOut()
    {
        var graph = Graph;
        // The Graph client is copied into a local so the host's singleton registration uses the
        // test's instance.
        await using var app = new WebApplicationFactory<ZenleRen365.Components.App>().WithWebHostBuilder(host => host.ConfigureServices(services => services.AddSingleton(graph)));
        var browser = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var visitor = await browser.GetAsync("/meeting/any");
        // A signed-out request is sent to login with its path in ReturnUrl. Following that
        // redirect leads back to /meeting/any, and the cookie set there lets /Scheduler answer OK
        // until logout makes it redirect again.
        Assert.Equal("/authentication/login?ReturnUrl=%2Fmeeting%2Fany", visitor.Headers.Location.PathAndQuery);
        Assert.Equal("/meeting/any", (await browser.GetAsync(visitor.Headers.Location)).Headers.Location.OriginalString);
        Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync("/Scheduler")).StatusCode);

        await browser.GetAsync("/authentication/logout");
        Assert.Equal(HttpStatusCode.Redirect, (await browser.GetAsync("/Scheduler")).StatusCode);
    }
}
