/*
 * Exercises the project components against the test's Graph instance. MeetingProjectCard links a
 * planner plan to a meeting, ProjectChooser lists plans and copies the chosen plan's tasks into
 * the meeting's action items, and AddProject creates a plan for a chosen team. Several tests call
 * StopGraph partway through and then expect exactly one entry in Errors, while the dialog stays
 * usable or the plan stays linked.
 */
using Bunit;
using Microsoft.Graph.Models;
using Radzen.Blazor;
using ZenleRen.Components;
using ZenleRen.Components.Projects;
using Xunit;

namespace ZenleRen.Tests;

public class ProjectsTests : ComponentTestBase
{
    /// <summary>
    /// Picks the last button whose trimmed text matches exactly, so when one dialog opens another
    /// on top, the click goes to the one rendered latest.
    /// </summary>
    private void ClickInDialog(string text) => Dialogs.FindAll("button").Last(b => b.TextContent.Trim() == text).Click();

    [Fact]
    public async Task MeetingProjectCardChoosesOpensAndCollapses()
    {
        var meeting = new ZenleRenMeeting();
        var cut = RenderWithDialogs<MeetingProjectCard>(p => p.Add(c => c.runningMeeting, meeting));
        // A meeting with no project shows NoAssoc, and the card's only p element later holds the
        // linked plan's title.
        Assert.Equal("NoAssoc", cut.Find("p").TextContent);

        cut.FindAll("i").First(i => i.TextContent == "add").Click();
        Dialogs.WaitForAssertion(() => Assert.NotEmpty(Dialogs.FindAll("li")), Wait);
        Choose("Plan 02");
        ClickInDialog("Save");
        cut.WaitForAssertion(() => Assert.Equal("Plan 02", cut.Find("p").TextContent), Wait);

        await cut.Find("p").ClickAsync(new());
        // Clicking the title calls JS open with the plan's route and _blank, so the plan opens in
        // a new tab.
        Assert.Equal(new object[] { "/Project/plan-02", "_blank" }, JSInterop.VerifyInvoke("open").Arguments);

        await cut.FindAll("i").First(i => i.TextContent == "expand_more").ClickAsync(new());
        Assert.Empty(cut.FindAll("p"));
        await cut.FindAll("i").First(i => i.TextContent == "expand_less").ClickAsync(new());
        Assert.Equal("Plan 02", cut.Find("p").TextContent);

        var guest = Render<MeetingProjectCard>(p => p.Add(c => c.runningMeeting, meeting).Add(c => c.GuestMode, true));
        // In guest mode the add icon is absent, so a guest cannot choose a plan.
        Assert.DoesNotContain(guest.FindAll("i"), i => i.TextContent == "add");
    }

    [Fact]
    public async Task ProjectChooserLinksThePlanAndAddsEveryTask()
    {
        var meeting = new ZenleRenMeeting();
        var actionItemsSeen = new List<int>();
        meeting.OnChange += () => actionItemsSeen.Add(meeting.ActionItems.Count);
        var result = OpenDialog<ProjectChooser>(new Dictionary<string, object> { { "runningMeeting", meeting } });
        Dialogs.WaitForAssertion(() => Assert.Equal(new[] { "Plan 01", "Plan 02", "Plan 03", "Plan 04" }, Dialogs.FindAll("li").Select(li => li.TextContent.Trim())), Wait);

        Choose("Plan 01");
        ClickInDialog("Save");
        var plan = (PlannerPlan)await result.WaitAsync(Wait);
        Assert.Equal("plan-01", plan.Id);
        Assert.Same(plan, meeting.Project);
        // OnChange fires once before any tasks are copied and once after all seven are in place,
        // giving 0 then 7; raising a change for each task would add more entries.
        Assert.Equal(new[] { 0, 7 }, actionItemsSeen);
        Assert.Equal(Enumerable.Range(1, 7).Select(i => $"Plan task {i}"), meeting.ActionItems.Select(t => t.title));
        Assert.True(meeting.ActionItems[0].Completed);
        Assert.Equal(new DateTime(2027, 2, 1), meeting.ActionItems[1].dueDateTime);

        // When the tasks cannot be read, the error is shown and the plan stays linked.
        var offline = new ZenleRenMeeting();
        result = OpenDialog<ProjectChooser>(new Dictionary<string, object> { { "runningMeeting", offline } });
        Choose("Plan 02");
        // StopGraph runs after the plan is chosen from the already loaded list but before Save, so
        // linking succeeds while reading its tasks fails.
        await StopGraph();
        ClickInDialog("Save");
        Assert.Equal("plan-02", ((PlannerPlan)await result.WaitAsync(Wait)).Id);
        Assert.Equal("plan-02", offline.Project.Id);
        Assert.Empty(offline.ActionItems);
        Assert.Single(Errors);
    }

    [Fact]
    public async Task ProjectChooserListsAPlanMadeWithNew()
    {
        OpenDialog<ProjectChooser>(new Dictionary<string, object> { { "runningMeeting", new ZenleRenMeeting() } });
        InDialog("li");
        // CreateNew opens the plan form over the chooser, and submitting it should make the new
        // title appear in the chooser's list.
        ClickInDialog("CreateNew");
        InDialog("input[name=Title]").Change("Launch");
        Choose("Team 02");
        Dialogs.Find("form").Submit();
        Dialogs.WaitForAssertion(() => Assert.Contains("Launch", Dialogs.FindAll("li").Select(li => li.TextContent.Trim())), Wait);

        // A plan that Graph does not take is not listed, and the chooser goes on.
        ClickInDialog("CreateNew");
        InDialog("input[name=Title]").Change("Offline");
        Choose("Team 01");
        await StopGraph();
        Dialogs.Find("form").Submit();
        Dialogs.WaitForAssertion(() => Assert.Single(Errors), Wait);
        // Errors is emptied so the next Single check counts only what follows Cancel, and the
        // chooser must still be open afterwards.
        ClearErrors();
        ClickInDialog("Cancel");
        Dialogs.WaitForAssertion(() => Assert.Single(Errors), Wait);
        Assert.Single(Dialogs.FindComponents<ProjectChooser>());
        Assert.DoesNotContain("Offline", Dialogs.FindAll("li").Select(li => li.TextContent.Trim()));
    }

    [Fact]
    public async Task AddProjectCreatesASharedPlanOwnedByTheTeam()
    {
        var result = OpenDialog<AddProject>();
        Dialogs.WaitForAssertion(() => Assert.Equal(Enumerable.Range(1, 5).Select(i => $"Team {i:00}"), Dialogs.FindAll("li").Select(li => li.TextContent.Trim())), Wait);
        // The first submit has no title and the second has no team, so the result task must stay
        // incomplete until Team 03 is chosen.
        Dialogs.Find("form").Submit();
        InDialog("input[name=Title]").Change("Launch");
        Dialogs.Find("form").Submit();
        Assert.False(result.IsCompleted);

        Choose("Team 03");
        Dialogs.Find("form").Submit();
        var plan = (PlannerPlan)await result.WaitAsync(Wait);

        Assert.Equal(("Launch", "team-03"), (plan.Title, plan.Owner));
        var details = await Graph.Planner.Plans[plan.Id].Details.GetAsync();
        // The created plan is expected to be shared with user-1 and to get one bucket named To do.
        Assert.Equal(true, details.SharedWith.AdditionalData["user-1"]);
        var bucket = Assert.Single((await Graph.Planner.Plans[plan.Id].Buckets.GetAsync()).Value);
        Assert.Equal("To do", bucket.Name);

        // When Graph cannot be reached, the error is shown and the form comes back.
        result = OpenDialog<AddProject>();
        InDialog("input[name=Title]").Change("Offline");
        Choose("Team 01");
        await StopGraph();
        Dialogs.Find("form").Submit();
        Dialogs.WaitForAssertion(() => Assert.Single(Errors), Wait);
        // After the failed submit the form comes back with the typed title kept, and no result is
        // returned.
        Dialogs.WaitForAssertion(() => Assert.Equal("Offline", Dialogs.Find("input[name=Title]").GetAttribute("value")), Wait);
        Assert.False(result.IsCompleted);
    }
}
