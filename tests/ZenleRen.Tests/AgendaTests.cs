/*
 * Renders AddAgenda over an Agenda and works its text boxes, numeric inputs and icon buttons,
 * checking that item percentages cannot push the total past one hundred and that an item's edit
 * mode shows and hides its inputs.
 */
using Bunit;
using Radzen;
using Radzen.Blazor;
using ZenleRen.Components;
using Xunit;

namespace ZenleRen.Tests;

public class AgendaTests : ComponentTestBase
{
    [Fact]
    public void AddingItemsKeepsTheTotalAtOneHundred()
    {
        var agenda = new Agenda();
        var cut = Render<AddAgenda>(p => p.Add(c => c.thisAgenda, agenda));

        void AddItem(string title, string percentage)
        {
            // The second text box takes the new item's title.
            cut.FindComponents<RadzenTextBox>()[1].Find("input").Change(title);
            cut.FindComponent<RadzenNumeric<string>>().Find("input").Change(percentage);
            cut.FindAll("button").First(b => b.InnerHtml.Contains("add")).Click();
        }

        AddItem("Intro", "70");
        // Review asks for 40 but only 30 remain after Intro's 70, so it is stored as 30, the total
        // reaches 100 and the percentage input is no longer rendered.
        AddItem("Review", "40");

        Assert.Equal(new[] { 70m, 30m }, agenda.Items.Select(i => i.Percentage));
        Assert.Contains("[100%]", cut.Markup);
        Assert.Empty(cut.FindComponents<RadzenNumeric<string>>());
        }

    [Fact]
    public void AnItemsEditModeShowsAndHidesItsInputs()
    {
        var agenda = new Agenda { Items = { new AgendaItem { Title = "Intro", Percentage = 40 } } };
        var cut = Render<AddAgenda>(p => p.Add(c => c.thisAgenda, agenda));

        cut.FindAll("button").First(b => b.InnerHtml.Contains("edit")).Click();
        cut.FindComponent<RadzenNumeric<decimal>>().Find("input").Change("25");
        // Edit mode is expected to show three text boxes.
        Assert.Equal(3, cut.FindComponents<RadzenTextBox>().Count);

        cut.FindAll("button").First(b => b.InnerHtml.Contains("save")).Click();
        Assert.Empty(cut.FindComponents<RadzenNumeric<decimal>>());
        Assert.Equal(25m, agenda.Items[0].Percentage);
        Assert.Contains("(25%)", cut.Markup);
    }
}
