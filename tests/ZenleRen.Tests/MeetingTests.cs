/*
 * Checks two behaviours of ZenleRenMeeting without rendering anything: how Notes joins the added
 * notes with the meeting's own text, and how SetAgenda replaces the agenda and raises OnChange.
 */
using ZenleRen.Components;
using Xunit;

namespace ZenleRen.Tests;

public class MeetingTests
{
    [Fact]
    public void NotesPutTheAddedNotesOldestFirstBeforeTheMeetingsOwn()
    {
        var meeting = new ZenleRenMeeting { Notes = "Body." };
        meeting.AddNote("Later. ", "ann@contoso.com");
        meeting.AddNote("Earlier. ", "ann@contoso.com");
        // The note added first is stamped five minutes after the second one, so Notes must order
        // notes by DateRaised rather than by when they were added to produce the expected text.
        meeting.AdditionalNotes[0].DateRaised = new DateTime(2026, 1, 5, 9, 5, 0);
        meeting.AdditionalNotes[1].DateRaised = new DateTime(2026, 1, 5, 9, 0, 0);

        Assert.Equal("Earlier. Later. Body.", meeting.Notes);
        Assert.Equal("ann@contoso.com", meeting.AdditionalNotes[0].User);
    }

    [Fact]
    public void SetAgendaReplacesTheAgendaAndRaisesOnChange()
    {
        var meeting = new ZenleRenMeeting();
        var changes = 0;
        meeting.OnChange += () => changes++;
        meeting.SetAgenda(new Agenda { Items = { new AgendaItem { Title = "Old" } } });

        meeting.SetAgenda(new Agenda { Items = { new AgendaItem { Title = "Intro" }, new AgendaItem { Title = "Review" } } });

        Assert.Equal(new[] { "Intro", "Review" }, meeting.MeetingAgenda.Select(i => i.Title));
        Assert.All(meeting.MeetingAgenda, i => Assert.False(i.isCompleted));
        // Both SetAgenda calls are counted, so each call raises OnChange exactly once.
        Assert.Equal(2, changes);
    }
}
