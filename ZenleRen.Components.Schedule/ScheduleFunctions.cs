using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ZenleRen.Components.Schedule;

/// <summary>
/// Reads the signed-in user's calendar from Graph.
/// </summary>
public class ScheduleFunctions
{
    /// <summary>
    /// The events of the calendar view from start to end, across every page.
    /// </summary>
    public async Task<List<Event>> GetForwardEvents(GraphServiceClient _graph, DateTime start, DateTime end)
    {
        var page = await _graph.Me.CalendarView.GetAsync(request =>
        {
            request.QueryParameters.StartDateTime = start.ToUniversalTime().ToString("o");
            request.QueryParameters.EndDateTime = end.ToUniversalTime().ToString("o");
        });
        var events = new List<Event>();
        await PageIterator<Event, EventCollectionResponse>.CreatePageIterator(_graph, page, e => { events.Add(e); return true; }).IterateAsync();
        return events;
    }

    /// <summary>
    /// The events from now to seven days on.
    /// </summary>
    public Task<List<Event>> GetNextWeeksEvents(GraphServiceClient _graph)
    {
        return GetForwardEvents(_graph, DateTime.Now, DateTime.Now.AddDays(7));
    }

    /// <summary>
    /// The next event of the coming year; throws when there is none.
    /// </summary>
    public async Task<Event> getNextCalendarEvent(GraphServiceClient _graph)
    {
        var page = await _graph.Me.CalendarView.GetAsync(request =>
        {
            request.QueryParameters.StartDateTime = DateTime.UtcNow.ToString("o");
            request.QueryParameters.EndDateTime = DateTime.UtcNow.AddYears(1).ToString("o");
            request.QueryParameters.Orderby = new[] { "start/dateTime" };
            request.QueryParameters.Top = 1;
        });
        return page.Value.First();
    }
}
