/*
 * Loads the next calendar event through the Graph client parameter for display. OnInitializedAsync
 * asks ScheduleFunctions for the event and records failure in NoEventFound, then sets ready once
 * the lookup has finished.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;

namespace ZenleRen.Components.Schedule;
public partial class NextEventCard : ComponentBase
{
    // Injects
    [Inject] private ZenleRenUser thisUser { get; set; }
    [Inject] private DialogService _dialogService { get; set; }
    [Inject] IStringLocalizer<zenleRen365Strings> Loc { get; set; }

    [Parameter] public GraphServiceClient _graph { get; set; }

    public Microsoft.Graph.Models.Event NextEvent { get; set; }

    private bool NoEventFound { get; set; } = true;
    public bool ready { get; set; } = false;

    protected override async Task OnInitializedAsync()
    {
        // NoEventFound starts true but is cleared here, so only a thrown exception sets it again;
        // a null result leaves it false.
        NoEventFound = false;
        ScheduleFunctions schedulemanager = new ScheduleFunctions();
        try
        {
            NextEvent = await schedulemanager.getNextCalendarEvent(_graph);
        } catch
        {
            NoEventFound = true;

        }
        // ready is set whether the lookup succeeded or failed.
        ready = true;

    }
}
