/*
 * Loads the user's To Do tasks from Graph into ActionItems as ZenleRenTask objects, and passes
 * complete and uncomplete requests on to the task itself. LoadItemsAsync reads every page of the
 * first list's tasks before it replaces ActionItems.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ZenleRen365.Shared
{
    /// <summary>
    /// The user's action items: the tasks of the first To Do list, the one AddActionItem and
    /// EditActionItem write to.
    /// </summary>
    public class ZenleRenActionItems
    {
        public List<ZenleRenTask> ActionItems { get; set; } = new List<ZenleRenTask>();

        public async Task LoadItemsAsync(GraphServiceClient _graph)
        {
            var lists = await _graph.Me.Todo.Lists.GetAsync();
            // lists.Value[0] throws when the user has no To Do lists; "first" means first in the
            // order Graph returns them.
            var page = await _graph.Me.Todo.Lists[lists.Value[0].Id].Tasks.GetAsync();
            var items = new List<ZenleRenTask>();
            var pageIterator = PageIterator<TodoTask, TodoTaskCollectionResponse>.CreatePageIterator(_graph, page, task =>
            {
                items.Add(new ZenleRenTask
                {
                    id = task.Id,
                    title = task.Title,
                    Completed = task.Status == Microsoft.Graph.Models.TaskStatus.Completed,
                    dueDateTime = task.DueDateTime?.DateTime == null ? DateTime.MinValue : DateTime.Parse(task.DueDateTime.DateTime),
                    createdDateTime = task.CreatedDateTime?.UtcDateTime ?? DateTime.MinValue,
                    importance = task.Importance?.ToString(),
                    body = task.Body?.Content,
                    type = "ToDo"
                });
                // Returning true tells the page iterator to keep going through the following
                // pages.
                return true;
            });
            await pageIterator.IterateAsync();
            // ActionItems is assigned only after every page is read, so a failure partway leaves
            // the previous list in place.
            ActionItems = items;
        }

        public async Task CompleteItemAsync(GraphServiceClient _graph, ZenleRenTask task)
        {
            // The task sets its own Completed flag after the patch, so the entry in ActionItems
            // changes too when it is this same object.
            await task.CompleteTaskAsync(_graph);
        }

        public async Task UnCompleteItemAsync(GraphServiceClient _graph, ZenleRenTask task)
        {
            await task.UnCompleteAsync(_graph);
        }
    }
}
