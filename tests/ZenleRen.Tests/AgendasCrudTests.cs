using System.Text.Json;
using Bunit;
using ZenleRen.Components;
using Xunit;

namespace ZenleRen.Tests;

public class AgendasCrudTests : ComponentTestBase
{
    /// <summary>
    /// Reads the agenda file back through its download URL; null once the file is gone, which is
    /// how deletion is checked.
    /// </summary>
    private async Task<Agenda> StoredAgenda(string name)
    {
        var file = await DriveItemAt("ZenleRen", "Agendas", name + ".agenda");
        if (file == null)
        {
            return null;
        }
        var download = (await Graph.Drives["me"].Items[file.Id].GetAsync()).AdditionalData["@microsoft.graph.downloadUrl"].ToString();
        return JsonSerializer.Deserialize<Agenda>(await new HttpClient().GetStringAsync(download));
    }

    [Fact]
    public async Task CreatesEditsAndDeletesAnAgendaFile()
    {
        // A folder among the agenda files holds no agenda.
        await new O365Agendas().Setup(Graph, new HttpClient());
        await Graph.Drives["me"].Items[(await DriveItemAt("ZenleRen", "Agendas")).Id].Children.PostAsync(new Microsoft.Graph.Models.DriveItem { Name = "Archive", Folder = new() });
        var cut = RenderWithDialogs<AgendasCRUD>();
        cut.WaitForState(() => cut.RenderCount > 1, Wait);

        cut.FindAll("button").First(b => b.TextContent.Contains("CreateNew")).Click();
        InDialog("textarea");
        Dialogs.FindAll("input")[0].Change("Weekly");
        Dialogs.Find("textarea").Change("Team sync");
        // Input 0 is the agenda's name, 1 the item's title and 2 its percentage.
        Dialogs.FindAll("input")[1].Change("Intro");
        Dialogs.FindAll("input")[2].Change("60");
        Dialogs.FindAll("button").First(b => b.InnerHtml.Contains("add")).Click();
        // The item has to be added before saving, or the stored agenda would have no items.
        Dialogs.FindAll("button").First(b => b.TextContent.Contains("Save")).Click();

        // "[1]" counts only the new agenda; the Archive folder made above must not be listed.
        cut.WaitForAssertion(() => Assert.Contains("[1]", cut.Markup), Wait);
        Assert.Contains("Team sync", cut.Find("tbody").TextContent);
        var stored = await StoredAgenda("Weekly");
        // Checks the file in the drive, not only what the grid shows.
        Assert.Equal(("Team sync", "Intro", 60m), (stored.Description, stored.Items.Single().Title, stored.Items.Single().Percentage));

        cut.FindAll("tbody i").First(i => i.TextContent == "edit").Click();
        InDialog("textarea").Change("Whole team sync");
        Dialogs.FindAll("button").First(b => b.TextContent.Contains("Save")).Click();
        cut.WaitForAssertion(() => Assert.Contains("Whole team sync", cut.Find("tbody").TextContent), Wait);
        Assert.Equal("Whole team sync", (await StoredAgenda("Weekly")).Description);

        cut.FindAll("tbody i").First(i => i.TextContent == "close").Click();
        // Deleting takes the count back to "[0]", and the file itself must be gone from the drive.
        cut.WaitForAssertion(() => Assert.Contains("[0]", cut.Markup), Wait);
        Assert.DoesNotContain("Whole team sync", cut.Markup);
        Assert.Null(await StoredAgenda("Weekly"));
    }
}
