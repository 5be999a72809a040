/*
 * Renders the schedule components against events held by the test's Graph instance and checks what
 * they show, what they post and where they navigate. Events are seeded with AddEvent, components
 * receive Graph and the DialogService as parameters, and dialog forms are filled through the
 * Dialogs render. Results are then read back from Graph or from the task the dialog returns. The
 * tests cover the main scheduler, the week card, the next-event card, and the add, edit and cancel
 * dialogs.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph.Models;
using Radzen;
using ZenleRen.Components.Schedule;
using ZenleRen365.Shared;
using Xunit;

namespace ZenleRen.Tests;

public class ScheduleTests : ComponentTestBase
{
    /// <summary>
    /// Both are looked up from the test services on each use, so Uri reflects the navigation
    /// manager's address after a click.
    /// </summary>
    private DialogService DialogService => Services.GetRequiredService<DialogService>();
    private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    [Fact]
    public async Task MainScheduleShowsAddsAndOpensMeetings()
    {
        var today = DateTime.Today;
        var inside = await AddEvent("Team sync", today.AddHours(10), "bob@contoso.com");
        await AddEvent("Client call", today.AddHours(13), "carol@fabrikam.com");
        var cut = RenderWithDialogs<MainSchedule>(p => p.Add(c => c._graph, Graph).Add(c => c.dialogService, DialogService));
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".rz-event").Count), Wait);

        // The two events are told apart by organiser: Team sync has no inline style, while Client
        // call, organised from another domain, gets a purple background.
        cut.WaitForAssertion(() => Assert.Null(cut.Find(".rz-event-content[title='Team sync']").GetAttribute("style")), Wait);
        Assert.Equal("background: purple", cut.Find(".rz-event-content[title='Client call']").GetAttribute("style"));

        // Clicking the first slot of the day view opens the add form with its start at 08:00, the
        // first slot shown.
        await cut.InvokeAsync(() => cut.FindAll(".rz-slot")[0].Click());
        InDialog("input#title").Change("Planning");
        Assert.StartsWith(today.AddHours(8).ToString("yyyy-MM-ddTHH:mm"), Dialogs.Find("input#start").GetAttribute("value"));
        Dialogs.Find("form").Submit();
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".rz-event"), e => e.TextContent.Contains("Planning")), Wait);
        // The new event is also checked in Graph, through GetForwardEvents over today's window,
        // not only in the rendered view.
        Assert.Contains((await new ScheduleFunctions().GetForwardEvents(Graph, today, today.AddDays(1))), e => e.Subject == "Planning");

        await cut.InvokeAsync(() => cut.FindAll(".rz-event").Single(e => e.TextContent.Contains("Team sync")).Click());
        cut.WaitForAssertion(() => Assert.EndsWith($"/Meeting/{inside.Id}", Uri), Wait);

        // A whole day, as the month view selects it, starts the new meeting at 08:00.
        var scheduler = cut.FindComponent<Radzen.Blazor.RadzenScheduler<ZenleRenAppointment>>();
        // The slot event is raised directly with a whole-day span, as the month view would send
        // it. The returned task is discarded and the open dialog is inspected instead.
        _ = cut.InvokeAsync(() => scheduler.Instance.SlotSelect.InvokeAsync(new SchedulerSlotSelectEventArgs { Start = today.AddDays(2), End = today.AddDays(3) }));
        Assert.StartsWith(today.AddDays(2).AddHours(8).ToString("yyyy-MM-ddTHH:mm"), InDialog("input#start").GetAttribute("value"));
    }

    [Fact]
    public async Task ScheduleCardShowsTheWeekAndReloadsAfterAdding()
    {
        await AddEvent("Tomorrow's review", DateTime.Today.AddDays(1).AddHours(9), "dan@fabrikam.com");
        // ZenleRenUser is filled from Graph before the card renders, as it is in the
        // add-appointment test, where it supplies the attendee.
        await Services.GetRequiredService<ZenleRenUser>().PopulateAsync(Graph);
        var cut = RenderWithDialogs<ScheduleCard>(p => p.Add(c => c._graph, Graph).Add(c => c.DialogService, DialogService));
        // The day view shows 08:00 to midnight of one day: tomorrow is in the week at any hour the test runs.
        await cut.InvokeAsync(() => cut.Find("button.rz-next").Click());
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".rz-event-content[title=\"Tomorrow's review\"]")), Wait);

        await cut.InvokeAsync(() => cut.FindAll("i").First(i => i.TextContent == "add").Click());
        // The card's add button starts the form at the current time rather than at a selected
        // slot, so only the date part is compared.
        Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), InDialog("input#start").GetAttribute("value"));
        Dialogs.Find("input#title").Change("Added");
        Dialogs.Find("input#start").Change(DateTime.Today.AddDays(1).AddHours(11).ToString("yyyy-MM-ddTHH:mm"));
        Dialogs.Find("form").Submit();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".rz-event-content[title='Added']")), Wait);

        // The event icon navigates to the full scheduler page.
        await cut.InvokeAsync(() => cut.FindAll("i").First(i => i.TextContent == "event").Click());
        cut.WaitForAssertion(() => Assert.EndsWith("/Scheduler", Uri), Wait);
    }

    [Fact]
    public async Task NextEventCardLinksTheNextEventOrSaysThereIsNone()
    {
        var none = Render<NextEventCard>(p => p.Add(c => c._graph, Graph));
        // With no events seeded, the card shows the YouHaveNoEvents. text.
        none.WaitForAssertion(() => Assert.Equal("YouHaveNoEvents.", none.Find("p").TextContent), Wait);

        await AddEvent("Later", DateTime.Now.AddDays(3));
        // The later event is added first, so the card must choose by start time rather than by
        // order of creation.
        var next = await AddEvent("Sooner", DateTime.Now.AddDays(1));
        var cut = Render<NextEventCard>(p => p.Add(c => c._graph, Graph));
        cut.WaitForAssertion(() => Assert.Equal($"/meeting/{next.Id}", cut.Find("a").GetAttribute("href")), Wait);
        Assert.EndsWith(" - Sooner", cut.Find("a").TextContent);
    }

    [Fact]
    public async Task AddAppointmentPagePostsSingleAndRecurringEvents()
    {
        await Services.GetRequiredService<ZenleRenUser>().PopulateAsync(Graph);
        var start = DateTime.Today.AddDays(1).AddHours(9);
        var single = OpenDialog<AddAppointmentPage>(new Dictionary<string, object> { { "Start", start }, { "End", start.AddHours(1) } });
        InDialog("input#title").Change("One off");
        Dialogs.Find("input#start").Change(start.AddDays(2).ToString("yyyy-MM-ddTHH:mm"));
        // Changing the start moves the end with it, keeping the one-hour length that was passed
        // in.
        Assert.StartsWith(start.AddDays(2).AddHours(1).ToString("yyyy-MM-ddTHH:mm"), Dialogs.Find("input#end").GetAttribute("value"));
        Dialogs.Find("form").Submit();
        var appointment = (ZenleRenAppointment)await single.WaitAsync(Wait);
        var posted = await Graph.Me.Events[appointment.iD].GetAsync();
        // The single event is posted with no recurrence and no attendees, unlike the recurring one
        // below, which gets the populated user as its one required attendee.
        Assert.Equal(("One off", null, 0), (posted.Subject, posted.Recurrence, posted.Attendees.Count));
        Assert.Equal((start.AddDays(2), start.AddDays(2).AddHours(1)), (DateTime.Parse(posted.Start.DateTime), DateTime.Parse(posted.End.DateTime)));

        var recurring = OpenDialog<AddAppointmentPage>(new Dictionary<string, object> { { "Start", start }, { "End", start.AddHours(1) } });
        InDialog("input#title").Change("Daily stand-up");
        // MakeRecurring opens the RecurrencePattern dialog on top, and its Save must close it
        // before the outer form is submitted.
        Dialogs.FindAll("button").First(b => b.TextContent.Contains("MakeRecurring")).Click();
        Dialogs.WaitForElement(".rz-radio-btn", Wait);
        Dialogs.FindAll(".rz-radio-btn").First(r => r.TextContent.Contains("Daily")).Click();
        Dialogs.FindComponent<ZenleRen.Components.RecurrencePattern>().FindAll("button").First(b => b.TextContent.Contains("Save")).Click();
        Dialogs.WaitForAssertion(() => Assert.Empty(Dialogs.FindComponents<ZenleRen.Components.RecurrencePattern>()), Wait);
        Dialogs.Find("form").Submit();
        appointment = (ZenleRenAppointment)await recurring.WaitAsync(Wait);
        posted = await Graph.Me.Events[appointment.iD].GetAsync();
        // The start field was not changed this time, so the range start is the date part of the
        // original start.
        Assert.Equal((RecurrencePatternType.Daily, new Microsoft.Kiota.Abstractions.Date(start.Year, start.Month, start.Day)), (posted.Recurrence.Pattern.Type.Value, posted.Recurrence.Range.StartDate.Value));
        Assert.Equal(("ann@contoso.com", AttendeeType.Required), (posted.Attendees.Single().EmailAddress.Address, posted.Attendees.Single().Type.Value));

        // Only Start is given, so the form derives End as one hour later.
        var cancelled = OpenDialog<AddAppointmentPage>(new Dictionary<string, object> { { "Start", start } });
        Assert.StartsWith(start.AddHours(1).ToString("yyyy-MM-ddTHH:mm"), InDialog("input#end").GetAttribute("value"));
        Dialogs.FindAll("button").First(b => b.TextContent.Contains("Cancel")).Click();
        Assert.Null(await cancelled.WaitAsync(Wait));
    }

    [Fact]
    public async Task EditAppointmentPageNeedsATitle()
    {
        var start = new DateTime(2027, 3, 1, 9, 0, 0);
        var saved = OpenDialog<EditAppointmentPage>(new Dictionary<string, object> { { "Start", start }, { "End", start.AddHours(1) }, { "DialogService", DialogService } });
        // An empty title blocks submission, so the dialog's task stays incomplete until a title is
        // entered.
        InDialog("form").Submit();
        Assert.False(saved.IsCompleted);
        Dialogs.Find("input[name=Title]").Change("Review");
        Dialogs.Find("form").Submit();
        var appointment = (ZenleRenAppointment)await saved.WaitAsync(Wait);
        Assert.Equal(("Review", start, start.AddHours(1)), (appointment.Title, appointment.Start, appointment.End));

        var cancelled = OpenDialog<EditAppointmentPage>(new Dictionary<string, object> { { "DialogService", DialogService } });
        InDialog("form");
        Dialogs.FindAll("button").First(b => b.TextContent.Contains("Cancel")).Click();
        Assert.Null(await cancelled.WaitAsync(Wait));
    }

    [Fact]
    public async Task CancelMeetingFormClosesWithTheReason()
    {
        var result = OpenDialog<CancelMeetingForm>();
        // Submitting without Reason1 keeps the dialog open, and once filled in, the dialog closes
        // with the reason text itself as its result.
        InDialog("form").Submit();
        Assert.False(result.IsCompleted);
        Dialogs.Find("input[name=Reason1]").Change("Room unavailable");
        Dialogs.Find("form").Submit();
        Assert.Equal("Room unavailable", (string)await result.WaitAsync(Wait));
    }
}
