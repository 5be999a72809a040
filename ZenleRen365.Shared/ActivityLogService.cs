/*
 * Writes each activity entry as one structured Information-level log message, with the seven
 * arguments filling the named placeholders in order. The returned task is already complete, so
 * awaiting it never waits.
 */
using Microsoft.Extensions.Logging;

namespace ZenleRen365.Shared
{
    /// <summary>
    /// Records what the components do; each entry goes to the logger.
    /// </summary>
    public class ActivityLogService
    {
        private readonly ILogger<ActivityLogService> _logger;

        public ActivityLogService(ILogger<ActivityLogService> logger)
        {
            _logger = logger;
        }

        public Task PostMessageAsync(string eventtype, string title, long duration, string description, string source, string template, string user)
        {
            _logger.LogInformation("{EventType} {Title} ({Duration} ms): {Description} [{Source}] {Template} by {User}",
                eventtype, title, duration, description, source, template, user);
            return Task.CompletedTask;
        }
    }
}
