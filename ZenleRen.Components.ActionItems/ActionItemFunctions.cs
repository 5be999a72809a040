using System;
using System.Threading.Tasks;
using Microsoft.Graph;
using ZenleRen365.Shared;

namespace ZenleRen.Components.ActionItems;

public class ActionItemFunctions
{
    /// <summary>
    /// Returns a fresh instance with items loaded on each call, independent of any injected
    /// ZenleRenActionItems.
    /// </summary>
    public async Task<ZenleRenActionItems> getNextItemsAsync(GraphServiceClient _graph)
    {
        var myActionitems = new ZenleRenActionItems();

        await myActionitems.LoadItemsAsync(_graph);

        return myActionitems;
    }
}
