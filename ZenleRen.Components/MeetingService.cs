/*
 * Turns a Graph calendar Event into live meeting state and keeps it for whoever subscribes to
 * OnChange. The Event constructor copies times, subject, body and organizer, and builds the
 * attendee list. ReloadAsync later re-reads the event, but only to refresh attendees. SetAgenda
 * expands an Agenda template into timed MeetingAgendaItems, and AddNote appends timestamped notes
 * that the Notes getter puts in front of the event body. SetAgenda, ReloadAsync and Notify raise
 * OnChange, while AddNote and the property setters do not; IMeeting exposes the same members, and
 * the enums and small classes below carry agenda, note, decision and attendee data.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;

namespace ZenleRen.Components
{
    public class ZenleRenMeeting : IMeeting
    {
        /// <summary>
        /// Holds the event body, set by the Graph constructor or the Notes setter; when
        /// AdditionalNotes has items, the getter returns it only with those notes prepended.
        /// </summary>
        private string? _notes;

        public MeetingStatus Status { get; set; }
        public DateTime StartDate { get; set; }
        public string MeetingFolderId { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Set by the Graph constructor as EndDate minus StartDate; SetAgenda scales it for each
        /// agenda item, so if it is still zero every item gets zero length.
        /// </summary>
        public TimeSpan Duration { get; set; }
        public string Name { get; set; }
        public string RemainingTime { get; set; }
        /// <summary>
        /// The getter walks AdditionalNotes newest first and prepends each Contents, so the result
        /// reads oldest note, then newer notes, then the body, with no separator. Example: body
        /// "B", note "x" at 9:00 and note "y" at 9:05 give "yB" and then "xyB". A null body
        /// concatenates as empty; with no notes, _notes is returned as is, even when it is null.
        /// </summary>
        public string? Notes
        {
            get
            {
                string output = _notes;
                if (this.AdditionalNotes != null)
                {
                    foreach(var item in this.AdditionalNotes.OrderByDescending(a => a.DateRaised))
                    {
                        output = item.Contents + output;
                    }
                }

                return output;
            }
            set
            {
                _notes = value;
            }
        } 

        public List<MeetingAgendaItems> MeetingAgenda { get; set; }
        public List<ZenleRen365.Shared.ZenleRenTask> ActionItems { get; set; }
        public PlannerPlan? Project { get; set; }  
        public List<ZenleRen365.Shared.ZenleRenTask>? ParkingLot { get; set; }
        public List<MeetingAttendee> Attendees { get; set; }
        public string? FunctionsGuid { get; set; }

        public List<MeetingNotesItem>? AdditionalNotes { get; set; }
        public int CurrentAgendaItem { get; set; }
        public DateTime ActualStart { get; set; }
        public DateTime ActualEnd { get; set; }
        public bool NotesMinimized { get; set; }
        public string meetingId { get; set; }
        public Recipient Organizer { get; set; }
        /// <summary>
        /// Initialized at its declaration, so it is non-null whichever constructor runs.
        /// </summary>
        public List<MeetingDecision> Decisions { get; set; } = new List<MeetingDecision>();
        public event Action? OnChange;
        /// <summary>
        /// Single raise point for OnChange, used by ReloadAsync, SetAgenda and Notify; with no
        /// subscribers the null-conditional call does nothing.
        /// </summary>
        private void NotifyStateChanged()
        {
            Console.WriteLine("Attempting to Invoke OnChange");
            OnChange?.Invoke();
        }

        /// <summary>
        /// Leaves Attendees, MeetingAgenda and AdditionalNotes null; AddNote creates
        /// AdditionalNotes on first use, and the Notes getter skips it while it is null.
        /// </summary>
        public ZenleRenMeeting()
        {
            this.ActionItems = new List<ZenleRen365.Shared.ZenleRenTask>();
        }

        public ZenleRenMeeting(Event thisMeeting)
        {
            // If the string carries no offset, DateTime.Parse gives an Unspecified kind, which
            // ToLocalTime treats as UTC before converting to the machine's zone.
            this.StartDate = DateTime.Parse(thisMeeting.Start.DateTime).ToLocalTime();
            this.EndDate = DateTime.Parse(thisMeeting.End.DateTime).ToLocalTime();
            this.Name = thisMeeting.Subject;
            // Example: 10:00 to 10:45 gives 45 minutes, which SetAgenda later splits among agenda
            // items.
            this.Duration = this.EndDate - this.StartDate;
            this._notes = thisMeeting.Body.Content;
            this.AdditionalNotes = new List<MeetingNotesItem>();
            this.Status = MeetingStatus.NotStarted;
            this.ActionItems = new List<ZenleRenTask>();
            this.meetingId = thisMeeting.Id;
            this.Organizer = thisMeeting.Organizer;
            SetAttendees(thisMeeting);

            System.Console.WriteLine("Created New Meeting Object");

          
        }

        /// <summary>
        /// Re-reads the event from Graph and refreshes the attendees from it.
        /// </summary>
        public async Task ReloadAsync(GraphServiceClient _graph)
        {
            // Only attendees are refreshed; times, subject and notes keep the values set at
            // construction.
            SetAttendees(await _graph.Me.Events[meetingId].GetAsync());
            NotifyStateChanged();
        }

        /// <summary>
        /// Rebuilds the list from scratch on each call, so attendees removed from the event
        /// disappear; Presence holds the response enum's name, such as "Accepted".
        /// </summary>
        private void SetAttendees(Event thisMeeting)
        {
            this.Attendees = new List<MeetingAttendee>();

            foreach (var myAttendee in thisMeeting.Attendees)
            {
                this.Attendees.Add(new MeetingAttendee()
                {
                    Email = myAttendee.EmailAddress.Address,
                    Name = myAttendee.EmailAddress.Name,
                    Presence = myAttendee.Status.Response.ToString()
                });
            }
        }

      

        /// <summary>
        /// Stamps the note with the current UTC time, which the Notes getter uses for ordering; it
        /// raises no OnChange, so subscribers see the note only after Notify or another raising
        /// call.
        /// </summary>
        public void AddNote(string Content, string userName)
        {
            if(AdditionalNotes == null)
            {
                AdditionalNotes = new List<MeetingNotesItem>();
            }
            MeetingNotesItem output = new MeetingNotesItem()
            {
                DateRaised = DateTime.Now.ToUniversalTime(),
                Contents = Content,
                User = userName,
            };

            AdditionalNotes.Add(output);

            Console.WriteLine($"There are {AdditionalNotes.Count} Notes");
        }

        /// <summary>
        /// Replaces any existing agenda. Each item gets its Title, its Percentage of the meeting's
        /// Duration and a start time of now; estStartTime keeps its default.
        /// </summary>
        public void SetAgenda(Agenda myAgenda)
        {
            Console.WriteLine("ZenlerenMeeting: Setting the agenda to " + myAgenda.Name);
            // Any earlier agenda is discarded, including items already marked completed.
            MeetingAgenda = new List<MeetingAgendaItems>();
            
            foreach(var item in myAgenda.Items)
            {
                var newItem = new MeetingAgendaItems();
                // Every item gets the same start time, the moment the agenda is set, in UTC.
                newItem.actualStartTime = DateTime.Now.ToUniversalTime();
                newItem.Title = item.Title;
                // Percentage is divided as a decimal, which keeps the fraction, and is then
                // converted to double to scale the TimeSpan. Example: a 60-minute meeting with
                // Percentage 25 gives 0.25, so a 15-minute item.
                newItem.Duration = this.Duration * (double)(item.Percentage / 100);
                newItem.isCompleted = false;

                this.MeetingAgenda.Add(newItem);
            }

            NotifyStateChanged();

        }

        /// <summary>
        /// Public way to raise OnChange after changes made through setters or AddNote, which raise
        /// nothing themselves.
        /// </summary>
        public void Notify()
        {
            Console.WriteLine("Notify Hit!");

            NotifyStateChanged();
        }
    }

    /// <summary>
    /// Notes is read-only here, so code holding the interface can add notes only through AddNote.
    /// </summary>
    public interface IMeeting
    {
        public MeetingStatus Status { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public string Name { get; set; }

        public string MeetingFolderId { get; set; }
        public TimeSpan Duration { get; set; }

        public String? Notes { get; }

        public PlannerPlan? Project { get; set; }

        public List<MeetingAgendaItems> MeetingAgenda { get; set; }

        public List<ZenleRenTask> ActionItems { get; set; }
        public event Action? OnChange;

        public List<MeetingAttendee> Attendees { get; set; }
        public string? FunctionsGuid { get; set; }
        public void Notify();


        public void AddNote(string Content, string userName);

        public void SetAgenda(Agenda myAgenda);

        public string RemainingTime { get; set; }

        public int CurrentAgendaItem { get; set; }
        public DateTime ActualStart { get; set; }
        public DateTime ActualEnd { get; set; }
        public bool NotesMinimized { get; set; }
        public string meetingId { get; set; }
        public Recipient Organizer { get; set; }
        public List<MeetingNotesItem>? AdditionalNotes { get; set; }
        public List<MeetingDecision> Decisions { get; set; }
        public Task ReloadAsync(GraphServiceClient _graph);

    }

    public enum MeetingStatus
    {
        NotStarted,
        Running,
        Paused,
        Ended,
    }

    /// <summary>
    /// The state of one agenda item while the meeting runs.
    /// </summary>
    public enum AgendaItemStatus
    {
        NotStarted,
        running,
        completed,
        overrun,
    }

    /// <summary>
    /// status starts as NotStarted, the enum's zero value, and SetAgenda leaves it there.
    /// </summary>
    public class MeetingAgendaItems
    {
        public bool isCompleted { get; set; }
        public AgendaItemStatus status { get; set; }
        public string Title { get; set; }
        public TimeSpan Duration { get; set; }
        public DateTime estStartTime { get; set; }
        public DateTime actualStartTime { get; set; }

        public MeetingAgendaItems()
        {
            
        }
    }

    /// <summary>
    /// Created by AddNote; DateRaised is UTC and decides where the note appears in Notes.
    /// </summary>
    public class MeetingNotesItem
    {
        public string Contents { get; set; }
        public DateTime DateRaised { get; set; }
        public string User { get; set; }

        public MeetingNotesItem()
        {

        }
    }

    public enum MeetingDecisionStatus
    {
        New,
        Agreed,
        Pending,
        Rejected,
    }

    public class MeetingDecision
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public MeetingDecisionStatus Status { get; set; }
        public string IconName { get; set; }
    }

    /// <summary>
    /// Filled by SetAttendees from each Graph attendee's email address and response status.
    /// </summary>
    public class MeetingAttendee
    {
        public string Name { get; set; }
        public string Presence { get; set; }
        public string Email { get; set; }

        public MeetingAttendee()
        {
        }
    }
}
