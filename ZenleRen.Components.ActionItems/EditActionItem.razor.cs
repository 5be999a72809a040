using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenleRen365.Shared;
using Radzen.Blazor;
using Radzen;
using ZenleRen.Components;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System.Text.Json;
using Microsoft.Extensions.Localization;

namespace ZenleRen.Components.ActionItems;

public partial class EditActionItem
{
    [Parameter]
    public ZenleRenTask model { get; set; }
    public int rating { get; set; }
    ZenleRenRecurrance recurrance { get; set; }
    protected override void OnInitialized()
    {
        // An unset due date (DateTime.MinValue) becomes one week from now, e.g. opened on the 3rd
        // it shows the 10th.
        if (model.dueDateTime == DateTime.MinValue)
        {
            this.model.dueDateTime = DateTime.Now.AddDays(7);
        }

        //Make this dateTime a local timezone
        this.model.dueDateTime = this.model.dueDateTime.ToLocalTime();

        // Any other importance text leaves rating at 0, which OnSubmit later saves as Low.
        switch (model.importance)
        {
            case "Normal":
                rating = 2;
                break;
            case "High":
                rating = 3;
                break;
            case "Low":
                rating = 1;
                break;
            default:
                break;
        }
    }
    private async Task OnSubmit(ZenleRen365.Shared.ZenleRenTask model)
    {
        // Ratings map back as 3 to High, 0 or 1 to Low, and 2 or anything above 3 to Normal.
        Importance importance = Microsoft.Graph.Models.Importance.Normal;
        if (rating == 3) { importance = Microsoft.Graph.Models.Importance.High; }
        if (rating < 2) { importance = Microsoft.Graph.Models.Importance.Low; }
        TodoTask todoTask = new TodoTask();

        //We can check if a repeat was added here - we need to be careful about how we set up repeats.
        if (recurrance == null)
        {
            // The due date is sent as local wall-clock text with the local zone id, not as UTC.
            // For example, 14:30 local time becomes "…T14:30:00" plus the machine's zone id.
            todoTask = new TodoTask
            {
                Title = model.title,
                Importance = importance,
                DueDateTime = new DateTimeTimeZone
                {
                    DateTime = model.dueDateTime.ToString("yyyy-MM-ddTHH:mm:ss"),
                    TimeZone = System.TimeZoneInfo.Local.Id
                }
            };

        }
        else
        {
            // Only the start date is cleared. The rest of the range is sent as the recurrence
            // dialog returned it.
            recurrance.RecurrenceRange.StartDate = null;

            Console.WriteLine(JsonSerializer.Serialize(recurrance));

            todoTask = new TodoTask
            {
                Title = model.title,
                Importance = importance,
                DueDateTime = new DateTimeTimeZone
                {
                    DateTime = model.dueDateTime.ToString("yyyy-MM-ddTHH:mm:ss"),
                    TimeZone = System.TimeZoneInfo.Local.Id
                },
                Recurrence = new PatternedRecurrence
                {
                    Pattern = recurrance.Recurrance,
                    Range = recurrance.RecurrenceRange
                }
            };

        }


        todoTask.Body = new ItemBody { Content = model.body, ContentType = BodyType.Html };
        Console.WriteLine(JsonSerializer.Serialize(todoTask));

        // The task is patched in the first list Graph returns, so model.id must belong to that
        // list.
        var lists = await _graph.Me.Todo.Lists.GetAsync();
        await _graph.Me.Todo.Lists[lists.Value[0].Id].Tasks[model.id].PatchAsync(todoTask);
        // The saved importance is written back as the same "High", "Normal" or "Low" text that
        // OnInitialized reads.
        model.importance = importance.ToString();
        _dialogService.Close(model);
    }
    private void Cancel()
    {
        _dialogService.Close(null);
    }

    void OnRatingChange(int value)
    {
        rating = value;
    }

    async Task MakeRecurring()
    {
        // The current due date is passed in as the "dueDate" parameter.
        var rec = await _dialogService.OpenAsync<RecurrencePattern>("Recurrence", new Dictionary<string, object> { { "dueDate", model.dueDateTime } });
        // Dismissing the recurrence dialog returns null, which keeps any recurrence chosen
        // earlier.
        if (rec != null)
        {
            this.recurrance = rec;
        }
    }
}
