using Microsoft.Graph.Models;

namespace ZenleRen365.Shared
{
    /// <summary>
    /// A recurrence as RecurrencePattern returns it: the Graph pattern and its range.
    /// </summary>
    public class ZenleRenRecurrance
    {
        public RecurrencePattern Recurrance { get; set; }
        public RecurrenceRange RecurrenceRange { get; set; }
    }
}
