using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using Radzen;
using Radzen.Blazor;
using ZenleRen365.Shared;

namespace ZenleRen.Tests;

/// <summary>
/// Registers what the components inject, as the program does.
/// </summary>
public abstract class ComponentTestBase : BunitContext
{
    protected ComponentTestBase()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddRadzenComponents();
        Services.AddScoped<ZenleRenUser>();
        Services.AddScoped<ActivityLogService>();
        Services.AddScoped<AppConfiguration>();
        Services.AddSingleton(new GraphServiceClient(new HttpClient(), new AnonymousAuthenticationProvider(), "http://127.0.0.1:9/v1.0"));
    }

    protected IRenderedComponent<RadzenDialog> Dialogs { get; private set; }

    /// <summary>
    /// Renders the component under the Radzen dialog host, as the layout holds it.
    /// </summary>
    protected IRenderedComponent<TComponent> RenderWithDialogs<TComponent>(Action<ComponentParameterCollectionBuilder<TComponent>> parameters = null)
        where TComponent : IComponent
    {
        Dialogs = Render<RadzenDialog>();
        return Render(parameters ?? (_ => { }));
    }

    /// <summary>
    /// Opens a dialog as the components do; the task completes with what the dialog closes with.
    /// </summary>
    protected Task<dynamic> OpenDialog<TComponent>(Dictionary<string, object> parameters = null)
        where TComponent : ComponentBase
    {
        Dialogs = Render<RadzenDialog>();
        var dialogService = Services.GetRequiredService<DialogService>();
        return Renderer.Dispatcher.InvokeAsync(() => dialogService.OpenAsync<TComponent>(typeof(TComponent).Name, parameters));
    }
}
