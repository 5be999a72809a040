using Microsoft.JSInterop;

namespace ZenleRen.Components.Schedule;

// This class provides an example of how JavaScript functionality can be wrapped
// in a .NET class for easy consumption. The associated JavaScript module is
// loaded on demand when first needed.

public class ExampleJsInterop : IAsyncDisposable
{
    /// <summary>
    /// Lazy holds one shared import task, so concurrent first calls await the same load.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> moduleTask;

    public ExampleJsInterop(IJSRuntime jsRuntime)
    {
        moduleTask = new (() => jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/ZenleRen.Components.Schedule/exampleJsInterop.js").AsTask());
    }

    public async ValueTask<string> Prompt(string message)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<string>("showPrompt", message);
    }

    public async ValueTask DisposeAsync()
    {
        // Skip disposal when no prompt ever ran, so disposing never imports the module just to
        // release it.
        if (moduleTask.IsValueCreated)
        {
            var module = await moduleTask.Value;
            await module.DisposeAsync();
        }
    }
}
