/*
 * Checks that MeetingDecisionsCard turns its dialog input into MeetingDecision entries on a
 * ZenleRenMeeting and colours each saved decision by its status. Both tests hold the meeting
 * object they render the card over. They drive the dialog through its Title input, status radio
 * buttons and form submit, then read back both meeting.Decisions and the markup, so the list and
 * the rows must agree.
 */
using Bunit;
using Radzen.Blazor;
using ZenleRen.Components;
using Xunit;

namespace ZenleRen.Tests;

public class DecisionTests : ComponentTestBase
{
    [Fact]
    public void SavedDecisionsShowInTheirStatusColour()
    {
        var meeting = new ZenleRenMeeting();
        var card = RenderWithDialogs<MeetingDecisionsCard>(p => p.Add(c => c.runningMeeting, meeting));

        // Label and expected status name are the same strings, so each pass checks that the picked
        // radio button maps straight onto MeetingDecisionStatus.
        foreach (var (label, status) in new[] { ("Agreed", "Agreed"), ("Pending", "Pending"), ("Rejected", "Rejected"), ("New", "New") })
        {
            card.FindAll("i").First(i => i.TextContent == "add").Click();
            InDialog("input[name=Title]").Change("Decide " + label);
            Dialogs.FindAll(".rz-radio-btn").First(r => r.TextContent.Contains(label)).Click();
            Dialogs.Find("form").Submit();
            Assert.Equal(status, meeting.Decisions.Last().Status.ToString());
        }

        // The colours are expected in the order the decisions were added: Agreed green, Pending
        // grey, Rejected red, New blue. Stripping "color:" and the trailing semicolon turns
        // "color:green;" into "green".
        var rows = card.FindAll("span[style^='cursor:pointer']");
        Assert.Equal(new[] { "green", "grey", "red", "blue" },
            rows.Select(r => r.QuerySelector("i")!.GetAttribute("style")!.Replace("color:", "").TrimEnd(';')));
    }

    [Fact]
    public void EditingADecisionReplacesItInTheMeeting()
    {
        var meeting = new ZenleRenMeeting();
        meeting.Decisions.Add(new MeetingDecision { Title = "Old", Status = MeetingDecisionStatus.Pending });
        var card = RenderWithDialogs<MeetingDecisionsCard>(p => p.Add(c => c.runningMeeting, meeting));

        card.Find("span[style^='cursor:pointer']").Click();
        InDialog("input[name=Title]").Change("New title");
        Dialogs.FindAll(".rz-radio-btn").First(r => r.TextContent.Contains("Agreed")).Click();
        Dialogs.Find("form").Submit();

        // Assert.Single shows the edit replaced the "Old" entry instead of adding a second one,
        // and the markup carries the new title in the Agreed colour.
        var decision = Assert.Single(meeting.Decisions);
        Assert.Equal(("New title", MeetingDecisionStatus.Agreed), (decision.Title, decision.Status));
        Assert.Contains("New title", card.Markup);
        Assert.Contains("color:green", card.Markup);
    }
}
