/*
 * Drives the RecurrencePattern dialog through its repeat types and end rules and checks the
 * ZenleRenRecurrance it returns. Recurrance holds the Graph pattern and RecurrenceRange holds the
 * range. The theory covers three pairings of type and end rule, not every combination, and a
 * separate test checks that Cancel returns null.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.Graph.Models;
using Radzen.Blazor;
using ZenleRen365.Shared;
using Xunit;

namespace ZenleRen.Tests;

public class RecurrencePatternTests : ComponentTestBase
{
    /// <summary>
    /// The dialog gets a dueDate parameter, but each test types the start date itself, so the
    /// asserted StartDate comes from that input.
    /// </summary>
    private Task<dynamic> OpenPattern() => OpenDialog<ZenleRen.Components.RecurrencePattern>(
        new Dictionary<string, object> { { "dueDate", new DateTime(2026, 3, 2) } });

    [Theory]
    [InlineData("Daily", "Never")]
    [InlineData("Weekly", "After")]
    [InlineData("Monthly", "By")]
    public async Task SaveClosesWithThePatternAndRangeChosen(string type, string end)
    {
        var result = OpenPattern();
        var dialog = Dialogs.FindComponent<ZenleRen.Components.RecurrencePattern>();
        dialog.FindAll(".rz-radio-btn").First(r => r.TextContent.Contains(type)).Click();
        // Numeric inputs are found by position, so the index depends on the fields the chosen type
        // shows; for Monthly, index 0 is the day of month (15) and index 1 the interval (2).
        IElement Number(int index) => dialog.FindAll(".rz-numeric input")[index];
        switch (type)
        {
            case "Daily":
                Number(0).Change("3");
                break;
            case "Weekly":
                Number(0).Change("2");
                // Clicking the third day box adds Wednesday. Monday is expected without any click,
                // so it must already be checked when the dialog opens.
                dialog.FindComponent<RadzenCheckBoxList<int>>().FindAll(".rz-chkbox-box")[2].Click();
                break;
            case "Monthly":
                Number(0).Change("15");
                Number(1).Change("2");
                break;
        }
        var ends = dialog.FindComponents<RadzenCheckBox<bool>>();
        switch (end)
        {
            case "After":
                // The end checkboxes are found by order: the second enables an occurrence count,
                // whose field is the last numeric input, and the first enables an end date, which
                // is the second date input.
                ends[1].Find(".rz-chkbox-box").Click();
                dialog.FindAll(".rz-numeric input").Last().Change("5");
                break;
            case "By":
                ends[0].Find(".rz-chkbox-box").Click();
                dialog.FindAll("input[type=date]")[1].Change("2026-12-31");
                break;
        }
        // The first date input is the range start; the asserted StartDate is taken from the value
        // typed here.
        dialog.FindAll("input[type=date]")[0].Change("2027-03-03");
        dialog.FindAll("button").First(b => b.TextContent.Contains("Save")).Click();

        var recurrence = (ZenleRenRecurrance)await result.WaitAsync(Wait);
        var pattern = recurrence.Recurrance;
        var range = recurrence.RecurrenceRange;
        Assert.Equal(new Microsoft.Kiota.Abstractions.Date(2027, 3, 3), range.StartDate);
        switch (type)
        {
            case "Daily":
                Assert.Equal((RecurrencePatternType.Daily, 3), (pattern.Type.Value, pattern.Interval.Value));
                break;
            case "Weekly":
                Assert.Equal((RecurrencePatternType.Weekly, 2), (pattern.Type.Value, pattern.Interval.Value));
                Assert.Equal(new DayOfWeekObject?[] { DayOfWeekObject.Monday, DayOfWeekObject.Wednesday }, pattern.DaysOfWeek);
                break;
            case "Monthly":
                Assert.Equal((RecurrencePatternType.AbsoluteMonthly, 2, 15), (pattern.Type.Value, pattern.Interval.Value, pattern.DayOfMonth.Value));
                break;
        }
        switch (end)
        {
            case "Never":
                Assert.Equal(RecurrenceRangeType.NoEnd, range.Type);
                break;
            case "After":
                Assert.Equal((RecurrenceRangeType.Numbered, 5), (range.Type.Value, range.NumberOfOccurrences.Value));
                break;
            case "By":
                Assert.Equal((RecurrenceRangeType.EndDate, new Microsoft.Kiota.Abstractions.Date(2026, 12, 31)), (range.Type.Value, range.EndDate.Value));
                break;
        }
    }

    [Fact]
    public async Task CancelClosesWithNothing()
    {
        var result = OpenPattern();
        Dialogs.FindComponent<ZenleRen.Components.RecurrencePattern>().FindAll("button").First(b => b.TextContent.Contains("Cancel")).Click();
        Assert.Null(await result.WaitAsync(Wait));
    }
}
