using System;
using System.Text.Json.Serialization;

namespace ZenleRen.Components
{
    /// <summary>
    /// SetAgenda copies Title into a meeting, and Percentage as the item's share of the meeting's Duration.
    /// </summary>
    public class AgendaItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Owner { get; set; }
        public decimal Percentage { get; set; }
        public TimeSpan Duration { get; set; }
        [JsonIgnore]
        public bool EditMode { get; set; }
    }
}
