namespace ZenleRen365.Shared
{
    /// <summary>
    /// A calendar event as the schedule shows and edits it.
    /// </summary>
    public class ZenleRenAppointment
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Title { get; set; }
        public string Location { get; set; }
        public string Details { get; set; }
        public string iD { get; set; }
        public List<ZenleRenAttendee> AttendeeList { get; set; }

        /// <summary>
        /// True when every attendee's mail domain is the user's, so no one from outside is invited.
        /// </summary>
        public bool IsInternal(string email)
        {
            var domain = email?.Split('@').Last();
            return AttendeeList == null || AttendeeList.All(a => string.Equals(a.Email?.Split('@').Last(), domain, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class ZenleRenAttendee
    {
        public string DisplayName { get; set; }
        public string Email { get; set; }
    }
}
