using ZenleRen.Components;

namespace ZenleRen365.Shared
{
    /// <summary>
    /// Settings and cached data shared by the components of one user.
    /// </summary>
    public class AppConfiguration
    {
        public bool MeetingNotesChatMode { get; set; }
        public bool AddActionItemsToMeetingAutomatically { get; set; }
        public List<Agenda> PersonalAgendas { get; set; } = new List<Agenda>();
    }
}
