using System;
using System.Text.Json.Serialization;

namespace ZenleRen.Components
{
    /// <summary>
    /// SetAgenda copies only Title from an item into a meeting.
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
