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
        await AddTodoTask("Due today", DateTime.Now.Date.AddHours(12), Importance.High);
        await AddTodoTask("Overdue", DateTime.Now.Date.AddDays(-3), Importance.Low);
        var cut = RenderWithDialogs<ActionItemsCard>(p => p.Add(c => c._graph, Graph));
        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("a[href='/actionitems']")), Wait);

        var items = cut.FindAll("a[href='/actionitems'][blazor\\:onclick]");
        Assert.Equal(new[] { "Task 08", "Task 07", "Task 06", "Task 05", "Task 04", "Task 03", "Task 02", "Task 01", "Due today", "Overdue" },
            items.Select(a => a.TextContent.Split(" - ").Last().Trim()));
        Assert.Equal(new[] { "color:orange", "color:red" }, items.Skip(8).Select(a => a.GetAttribute("style")));
        Assert.Null(items[0].GetAttribute("style"));
        Assert.Equal("...", cut.FindAll("a[href='/actionitems']").Last().TextContent);
        Assert.Equal(3, items[8].QuerySelectorAll("i").Count(i => i.TextContent == "star"));
        Assert.Equal(1, items[9].QuerySelectorAll("i").Count(i => i.TextContent == "star"));

        items[0].Click();
        Assert.Equal("Task 08", InDialog("input[name=Title]").GetAttribute("value"));
        cut.Find("i").Click();
        Assert.EndsWith("/actionitems", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task ActionItemsListPagesSortsFiltersCompletesAndAddsTasks()
    {
        for (var i = 1; i <= 20; i++)
        {
            await AddTodoTask($"Extra {i:00}", new DateTime(2099, 2, 1));
        }
        var cut = RenderWithDialogs<ActionItemsList>(p => p.Add(c => c._graph, Graph));
        IEnumerable<string> Titles() => cut.FindAll("tr.rz-data-row span[style='cursor:pointer;']").Select(s => s.TextContent);
        cut.WaitForAssertion(() => Assert.Equal(25, Titles().Count()), Wait);

        var grid = cut.FindComponent<RadzenDataGrid<ZenleRenTask>>();
        await cut.InvokeAsync(() => grid.Instance.GoToPage(1, true));
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Extra 17", "Extra 18", "Extra 19", "Extra 20" }, Titles()), Wait);
        await cut.InvokeAsync(() => grid.Instance.FirstPage(true));

        cut.FindAll("button").First(b => b.TextContent.Contains("All")).Click();
        await cut.InvokeAsync(() => grid.Instance.OrderByDescending("title"));
        cut.WaitForAssertion(() => Assert.Equal("Task 10", Titles().First()), Wait);
        await cut.InvokeAsync(() => grid.Instance.ColumnsCollection.First(c => c.Property == "title").SetFilterValueAsync("Task 0"));
        await cut.InvokeAsync(() => grid.Instance.Reload());
        cut.WaitForAssertion(() => Assert.Equal(Enumerable.Range(1, 9).Reverse().Select(i => $"Task {i:00}"), Titles()), Wait);

        cut.FindAll("button").First(b => b.TextContent.Contains("Open")).Click();
        cut.WaitForAssertion(() => Assert.Contains("Task 03", Titles()), Wait);
        cut.FindAll("tr.rz-data-row").First(r => r.TextContent.Contains("Task 03")).QuerySelector(".rz-chkbox")!.Click();
        cut.WaitForAssertion(() => Assert.DoesNotContain("Task 03", Titles()), Wait);
        Assert.Equal(Microsoft.Graph.Models.TaskStatus.Completed, (await TodoTasks()).Single(t => t.Id == "task-03").Status);

        cut.FindAll("button").First(b => b.TextContent.Contains("All")).Click();
        cut.WaitForAssertion(() => Assert.Contains("Task 03", Titles()), Wait);
        cut.FindAll("tr.rz-data-row").First(r => r.TextContent.Contains("Task 03")).QuerySelector(".rz-chkbox")!.Click();
        await Eventually(async () => (await TodoTasks()).Single(t => t.Id == "task-03").Status == Microsoft.Graph.Models.TaskStatus.NotStarted);

        cut.FindAll("button").First(b => b.TextContent.Contains("New")).Click();
        InDialog("input[name=Title]").Change("Brand new");
        Dialogs.Find("form").Submit();
        await Eventually(async () => (await TodoTasks()).Any(t => t.Title == "Brand new"));
        await cut.InvokeAsync(() => grid.Instance.ColumnsCollection.First(c => c.Property == "title").SetFilterValueAsync(null));
        await cut.InvokeAsync(() => grid.Instance.GoToPage(1, true));
        cut.WaitForAssertion(() => Assert.Contains("Brand new", Titles()), Wait);
    }
}
