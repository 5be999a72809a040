/*
 * Exercises FileExplorer against Graph: a folder for the meeting under zenleRen365, named by the
 * event's ICalUId, browsing its subfolders, uploading files and opening the folder on the web.
 * ShowMeetingFolder is the shared setup. It creates an event unless one is passed, renders the
 * explorer with GraphService, Meeting and a MeetingFolderFound callback, and waits until
 * Correspondence, Documents and MeetingNotes are listed. Each test therefore starts from a listed
 * meeting folder.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph.Models;
using ZenleRen.Components;
using ZenleRen.Components.Files;
using Xunit;

namespace ZenleRen.Tests;

public class FileExplorerTests : ComponentTestBase
{
    /// <summary>
    /// Passing an existing meeting lets a test render the explorer twice for the same event; a null
    /// callback is replaced by a no-op.
    /// </summary>
    private async Task<(Event Meeting, IRenderedComponent<FileExplorer> Explorer)> ShowMeetingFolder(Event meeting = null, Action<DriveItem> found = null)
    {
        meeting ??= await AddEvent("Budget review", DateTime.Now.AddDays(1));
        var cut = Render<FileExplorer>(p => p.Add(c => c.GraphService, Graph).Add(c => c.Meeting, meeting).Add(c => c.MeetingFolderFound, found ?? (_ => { })));
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Correspondence", "Documents", "MeetingNotes" }, Folders(cut)), Wait);
        return (meeting, cut);
    }

    /// <summary>
    /// Each name is the nested card's text with its icon text removed, sorted so the comparison
    /// does not depend on the order the children come back in.
    /// </summary>
    private static IEnumerable<string> Folders(IRenderedComponent<FileExplorer> cut) =>
        cut.FindAll(".rz-card .rz-card").Select(c => c.TextContent.Replace(c.QuerySelector("i")!.TextContent, "").Trim()).Order();

    [Fact]
    public async Task ShowingAMeetingMakesItsFolderOnlyOnce()
    {
        DriveItem found = null;
        var (meeting, _) = await ShowMeetingFolder(found: f => found = f);

        var folder = await DriveItemAt("zenleRen365", meeting.ICalUId);
        Assert.Equal(folder.Id, found.Id);
        Assert.Equal(folder.Id, Services.GetRequiredService<IMeeting>().MeetingFolderId);

        // A second render for the same meeting must reuse the folder: zenleRen365 still holds one
        // child, and the meeting folder still holds exactly three.
        await ShowMeetingFolder(meeting);
        Assert.Single((await Graph.Drives["me"].Items[(await DriveItemAt("zenleRen365")).Id].Children.GetAsync()).Value);
        Assert.Equal(3, (await Graph.Drives["me"].Items[folder.Id].Children.GetAsync()).Value.Count);

        // Without a graph client there is no folder to show.
        Assert.Equal("Files", Render<FileExplorer>().Find("h3 span").TextContent);
    }

    [Fact]
    public async Task FoldersOpenAndTheReturnIconGoesUp()
    {
        var (_, cut) = await ShowMeetingFolder();
        // A lightgrey return icon marks the meeting folder's top level; seeing it again after
        // going up shows the explorer is back there.
        Assert.Equal("color:lightgrey;", cut.FindAll("i").First(i => i.TextContent == "keyboard_return").GetAttribute("style"));

        await cut.InvokeAsync(() => cut.FindAll(".rz-card .rz-card").First(c => c.TextContent.Contains("Documents")).Click());
        cut.WaitForAssertion(() => Assert.Equal("NoFilesFound", cut.Find("p").TextContent), Wait);

        await cut.InvokeAsync(() => cut.FindAll("i").First(i => i.TextContent == "keyboard_return").Click());
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Correspondence", "Documents", "MeetingNotes" }, Folders(cut)), Wait);
        Assert.Equal("color:lightgrey;", cut.FindAll("i").First(i => i.TextContent == "keyboard_return").GetAttribute("style"));
    }

    [Fact]
    public async Task UploadedFilesGoUpInSlicesAndAreListed()
    {
        var (meeting, cut) = await ShowMeetingFolder();
        // 700 KiB of bytes cycling through 0..250. Because 251 divides no power-of-two size, a
        // slice stored at the wrong offset would change the bytes compared against the download
        // URL below.
        var report = Enumerable.Range(0, 700 * 1024).Select(i => (byte)(i % 251)).ToArray();
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(report, "report.pdf"), InputFileContent.CreateFromText("Minutes", "minutes.txt"));

        cut.WaitForAssertion(() => Assert.Contains("report.pdf", cut.Markup), Wait);
        Assert.Contains("minutes.txt", cut.Markup);
        var stored = await DriveItemAt("zenleRen365", meeting.ICalUId, "report.pdf");
        var download = (await Graph.Drives["me"].Items[stored.Id].GetAsync()).AdditionalData["@microsoft.graph.downloadUrl"].ToString();
        Assert.Equal(report, await new HttpClient().GetByteArrayAsync(download));

        // More files than three at once are refused, and the folder is shown again.
        cut.FindComponent<InputFile>().UploadFiles(Enumerable.Range(1, 4).Select(i => InputFileContent.CreateFromText("Note", $"note{i}.txt")).ToArray());
        // Four files give exactly one error, and the listing comes back with report.pdf but
        // without note1.txt, so none of the four was stored.
        cut.WaitForAssertion(() => Assert.Single(Errors), Wait);
        cut.WaitForAssertion(() => Assert.Contains("report.pdf", cut.Markup), Wait);
        Assert.DoesNotContain("note1.txt", cut.Markup);
    }

    [Fact]
    public async Task TheFolderIconOpensTheMeetingFolderOnTheWeb()
    {
        var (meeting, cut) = await ShowMeetingFolder();
        await cut.InvokeAsync(() => cut.FindAll("i").First(i => i.TextContent == "folder").Click());
        var folder = await DriveItemAt("zenleRen365", meeting.ICalUId);
        // The folder icon must call the JS "open" function with the folder's WebUrl and "_blank".
        cut.WaitForAssertion(() => Assert.Equal(new object[] { folder.WebUrl, "_blank" }, JSInterop.VerifyInvoke("open").Arguments), Wait);
    }
}
