/*
 * Tests the cards and dialogs around a running meeting: agenda stepping, choosing and editing,
 * notes, the timer, participants, markdown and a JS interop wrapper. Meeting posts an event,
 * populates ZenleRenUser from Graph and wraps the event read back from Graph in a ZenleRenMeeting.
 * Agenda builds an Agenda with one item per title. Tests then change the meeting object directly
 * or click rendered icons and buttons, and check both the meeting's state and the markup.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using ZenleRen.Components;
using ZenleRen.Components.Schedule;
using ZenleRen365.Shared;
using Xunit;

namespace ZenleRen.Tests;

public class MeetingCardTests : ComponentTestBase
{
    private async Task<ZenleRenMeeting> Meeting(params string[] attendees)
    {
        var posted = await AddEvent("Budget review", DateTime.Now.AddHours(-1), attendees);
        await Services.GetRequiredService<ZenleRenUser>().PopulateAsync(Graph);
        return new ZenleRenMeeting(await Graph.Me.Events[posted.Id].GetAsync());
    }

    private static Agenda Agenda(string name, params string[] items)
    {
        var agenda = new Agenda { Name = name };
        agenda.Items.AddRange(items.Select(i => new AgendaItem { Title = i }));
        return agenda;
    }

    [Fact]
    public async Task MeetingAgendaCardStepsThroughTheAgendaWhileRunning()
    {
        var meeting = await Meeting();
        var cut = RenderWithDialogs<MeetingAgendaCard>(p => p.Add(c => c.runningMeeting, meeting));
        Assert.Equal("NoAgendaDefined", cut.Find("p").TextContent);

        var weekly = Agenda("Weekly", "Welcome", "Numbers", "Close");
        weekly.Items[0].Percentage = 10;
        meeting.SetAgenda(weekly);
        meeting.Status = MeetingStatus.Running;
        // CurrentAgendaItem counts from 1 while MeetingAgenda is indexed from 0, so item 1 is
        // MeetingAgenda[0], as the timer test also shows.
        meeting.CurrentAgendaItem = 1;
        meeting.MeetingAgenda[0].status = AgendaItemStatus.running;
        cut.Render();
        // Welcome at 10 percent shows 0:06, matching the 6.00 minutes the edit dialog gives for 10
        // percent, so the posted event spans 60 minutes.
        Assert.Equal("0:06 - Welcome", cut.Find(".progress-bar").TextContent);

        // Stepping forward completes the first item, runs the second, greys the finished row and
        // writes one note naming the started item.
        await cut.FindAll("button").Single(b => b.TextContent == ">").ClickAsync(new());
        Assert.Equal((AgendaItemStatus.completed, AgendaItemStatus.running), (meeting.MeetingAgenda[0].status, meeting.MeetingAgenda[1].status));
        Assert.Contains("Numbers", cut.Find(".progress-bar").TextContent);
        Assert.Equal("color:gray;", cut.FindAll(".text-wrap").First().GetAttribute("style"));
        Assert.Equal("StartedAgendaItem Numbers", meeting.AdditionalNotes.Single().Contents);

        // Stepping back reverses both statuses; on the first item the "<" button is no longer
        // offered.
        await cut.FindAll("button").Single(b => b.TextContent == "<").ClickAsync(new());
        Assert.Equal((AgendaItemStatus.running, AgendaItemStatus.NotStarted), (meeting.MeetingAgenda[0].status, meeting.MeetingAgenda[1].status));
        Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent == "<");

        cut.FindAll("i").First(i => i.TextContent == "edit").Click();
        Dialogs.WaitForAssertion(() => Assert.Single(Dialogs.FindComponents<EditAgendaDialog>()), Wait);
        cut.FindAll("i").First(i => i.TextContent == "add").Click();
        Dialogs.WaitForAssertion(() => Assert.Single(Dialogs.FindComponents<AgendaChooser>()), Wait);

        // Deleting sets MeetingAgenda to null rather than to an empty list, and the card falls
        // back to NoAgendaDefined.
        await cut.FindAll("i").First(i => i.TextContent == "delete").ClickAsync(new());
        Assert.Null(meeting.MeetingAgenda);
        Assert.Equal("NoAgendaDefined", cut.Find("p").TextContent);

        meeting.Status = MeetingStatus.Paused;
        // SetAgenda goes through cut.InvokeAsync so any change notification reaches the component
        // on its dispatcher; with the meeting paused, no step buttons are rendered.
        await cut.InvokeAsync(() => meeting.SetAgenda(Agenda("Weekly", "Welcome")));
        cut.Render();
        Assert.Empty(cut.FindAll("button"));
    }

    [Fact]
    public async Task AgendaChooserSetsTheChosenAgendaAndListsANewOne()
    {
        var meeting = await Meeting();
        // O365Agendas is set up on the same Graph client, so the chooser can offer the Retro
        // agenda stored here.
        var stored = new O365Agendas();
        await stored.Setup(Graph, new HttpClient());
        await stored.AddAsync(Agenda("Retro", "Went well", "To improve"));
        var changes = 0;
        // Counting OnChange calls shows that choosing an agenda notifies listeners, not only
        // replaces the list.
        meeting.OnChange += () => changes++;

        var result = OpenDialog<AgendaChooser>(new Dictionary<string, object> { { "RunningMeeting", meeting } });
        Choose("Retro");
        Dialogs.FindAll("button").First(b => b.TextContent == "Save").Click();
        await result.WaitAsync(Wait);
        Assert.Equal(new[] { "Went well", "To improve" }, meeting.MeetingAgenda.Select(i => i.Title));
        Assert.True(changes > 0);

        // CreateNew opens the agenda editor. The saved Planning agenda has no items, so choosing
        // it leaves the meeting with an empty, non-null agenda.
        result = OpenDialog<AgendaChooser>(new Dictionary<string, object> { { "RunningMeeting", meeting } });
        InDialog("li");
        Dialogs.FindAll("button").First(b => b.TextContent == "CreateNew").Click();
        InDialog("textarea");
        Dialogs.FindAll("input")[0].Change("Planning");
        Dialogs.FindAll("button").Last(b => b.TextContent.Contains("Save")).Click();
        Choose("Planning");
        Dialogs.FindAll("button").First(b => b.TextContent == "Save").Click();
        await result.WaitAsync(Wait);
        Assert.Empty(meeting.MeetingAgenda);
    }

    [Fact]
    public async Task EditAgendaDialogSavesTheRowsInTheirTypedOrderAndMinutes()
    {
        var meeting = await Meeting();
        var agenda = Agenda("Weekly", "Welcome", "Numbers", "Close");
        (agenda.Items[0].Percentage, agenda.Items[1].Percentage, agenda.Items[2].Percentage) = (10, 50, 40);
        meeting.SetAgenda(agenda);
        var changes = 0;
        meeting.OnChange += () => changes++;
        var result = OpenDialog<EditAgendaDialog>(new Dictionary<string, object> { { "runningMeeting", meeting } });
        // The order column starts as 1, 2, 3. The minutes column is each percentage of the
        // 60-minute meeting: 10, 50 and 40 percent give 6.00, 30.00 and 24.00.
        Assert.Equal(new[] { "1", "2", "3" }, InDialog("tbody").QuerySelectorAll("tr").Select(r => r.QuerySelector("input")!.GetAttribute("value")));
        Assert.Equal(new[] { "6.00", "30.00", "24.00" }, Dialogs.FindAll("tbody tr").Select(r => r.QuerySelectorAll("input")[2].GetAttribute("value")));

        // The second row's icon removes Numbers; the new row gets order 0 and title Coffee.
        Dialogs.FindAll("tbody tr")[1].QuerySelector("i")!.Click();
        Dialogs.FindAll("button").First(b => b.TextContent == "Add").Click();
        Dialogs.FindAll("tbody tr").Last().QuerySelectorAll("input")[0].Change("0");
        Dialogs.FindAll("tbody tr").Last().QuerySelectorAll("input")[1].Change("Coffee");
        Dialogs.FindAll("button").First(b => b.TextContent == "Save").Click();
        await result.WaitAsync(Wait);

        // Rows are saved sorted by typed order, so Coffee (0) comes before Welcome (1) and Close
        // (3). The minutes keep 6 and 24, and the save raises OnChange exactly twice.
        Assert.Equal(new[] { "Coffee", "Welcome", "Close" }, meeting.MeetingAgenda.Select(i => i.Title));
        Assert.Equal(new[] { 0d, 6, 24 }, meeting.MeetingAgenda.Select(i => i.Duration.TotalMinutes));
        Assert.Equal(2, changes);
    }

    [Fact]
    public async Task MeetingNotesCardAddsChatLinesAndParagraphs()
    {
        var meeting = await Meeting();
        var cut = RenderWithDialogs<MeetingNotesCard>(p => p.Add(c => c.runningMeeting, meeting));
        Assert.Contains("<p>Agenda: budget</p>", cut.Markup);

        await cut.FindAll("i").First(i => i.TextContent == "chat").ClickAsync(new());
        await cut.Find("input.form-control").ChangeAsync(new ChangeEventArgs { Value = "<b>Decided</b><script>alert(1)</script>" });
        await cut.Find("input.form-control").KeyUpAsync(new KeyboardEventArgs { Key = "Enter" });
        // The note is stored raw, but the markup keeps the b tag and drops the script, so
        // sanitising happens only when rendering.
        Assert.Equal("<b>Decided</b><script>alert(1)</script>", meeting.AdditionalNotes.Single().Contents);
        Assert.Contains("<b>Decided</b>", cut.Markup);
        Assert.DoesNotContain("<script>", cut.Markup);
        Assert.Equal("ann@contoso.com", meeting.AdditionalNotes.Single().User);

        // view_headline swaps the one-line input for the HTML editor. ValueChanged is invoked
        // directly in place of typing, and send stores that HTML as the last note.
        await cut.FindAll("i").First(i => i.TextContent == "view_headline").ClickAsync(new());
        Assert.Empty(cut.FindAll("input.form-control"));
        await cut.InvokeAsync(() => cut.FindComponent<RadzenHtmlEditor>().Instance.ValueChanged.InvokeAsync("<ul><li>Budget agreed</li></ul>"));
        await cut.FindAll("button").Single(b => b.InnerHtml.Contains("send")).ClickAsync(new());
        Assert.Equal("<ul><li>Budget agreed</li></ul>", meeting.AdditionalNotes.Last().Contents);

        // Minimising sets NotesMinimized and greys the web_asset icon; clicking that icon restores
        // the card.
        await cut.FindAll("i").First(i => i.TextContent == "minimize").ClickAsync(new());
        Assert.True(meeting.NotesMinimized);
        Assert.Equal("color:lightgrey;cursor:pointer;", cut.FindAll("i").First(i => i.TextContent == "web_asset").GetAttribute("style"));
        await cut.FindAll("i").First(i => i.TextContent == "web_asset").ClickAsync(new());
        Assert.False(meeting.NotesMinimized);

        // In GuestMode the chat icon is not offered.
        var guest = Render<MeetingNotesCard>(p => p.Add(c => c.runningMeeting, meeting).Add(c => c.GuestMode, true));
        Assert.DoesNotContain(guest.FindAll("i"), i => i.TextContent == "chat");
    }

    [Fact]
    public async Task MeetingTimerStartsPausesAndEndsTheMeeting()
    {
        var meeting = await Meeting();
        meeting.SetAgenda(Agenda("Weekly", "Welcome", "Numbers"));
        meeting.EndDate = DateTime.Now.AddHours(1);
        MeasureGauges();
        var (ticks, ended) = (0, TimeSpan.Zero);
        // MeetingClick counts timer ticks and Ended captures the duration the timer reports when
        // the meeting stops.
        var cut = Render<MeetingTimer>(p => p.Add(c => c.runningMeeting, meeting).Add(c => c.StartTime, meeting.StartDate).Add(c => c.EndTime, meeting.EndDate)
            .Add(c => c.MeetingClick, _ => ticks++).Add(c => c.Ended, span => ended = span));
        IElement Icon(string name) => cut.FindAll("i").First(i => i.TextContent == name);

        await Icon("play_arrow").ClickAsync(new());
        // Starting sets Running, moves CurrentAgendaItem to 1 and marks MeetingAgenda[0] running.
        Assert.Equal((MeetingStatus.Running, 1, AgendaItemStatus.running), (meeting.Status, meeting.CurrentAgendaItem, meeting.MeetingAgenda[0].status));
        cut.WaitForAssertion(() => Assert.Matches(@"^\d\d:\d\d:\d\d$", cut.Find("h1").TextContent), Wait);
        Assert.Equal("color:green;", cut.Find("h1").GetAttribute("style"));

        // pause toggles between Paused and Running. After the third press play_arrow turns green
        // and clickable, and pressing it resumes the meeting and greys it again.
        await Icon("pause").ClickAsync(new());
        Assert.Equal(MeetingStatus.Paused, meeting.Status);
        await Icon("pause").ClickAsync(new());
        Assert.Equal(MeetingStatus.Running, meeting.Status);
        await Icon("pause").ClickAsync(new());
        Assert.Equal("color:green; cursor:pointer;", Icon("play_arrow").GetAttribute("style"));
        await Icon("play_arrow").ClickAsync(new());
        Assert.Equal("color:grey", Icon("play_arrow").GetAttribute("style"));
        Assert.Equal(MeetingStatus.Running, meeting.Status);

        await Icon("stop").ClickAsync(new());
        Assert.Equal(MeetingStatus.Ended, meeting.Status);
        Assert.True(meeting.ActualEnd > DateTime.Now.AddMinutes(-1));
        // After stop the heading turns black and shows 00:00, since the meeting ran well under a
        // minute of its planned hour.
        Assert.Equal("color:black;", cut.Find("h1").GetAttribute("style"));
        // The time the meeting took, not the time it was planned to take.
        Assert.Equal("00:00", cut.Find("h1").TextContent);
        Assert.True(ended < TimeSpan.FromMinutes(1));
        // No countdown goes on ticking once the meeting has ended.
        await Task.Delay(1200);
        var ticksAtEnd = ticks;
        await Task.Delay(1500);
        Assert.Equal(ticksAtEnd, ticks);

        // A guest given a bare meeting sees only the expand_more icon.
        var guest = Render<MeetingTimer>(p => p.Add(c => c.runningMeeting, new ZenleRenMeeting()).Add(c => c.GuestMode, true));
        Assert.Equal(new[] { "expand_more" }, guest.FindAll("i").Select(i => i.TextContent));
    }

    [Fact]
    public async Task MeetingTimerShowsRedOnceThePlannedEndHasPassed()
    {
        var meeting = await Meeting();
        // The planned end lies five minutes back, so once started the timer counts overtime in
        // red, beginning "00:05:".
        meeting.EndDate = DateTime.Now.AddMinutes(-5);
        meeting.SetAgenda(new Agenda { Name = "Empty" });
        MeasureGauges();
        var cut = Render<MeetingTimer>(p => p.Add(c => c.runningMeeting, meeting));
        await cut.FindAll("i").First(i => i.TextContent == "play_arrow").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal("color:red;", cut.Find("h1").GetAttribute("style")), Wait);
        Assert.StartsWith("00:05:", cut.Find("h1").TextContent);

        var now = DateTime.Now;
        // Pointers are read in render order. hands[0] is the hour on a 12-hour dial with minutes
        // as a fraction, so 14:30 gives 2.5. hands[2] is minutes divided by 5 plus seconds over
        // 300, so 30 min 15 s gives 6.05. The tolerances absorb the time between render and now.
        var hands = cut.FindComponents<RadzenRadialGaugeScalePointer>().Select(p => p.Instance.Value).ToList();
        Assert.Equal(now.Hour % 12 + now.Minute / 60.0, hands[0], 0.05);
        Assert.Equal(now.Minute * 0.2 + now.Second / 300.0, hands[2], 0.25);
    }

    [Fact]
    public async Task ParticipantsAreAddedAndRemovedInGraph()
    {
        var meeting = await Meeting("bob@contoso.com");
        var cut = RenderWithDialogs<ParticipantsCard>(p => p.Add(c => c.runningMeeting, meeting));
        Assert.Contains("ann@contoso.com - Organizer", cut.Markup);
        Assert.Contains("bob@contoso.com - None", cut.Markup);
        // Attendees who have not answered show as None in gray.
        Assert.Contains("color:gray;", cut.Markup);

        await cut.InvokeAsync(() => cut.FindAll("i").First(i => i.TextContent == "add").Click());
        // An address that does not parse keeps the AddParticipant dialog open; a valid one adds
        // the attendee to the event in Graph after bob.
        InDialog("input").Change("not an address");
        Dialogs.Find("form").Submit();
        Assert.Single(Dialogs.FindComponents<AddParticipant>());
        Dialogs.Find("input").Change("carol@fabrikam.com");
        Dialogs.Find("form").Submit();
        cut.WaitForAssertion(() => Assert.Contains("carol@fabrikam.com - None", cut.Markup), Wait);
        Assert.Equal(new[] { "bob@contoso.com", "carol@fabrikam.com" }, (await Graph.Me.Events[meeting.meetingId].GetAsync()).Attendees.Select(a => a.EmailAddress.Address));

        // Removal asks for confirmation first; Graph is then polled with Eventually until only
        // carol is left.
        await cut.InvokeAsync(() => cut.FindAll("i").First(i => i.TextContent == "close").Click());
        InDialog(".rz-dialog-confirm-buttons");
        Dialogs.FindAll("button").First(b => b.TextContent == "Yes").Click();
        cut.WaitForAssertion(() => Assert.DoesNotContain("bob@contoso.com", cut.Markup), Wait);
        await Eventually(async () => (await Graph.Me.Events[meeting.meetingId].GetAsync()).Attendees.Select(a => a.EmailAddress.Address).SequenceEqual(new[] { "carol@fabrikam.com" }));

        // When Graph cannot be reached, the error is shown and the card and the dialog stay as they were.
        await StopGraph();
        await cut.InvokeAsync(() => cut.FindAll("i").First(i => i.TextContent == "close").Click());
        InDialog(".rz-dialog-confirm-buttons");
        Dialogs.FindAll("button").First(b => b.TextContent == "Yes").Click();
        cut.WaitForAssertion(() => Assert.Single(Errors), Wait);
        cut.WaitForAssertion(() => Assert.Contains("carol@fabrikam.com - None", cut.Markup), Wait);
        // Errors is cleared so the add attempt below can again be checked for exactly one error,
        // with the dialog open and meeting.Attendees unchanged.
        ClearErrors();
        await cut.InvokeAsync(() => cut.FindAll("i").First(i => i.TextContent == "add").Click());
        InDialog("input").Change("dan@fabrikam.com");
        Dialogs.Find("form").Submit();
        Dialogs.WaitForAssertion(() => Assert.Single(Errors), Wait);
        Assert.Single(Dialogs.FindComponents<AddParticipant>());
        Assert.Equal(new[] { "carol@fabrikam.com" }, meeting.Attendees.Select(a => a.Email));
    }

    [Fact]
    public void MarkdownModelShowsSanitisedHtml()
    {
        // Markdown becomes h1 and strong elements while the onerror attribute is removed;
        // whitespace-only content renders no markup at all.
        var cut = Render<MarkdownModel>(p => p.Add(c => c.Content, "# Minutes\n\n**Agreed** <img src=x onerror=alert(1)>"));
        Assert.Equal("Minutes", cut.Find("h1").TextContent);
        Assert.Equal("Agreed", cut.Find("strong").TextContent);
        Assert.DoesNotContain("onerror", cut.Markup);
        Assert.Equal("", Render<MarkdownModel>(p => p.Add(c => c.Content, " ")).Markup);
    }

    [Fact]
    public async Task ExampleJsInteropReturnsWhatTheUserTyped()
    {
        // The module path and the showPrompt call with the same prompt text are planned, so Prompt
        // returns "Ann" through the bUnit interop.
        var module = JSInterop.SetupModule("./_content/ZenleRen.Components.Schedule/exampleJsInterop.js");
        module.Setup<string>("showPrompt", "Your name?").SetResult("Ann");
        await using var interop = new ExampleJsInterop(Services.GetRequiredService<Microsoft.JSInterop.IJSRuntime>());
        Assert.Equal("Ann", await interop.Prompt("Your name?"));
    }
}
