using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph.Models;
using Radzen;
using Radzen.Blazor;
using ZenleRen.Components;
using ZenleRen.Components.ActionItems;
using ZenleRen365.Shared;
using Xunit;

namespace ZenleRen.Tests;

public class ActionItemsTests : ComponentTestBase
{
    [Fact]
    public async Task ActionItemsCardShowsTenOpenTasksLatestDueFirstInTheirColours()
    {
        // One task falls due later today and one three days ago, so the card has one of each to
        // colour, and their importances High and Low give three stars and one.
        await AddTodoTask("Due today", DateTime.Now.Date.AddHours(12), Importance.High);
        await AddTodoTask("Overdue", DateTime.Now.Date.AddDays(-3), Importance.Low);
        var cut = RenderWithDialogs<ActionItemsCard>(p => p.Add(c => c._graph, Graph));
        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("a[href='/actionitems']")), Wait);

        // Only the item links carry a Blazor onclick attribute, which separates them from the
        // plain "..." link that also points to /actionitems.
        var items = cut.FindAll("a[href='/actionitems'][blazor\\:onclick]");
        // Ten items are expected, latest due first: Task 08 down to Task 01, then the task due
        // today, then the overdue one. The text after the last " - " is the title.
        Assert.Equal(new[] { "Task 08", "Task 07", "Task 06", "Task 05", "Task 04", "Task 03", "Task 02", "Task 01", "Due today", "Overdue" },
            items.Select(a => a.TextContent.Split(" - ").Last().Trim()));
        // Items 8 and 9 are the due-today and overdue tasks, expected in orange and red, while a
        // task due later, like the first, has no style attribute.
        Assert.Equal(new[] { "color:orange", "color:red" }, items.Skip(8).Select(a => a.GetAttribute("style")));
        Assert.Null(items[0].GetAttribute("style"));
        Assert.Equal("...", cut.FindAll("a[href='/actionitems']").Last().TextContent);
        // Counts the star icons whose style sets --rz-icon-fill to 1: Task 07 at Normal expects 2,
        // the High task 3 and the Low task 1.
        int Filled(IElement a) => a.QuerySelectorAll("i[style*='--rz-icon-fill: 1']").Count(i => i.TextContent == "star");
        Assert.Equal(new[] { 2, 3, 1 }, new[] { items[1], items[8], items[9] }.Select(Filled));

        // The item link must suppress its default navigation so that its click opens the edit
        // dialog instead.
        Assert.NotNull(items[1].GetAttribute("blazor:onclick:preventdefault"));
        items[1].Click();
        InDialog("input[name=Title]").Change("Task seven");
        // Three stars stands for High importance, which the stored task is checked for below.
        Dialogs.Find("button[aria-label='Rate 3']").Click();
        Dialogs.Find("form").Submit();
        // The edited item stays second in the card and now shows three filled stars.
        cut.WaitForAssertion(() => Assert.Equal(3, Filled(cut.FindAll("a[href='/actionitems'][blazor\\:onclick]")[1])), Wait);
        Assert.Contains("Task seven", cut.FindAll("a[href='/actionitems']")[1].TextContent);
        var task = (await TodoTasks()).Single(t => t.Id == "task-07");
        Assert.Equal(("Task seven", Importance.High), (task.Title, task.Importance));
        // The card's first icon navigates to the action-items page.
        cut.Find("i").Click();
        cut.WaitForAssertion(() => Assert.EndsWith("/actionitems", Services.GetRequiredService<NavigationManager>().Uri), Wait);
    }

    [Fact]
    public async Task ActionItemsListPagesSortsFiltersCompletesAndAddsTasks()
    {
        // Twenty more tasks due far ahead take the list past one grid page of 25 rows.
        for (var i = 1; i <= 20; i++)
        {
            await AddTodoTask($"Extra {i:00}", new DateTime(2099, 2, 1));
        }
        var cut = RenderWithDialogs<ActionItemsList>(p => p.Add(c => c._graph, Graph));
        IEnumerable<string> Titles() => cut.FindAll("tr.rz-data-row span[style='cursor:pointer;']").Select(s => s.TextContent);
        cut.WaitForAssertion(() => Assert.Equal(25, Titles().Count()), Wait);

        var grid = cut.FindComponent<RadzenDataGrid<ZenleRenTask>>();
        // GoToPage counts from zero, so page 1 is the second page, expected to hold only Extra 17
        // to Extra 20.
        await cut.InvokeAsync(() => grid.Instance.GoToPage(1, true));
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Extra 17", "Extra 18", "Extra 19", "Extra 20" }, Titles()), Wait);
        await cut.InvokeAsync(() => grid.Instance.FirstPage(true));

        // Switches to the all-tasks view, where a completed task also stays listed, before sorting
        // by title.
        cut.FindAll("button").First(b => b.TextContent.Contains("All")).Click();
        await cut.InvokeAsync(() => grid.Instance.OrderByDescending("title"));
        cut.WaitForAssertion(() => Assert.Equal("Task 10", Titles().First()), Wait);
        // A title filter of "Task 0" keeps Task 01 to Task 09 and drops Task 10 and every Extra
        // title, so nine rows remain in descending order once Reload applies it.
        await cut.InvokeAsync(() => grid.Instance.ColumnsCollection.First(c => c.Property == "title").SetFilterValueAsync("Task 0"));
        await cut.InvokeAsync(() => grid.Instance.Reload());
        cut.WaitForAssertion(() => Assert.Equal(Enumerable.Range(1, 9).Reverse().Select(i => $"Task {i:00}"), Titles()), Wait);

        // Back in the open view, the test expects a full page of 25 rows again, with Task 03 among
        // them.
        cut.FindAll("button").First(b => b.TextContent.Contains("Open")).Click();
        cut.WaitForAssertion(() => Assert.Contains("Task 03", Titles()), Wait);
        Assert.Equal(25, Titles().Count());
        cut.FindAll("tr.rz-data-row").First(r => r.TextContent.Contains("Task 03")).QuerySelector(".rz-chkbox")!.Click();
        cut.WaitForAssertion(() => Assert.DoesNotContain("Task 03", Titles()), Wait);
        Assert.Equal(Microsoft.Graph.Models.TaskStatus.Completed, (await TodoTasks()).Single(t => t.Id == "task-03").Status);

        cut.FindAll("button").First(b => b.TextContent.Contains("All")).Click();
        cut.WaitForAssertion(() => Assert.Contains("Task 03", Titles()), Wait);
        cut.FindAll("tr.rz-data-row").First(r => r.TextContent.Contains("Task 03")).QuerySelector(".rz-chkbox")!.Click();
        // In the all view the completed row stays and ticking it again reopens it; the stored
        // status is polled because the click does not wait for the write.
        await Eventually(async () => (await TodoTasks()).Single(t => t.Id == "task-03").Status == Microsoft.Graph.Models.TaskStatus.NotStarted);

        // Opening New and cancelling must add no row.
        cut.FindAll("button").First(b => b.TextContent.Contains("New")).Click();
        InDialog("input[name=Title]");
        Dialogs.FindAll("button").First(b => b.TextContent.Contains("Cancel")).Click();
        cut.WaitForAssertion(() => Assert.Equal(25, Titles().Count()), Wait);
        cut.FindAll("button").First(b => b.TextContent.Contains("New")).Click();
        InDialog("input[name=Title]").Change("Brand new");
        Dialogs.Find("form").Submit();
        await Eventually(async () => (await TodoTasks()).Any(t => t.Title == "Brand new"));
        // Clearing the title filter and going to the second page must bring the new task into
        // view.
        await cut.InvokeAsync(() => grid.Instance.ColumnsCollection.First(c => c.Property == "title").SetFilterValueAsync(null));
        await cut.InvokeAsync(() => grid.Instance.GoToPage(1, true));
        cut.WaitForAssertion(() => Assert.Contains("Brand new", Titles()), Wait);

        // When Graph cannot be reached, the list shows the error and no tasks.
        await StopGraph();
        // A fresh list whose load fails is expected to notify exactly one error.
        var offline = Render<ActionItemsList>(p => p.Add(c => c._graph, Graph));
        offline.WaitForAssertion(() => Assert.Single(Errors), Wait);
        Assert.Empty(offline.FindAll("tr.rz-data-row"));
    }

    /// <summary>
    /// Opens the recurrence dialog from the open action-item dialog, waits for its checkbox list,
    /// saves what it shows and waits until that dialog alone has closed; callers then expect a
    /// weekly pattern.
    /// </summary>
    private void MakeWeeklyRecurrence()
    {
        Dialogs.FindAll("button").First(b => b.TextContent.Contains("MakeRecurring")).Click();
        var pattern = Dialogs.WaitForElement(".rz-checkbox-list, .rz-checkbox-list-horizontal, .rz-checkbox-list-vertical", Wait);
        Dialogs.FindComponent<ZenleRen.Components.RecurrencePattern>().FindAll("button").First(b => b.TextContent.Contains("Save")).Click();
        Dialogs.WaitForAssertion(() => Assert.Empty(Dialogs.FindComponents<ZenleRen.Components.RecurrencePattern>()), Wait);
    }

    [Fact]
    public async Task AddActionItemCreatesATodoTaskWithItsRecurrence()
    {
        // Submitting the empty form must not close the dialog, so the task returned by OpenDialog
        // is still pending.
        var result = OpenDialog<AddActionItem>();
        InDialog("form").Submit();
        Assert.False(result.IsCompleted);

        InDialog("input[name=Title]").Change("Write the report");
        Dialogs.Find("button[aria-label='Rate 3']").Click();
        Dialogs.Find("input[type=date]").Change("2099-03-04");
        // Sets the HTML editor's value through its ValueChanged callback rather than through its
        // markup.
        await Dialogs.InvokeAsync(() => Dialogs.FindComponent<RadzenHtmlEditor>().Instance.ValueChanged.InvokeAsync("<p><b>Details</b></p>"));
        MakeWeeklyRecurrence();
        Dialogs.Find("form").Submit();

        var model = (ZenleRenTask)await result.WaitAsync(Wait);
        var task = (await TodoTasks()).Single(t => t.Id == model.id);
        // The stored task holds the enum Importance.High, while the model keeps importance as the
        // string "High".
        Assert.Equal(("Write the report", Importance.High, "High"), (task.Title, task.Importance, model.importance));
        Assert.Equal("<p><b>Details</b></p>", task.Body?.Content);
        // Only the date part is checked, since DueDateTime.DateTime also carries a time of day.
        Assert.StartsWith("2099-03-04", task.DueDateTime.DateTime);
        Assert.Equal(RecurrencePatternType.Weekly, task.Recurrence.Pattern.Type);
    }

    [Fact]
    public async Task EditActionItemSavesTitleImportanceDueDateAndRecurrence()
    {
        // The server's local time is Tokyo's, nine hours ahead of UTC.
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        // ClearCachedData drops the cached local zone, so the next use of TimeZoneInfo.Local reads
        // it again with TZ set; tests run one at a time, so no other test sees Tokyo time.
        TimeZoneInfo.ClearCachedData();
        try
        {
            var items = new ZenleRenActionItems();
            await items.LoadItemsAsync(Graph);
            var result = OpenDialog<EditActionItem>(new Dictionary<string, object> { { "model", items.ActionItems.Single(t => t.id == "task-04") } });

            InDialog("input[name=Title]").Change("Task four");
            Dialogs.Find("button[aria-label='Rate 1']").Click();
            MakeWeeklyRecurrence();
            // Midnight on 2099-05-06 in Tokyo is 2099-05-05T15:00 in UTC, yet the stored due date
            // must still start with 2099-05-06, so saving must not move the day.
            Dialogs.Find("input[type=date]").Change("2099-05-06");
            await Dialogs.InvokeAsync(() => Dialogs.FindComponent<RadzenHtmlEditor>().Instance.ValueChanged.InvokeAsync("<p>To everyone</p>"));
            Dialogs.Find("form").Submit();
            // One star stands for Low.
            Assert.Equal("Low", ((ZenleRenTask)await result.WaitAsync(Wait)).importance);

            var task = (await TodoTasks()).Single(t => t.Id == "task-04");
            Assert.Equal(("Task four", Importance.Low, "<p>To everyone</p>"), (task.Title, task.Importance, task.Body?.Content));
            Assert.StartsWith("2099-05-06", task.DueDateTime.DateTime);
            Assert.Equal(RecurrencePatternType.Weekly, task.Recurrence.Pattern.Type);
            // The edited recurrence is expected to carry no range start date.
            Assert.Null(task.Recurrence.Range.StartDate);
        }
        finally
        {
            // Restores the machine's zone and clears the cache again, even when an assertion
            // fails, so later tests run in their usual local time.
            Environment.SetEnvironmentVariable("TZ", null);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public async Task ActionItemsPickerTogglesAddsAndSavesTheMeetingsTasks()
    {
        // With this setting on, a task created from the picker is expected to join the meeting at
        // once.
        Services.GetRequiredService<AppConfiguration>().AddActionItemsToMeetingAutomatically = true;
        var meeting = new ZenleRenMeeting();
        var changes = 0;
        // Counts OnChange raises, of which only one is expected across toggling, creating and
        // saving.
        meeting.OnChange += () => changes++;
        var result = OpenDialog<ActionItemsPicker>(new Dictionary<string, object> { { "runningMeeting", meeting } });
        IElement Row(string title) => Dialogs.FindAll(".row.d-flex").First(r => r.TextContent.Contains(title));
        // Nine task rows are expected once the picker has loaded.
        Dialogs.WaitForAssertion(() => Assert.Equal(9, Dialogs.FindAll(".row.d-flex").Count), Wait);

        // The row's button toggles the task in and out of meeting.ActionItems.
        Row("Task 01").QuerySelector("button")!.Click();
        Dialogs.WaitForAssertion(() => Assert.Contains("Selected", Row("Task 01").TextContent), Wait);
        Assert.Equal("task-01", Assert.Single(meeting.ActionItems).id);
        Row("Task 01").QuerySelector("button")!.Click();
        Dialogs.WaitForAssertion(() => Assert.Empty(meeting.ActionItems), Wait);

        Dialogs.FindAll("button").First(b => b.TextContent == "New").Click();
        InDialog("input[name=Title]").Change("Follow up");
        Dialogs.Find("form").Submit();
        Dialogs.WaitForAssertion(() => Assert.Contains("Follow up", Row("Follow up").TextContent), Wait);
        Assert.Equal("Follow up", Assert.Single(meeting.ActionItems).title);
        Assert.Contains(await TodoTasks(), t => t.Id == meeting.ActionItems[0].id);

        // Save closes the picker with null, and the meeting must by then have raised OnChange
        // exactly once.
        Dialogs.FindAll("button").First(b => b.TextContent == "Save").Click();
        Assert.Null(await result.WaitAsync(Wait));
        Assert.Equal(1, changes);
    }

    [Fact]
    public void MeetingActionItemsCardShowsTheMeetingsTasks()
    {
        var meeting = new ZenleRenMeeting();
        meeting.ActionItems.Add(new ZenleRenTask { id = "task-01", title = "Open one" });
        meeting.ActionItems.Add(new ZenleRenTask { id = "task-10", title = "Done one", Completed = true });
        var cut = RenderWithDialogs<MeetingActionItemsCard>(p => p.Add(c => c.runningMeeting, meeting));

        // A completed task is shown with an overline, an open one only with a pointer cursor.
        Assert.Equal("text-decoration:overline; cursor:pointer", cut.FindAll("p").Single(p => p.TextContent == "Done one").GetAttribute("style"));
        Assert.Equal("cursor:pointer", cut.FindAll("p").Single(p => p.TextContent == "Open one").GetAttribute("style"));

        // Clicking a task opens the edit dialog filled from it.
        cut.FindAll("p")[0].Click();
        Assert.Equal("Open one", InDialog("input[name=Title]").GetAttribute("value"));
        Dialogs.FindAll("button").First(b => b.TextContent == "Cancel").Click();

        // The add icon opens the action-items picker.
        cut.FindAll("i").First(i => i.TextContent == "add").Click();
        Dialogs.WaitForAssertion(() => Assert.Single(Dialogs.FindComponents<ActionItemsPicker>()), Wait);

        // In guest mode the card shows no add icon.
        var guest = Render<MeetingActionItemsCard>(p => p.Add(c => c.runningMeeting, meeting).Add(c => c.GuestMode, true));
        Assert.DoesNotContain(guest.FindAll("i"), i => i.TextContent == "add");
    }

    [Fact]
    public async Task ProjectsCardLinksTenPlansAcrossPagesAndMarksTheRest()
    {
        var added = new List<string>();
        // Eight more plans, Plan 05 to Plan 12, follow plan-01 to plan-04 from the test data, so
        // with pages of five the plans span three pages.
        for (var i = 5; i <= 12; i++)
        {
            added.Add((await Graph.Planner.Plans.PostAsync(new PlannerPlan { Title = $"Plan {i:00}", Owner = "team-01" })).Id);
        }
        var cut = Render<ProjectsCard>(p => p.Add(c => c._graph, Graph));
        // Ten plan links plus the "..." link to /projects make eleven anchors.
        cut.WaitForAssertion(() => Assert.Equal(11, cut.FindAll("a").Count), Wait);

        // The ten links are plan-01 to plan-04 and then the first six added plans, so the card
        // must follow nextLink past the first page of five.
        Assert.Equal(Enumerable.Range(1, 4).Select(i => $"plan-{i:00}").Concat(added.Take(6)).Select(id => "/project/" + id), cut.FindAll("a").Take(10).Select(a => a.GetAttribute("href")));
        Assert.Equal("...", cut.Find("a[href='/projects']").TextContent);
        cut.Find("i").Click();
        cut.WaitForAssertion(() => Assert.EndsWith("/projects", Services.GetRequiredService<NavigationManager>().Uri), Wait);
    }

    [Fact]
    public void ActionItemDetailsRendersItsHeading()
    {
        // Only the component's heading text is checked.
        Assert.Equal("ActionItemDetails", Render<ActionItemDetails>().Find("h3").TextContent);
    }
}
