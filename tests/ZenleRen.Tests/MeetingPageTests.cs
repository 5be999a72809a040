using Bunit;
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
}
