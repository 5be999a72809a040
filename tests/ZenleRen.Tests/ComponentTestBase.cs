using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using GraphStandIn;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions.Authentication;
using Radzen;
using Radzen.Blazor;
using ZenleRen365.Shared;
using Xunit;

// Each test starts its own Graph stand-in and renders against it; run one at a time so that
// timing-dependent renders are not starved of the machine's two cores.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
        Services.AddScoped<ZenleRenActionItems>();
        Services.AddScoped<ZenleRen.Components.IMeeting, ZenleRen.Components.ZenleRenMeeting>();
        Services.AddSingleton<Ganss.Xss.IHtmlSanitizer, Ganss.Xss.HtmlSanitizer>();
        Services.AddSingleton(new HttpClient());
        Services.AddSingleton(_ => StartGraphStandIn());
    }

    private Microsoft.AspNetCore.Builder.WebApplication _graphStandIn;

    /// <summary>
    /// The program's GraphServiceClient, pointed at the Graph stand-in, which starts on loopback
    /// with the tests' data when a test or component first asks for it.
    /// </summary>
    protected GraphServiceClient Graph => Services.GetRequiredService<GraphServiceClient>();

    private GraphServiceClient StartGraphStandIn()
    {
        _graphStandIn = GraphStandInApp.Create(new[] { "--urls", "http://127.0.0.1:0", "--GraphData", Path.Combine(AppContext.BaseDirectory, "graphdata.tests.json"), "--PageSize", "5" });
        _graphStandIn.StartAsync().GetAwaiter().GetResult();
        return new GraphServiceClient(new HttpClient(), new AnonymousAuthenticationProvider(), _graphStandIn.Urls.First() + "/v1.0");
    }

    /// <summary>
    /// Stops the Graph stand-in: Graph's next requests fail as they do when the network is down.
    /// </summary>
    protected Task StopGraph() => _graphStandIn.StopAsync();

    /// <summary>
    /// The summaries of the errors the components have notified.
    /// </summary>
    protected IEnumerable<string> Errors => Services.GetRequiredService<NotificationService>().Messages.Where(m => m.Severity == NotificationSeverity.Error).Select(m => m.Summary);

    /// <summary>
    /// Forgets the notified errors, so that the same error notified again counts.
    /// </summary>
    protected void ClearErrors() => Services.GetRequiredService<NotificationService>().Messages.Clear();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _graphStandIn?.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waits up to ten seconds for a condition that Graph's state must come to meet.
    /// </summary>
    protected static async Task Eventually(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 100 && !await condition(); i++)
        {
            await Task.Delay(100);
        }
        Assert.True(await condition());
    }

    /// <summary>
    /// Adds an event to the calendar with the attendees given.
    /// </summary>
    protected Task<Event> AddEvent(string subject, DateTime start, params string[] attendees) =>
        Graph.Me.Calendar.Events.PostAsync(new Event
        {
            Subject = subject,
            Start = new DateTimeTimeZone { DateTime = start.ToUniversalTime().ToString("s"), TimeZone = "UTC" },
            End = new DateTimeTimeZone { DateTime = start.ToUniversalTime().AddHours(1).ToString("s"), TimeZone = "UTC" },
            Body = new ItemBody { ContentType = BodyType.Html, Content = "<p>Agenda: budget</p>" },
            Attendees = attendees.Select(a => new Attendee { EmailAddress = new EmailAddress { Address = a, Name = a.Split('@')[0] }, Type = AttendeeType.Required }).ToList(),
        });

    /// <summary>
    /// Adds a task to the first To Do list, due on the day given.
    /// </summary>
    protected async Task<TodoTask> AddTodoTask(string title, DateTime due, Importance importance = Importance.Normal)
    {
        var list = (await Graph.Me.Todo.Lists.GetAsync()).Value[0].Id;
        return await Graph.Me.Todo.Lists[list].Tasks.PostAsync(new TodoTask
        {
            Title = title,
            Importance = importance,
            DueDateTime = new DateTimeTimeZone { DateTime = due.ToString("s"), TimeZone = "UTC" },
        });
    }

    protected async Task<List<TodoTask>> TodoTasks()
    {
        var list = (await Graph.Me.Todo.Lists.GetAsync()).Value[0].Id;
        var tasks = new List<TodoTask>();
        await PageIterator<TodoTask, TodoTaskCollectionResponse>.CreatePageIterator(Graph, await Graph.Me.Todo.Lists[list].Tasks.GetAsync(), t => { tasks.Add(t); return true; }).IterateAsync();
        return tasks;
    }

    /// <summary>
    /// The drive item at the path below the root, or null.
    /// </summary>
    protected async Task<DriveItem> DriveItemAt(params string[] path)
    {
        var item = await Graph.Drives["me"].Root.GetAsync();
        foreach (var name in path)
        {
            item = (await Graph.Drives["me"].Items[item.Id].Children.GetAsync()).Value.FirstOrDefault(c => c.Name == name);
            if (item == null)
            {
                return null;
            }
        }
        return item;
    }

    protected IRenderedComponent<RadzenDialog> Dialogs { get; private set; }

    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The element of the open dialog, once the dialog has rendered it.
    /// </summary>
    protected AngleSharp.Dom.IElement InDialog(string selector) => Dialogs.WaitForElement(selector, Wait);

    /// <summary>
    /// Renders the component under the Radzen dialog host, as the layout holds it.
    /// </summary>
    protected IRenderedComponent<TComponent> RenderWithDialogs<TComponent>(Action<ComponentParameterCollectionBuilder<TComponent>> parameters = null)
        where TComponent : IComponent
    {
        Dialogs ??= Render<RadzenDialog>();
        return Render(parameters ?? (_ => { }));
    }

    /// <summary>
    /// The size the browser measures for the clock's gauge.
    /// </summary>
    protected void MeasureGauges()
    {
        foreach (var identifier in new[] { "Radzen.createGauge", "Radzen.createResizable" })
        {
            JSInterop.Setup<Radzen.Blazor.Rendering.Rect>(identifier, _ => true).SetResult(new Radzen.Blazor.Rendering.Rect { Width = 200, Height = 200 });
        }
    }

    /// <summary>
    /// Picks an option of a drop-down in the open dialogs.
    /// </summary>
    protected void Choose(string option)
    {
        Dialogs.WaitForAssertion(() => Assert.Contains(Dialogs.FindAll("li"), li => li.TextContent.Trim() == option), Wait);
        Dialogs.FindAll("li").First(li => li.TextContent.Trim() == option).Click();
    }

    /// <summary>
    /// Opens a dialog as the components do; the task completes with what the dialog closes with.
    /// </summary>
    protected Task<dynamic> OpenDialog<TComponent>(Dictionary<string, object> parameters = null)
        where TComponent : ComponentBase
    {
        Dialogs ??= Render<RadzenDialog>();
        var dialogService = Services.GetRequiredService<DialogService>();
        return Renderer.Dispatcher.InvokeAsync(() => dialogService.OpenAsync<TComponent>(typeof(TComponent).Name, parameters));
    }
}
