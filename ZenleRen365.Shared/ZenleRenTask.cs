/*
 * Holds one action item in the shape the components use. It is filled field by field from a To Do
 * task or built from a Planner task, and it can mark itself done or not done in Graph. Both status
 * changes go through SetStatusAsync, which patches the task by id in the user's first To Do list
 * and then updates Completed.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ZenleRen365.Shared
{
    /// <summary>
    /// An action item: a To Do task of the user's first list, or a Planner task.
    /// </summary>
    public class ZenleRenTask
    {
        public string id { get; set; }
        public string title { get; set; }
        public bool Completed { get; set; }
        /// <summary>DateTime.MinValue when the task has no due date.</summary>
        public DateTime dueDateTime { get; set; } = DateTime.MinValue;
        public DateTime createdDateTime { get; set; }
        /// <summary>"Low", "Normal" or "High".</summary>
        public string importance { get; set; }
        public string body { get; set; }
        public string type { get; set; }

        public ZenleRenTask()
        {
        }

        public ZenleRenTask(PlannerTask task)
        {
            id = task.Id;
            title = task.Title;
            // A Planner task counts as completed only at exactly 100 percent; null or any lower
            // value leaves it open, and importance, body and type stay null.
            Completed = task.PercentComplete == 100;
            dueDateTime = task.DueDateTime?.UtcDateTime ?? DateTime.MinValue;
            createdDateTime = task.CreatedDateTime?.UtcDateTime ?? DateTime.MinValue;
        }

        public async Task CompleteTaskAsync(GraphServiceClient _graph)
        {
            await SetStatusAsync(_graph, Microsoft.Graph.Models.TaskStatus.Completed);
        }

        public async Task UnCompleteAsync(GraphServiceClient _graph)
        {
            await SetStatusAsync(_graph, Microsoft.Graph.Models.TaskStatus.NotStarted);
        }

        private async Task SetStatusAsync(GraphServiceClient _graph, Microsoft.Graph.Models.TaskStatus status)
        {
            // The lists are fetched again on every call to find the first list's id; with no
            // lists, Value[0] throws.
            var lists = await _graph.Me.Todo.Lists.GetAsync();
            await _graph.Me.Todo.Lists[lists.Value[0].Id].Tasks[id].PatchAsync(new TodoTask { Status = status });
            // Completed changes only after the patch returns, so a failed request throws and
            // leaves the flag unchanged.
            Completed = status == Microsoft.Graph.Models.TaskStatus.Completed;
        }
    }
}
