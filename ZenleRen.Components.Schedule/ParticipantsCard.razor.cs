/*
 * Shows a card listing the organizer and attendees of a shared meeting object, with their response
 * colours, and lets the user add or remove attendees. The component subscribes to the meeting's
 * change event when it initializes and unsubscribes in Dispose, re-rendering whenever the meeting
 * reports a change. Adding goes through a dialog and then reloads the meeting from Microsoft
 * Graph. Removing reads the live event from Graph, patches its attendee list without the chosen
 * address, and then drops the matching entry from the local list. A loading flag replaces the
 * card's content while a removal is in progress.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Me.Events.Item;
using Microsoft.Extensions.Localization;

using Radzen;
using Radzen.Blazor;

using ZenleRen365.Shared;
using Microsoft.Extensions.Logging;

namespace ZenleRen.Components.Schedule
{

    public class ParticipantsCard : ComponentBase, IDisposable
    {
        [Inject] private ILogger<ParticipantsCard> _SysLogger { get; set; } = null!;
        [Inject] private ZenleRenUser thisUser { get; set; } = null!;
        [Inject] private DialogService _dialogService { get; set; } = null!;
        [Inject] private IStringLocalizer<ZenleRen365.Shared.zenleRen365Strings> Loc { get; set; } = null!;
        [Inject] private Microsoft.Graph.GraphServiceClient _graph { get; set; } = null!;
        [Inject] private NotificationService _notification { get; set; } = null!;

        /// <summary>
        /// Not a parameter. It starts true, so the card opens expanded, and the expand icons in
        /// both header variants flip it through ExpandCard.
        /// </summary>
        public bool Expanded { get; set; } = true;
        [Parameter]
        public IMeeting runningMeeting { get; set; }
        [Parameter]
        public EventCallback ParticipantAdded { get; set; }

        [Parameter]
        public bool GuestMode { get; set; } = false;

        /// <summary>
        /// While true, RenderCardContent emits only the loading paragraph. RemoveAttendee sets it
        /// before the Graph calls and clears it after them.
        /// </summary>
        public bool loading { get; set; } = false;

        protected override void OnInitialized()
        {
            // Paired with the unsubscribe in Dispose. Without that, the meeting object would keep
            // calling into a disposed component.
            runningMeeting.OnChange += RunningMeeting_OnChange;
        }

        /// <summary>
        /// The change event can be raised off the renderer's context, so StateHasChanged is
        /// dispatched through InvokeAsync rather than called directly.
        /// </summary>
        private async void RunningMeeting_OnChange()
        {
            _SysLogger.LogDebug("The running meeting has changed says participants card");

            await InvokeAsync(() =>
            {
                StateHasChanged();
            });

        }

        private void ExpandCard()
        {
            Expanded = !Expanded;

        }

        /// <summary>
        /// Passes both the meeting id and the meeting object to the dialog.
        /// </summary>
        private async Task OnClickAdd() {

            _SysLogger.LogDebug("Adding Attendee to meeting");
            //open dialog box

            AddParticipant.Model result = await _dialogService.OpenAsync<AddParticipant>(Loc["AddParticipant"],
                                   new Dictionary<string, object>() { { "MeetingId", runningMeeting.meetingId }, { "runningMeeting", runningMeeting } } );


            // A null result means the dialog was closed without adding anyone, and then nothing is
            // reloaded.
            if (result != null)
            {
                //need to refresh the meeting to get the new attendee.
                await runningMeeting.ReloadAsync(_graph);

                // Raised after the reload, so a parent handling it sees the meeting with the new
                // attendee.
                await ParticipantAdded.InvokeAsync();

                StateHasChanged();
            }


        }

        private async Task RemoveAttendee(MeetingAttendee thisAttendee)
        {
            bool? dialogResult;
            // Confirmation is asked only when the meeting's end is at or before the current UTC
            // time. For a meeting that has not ended, the removal goes ahead without a prompt.
            if (runningMeeting.EndDate <= DateTime.Now.ToUniversalTime())
            {

                dialogResult = await _dialogService.Confirm(Loc["AreYouSure"], $"{Loc["Remove"]} {thisAttendee.Name}? {Loc["PartRemoveWarn"]}", new ConfirmOptions() { OkButtonText = Loc["Yes"], CancelButtonText = Loc["No"] });

            }
            else
            {
                dialogResult = true;
            }

            // A null answer (dialog dismissed) or false leaves the attendee in place.
            if (dialogResult!.HasValue && dialogResult.Value)
            {
                // Rendered immediately so the loading text appears during the Graph round trips.
                loading = true;
                StateHasChanged();

                try
                {
                    //get the live meeting object from graph.
                    Microsoft.Graph.Models.Event live_event = await _graph.Me.Events[runningMeeting.meetingId].GetAsync();


                    //prepare the event object that we will update it with
                    Microsoft.Graph.Models.Event update_event = new Event();

                    // A null attendee list from Graph becomes an empty list, so the lookup and
                    // ToList below do not fail on null.
                    if (live_event.Attendees != null)
                    {
                        update_event.Attendees = live_event.Attendees;
                    }
                    else
                    {
                        update_event.Attendees = new List<Attendee>();
                    }

                    // get the Graph.Attendee object to remove by looking for the
                    // blazor.attendee we clicked on.

                    Microsoft.Graph.Models.Attendee attendeetoremove = update_event.Attendees.Where(a => a.EmailAddress.Address == thisAttendee.Email).FirstOrDefault();

                    //remove the Graph Attendee object from the list
                    List<Microsoft.Graph.Models.Attendee> newattendee = update_event.Attendees.ToList();
                    // Matching is exact string equality on the address. If nothing matched,
                    // attendeetoremove is null, Remove returns false, and the unchanged list is
                    // still sent.
                    newattendee.Remove(attendeetoremove);

                    //replace the running meeting attendee list and the event attendee 
                    update_event.Attendees = newattendee;


                    //Update Graph
                    _SysLogger.LogDebug("Updating Meeting in Graph");
                    // The patch object carries only Attendees, so the attendee list is the only
                    // property sent for update.
                    await _graph.Me.Events[runningMeeting.meetingId].PatchAsync(update_event);

                    _SysLogger.LogDebug($"Done");

                    // The local list is changed once Graph has been updated, so a failed update leaves
                    // the attendee shown.
                    runningMeeting.Attendees.Remove(runningMeeting.Attendees.Where(a => a.Email == thisAttendee.Email).First());

                    runningMeeting.Notify();
                }
                catch (Exception exp)
                {
                    // Catches failures from the Graph read, the patch and the local removal. First
                    // throws when no local attendee has that email. The user sees the exception
                    // message for 3000 ms.
                    _notification.Notify(NotificationSeverity.Error, Loc["ErrorOccurred"], exp.Message, duration: 3000);
                }
                // Reached on both success and failure, so the card always leaves the loading
                // state.
                loading = false;
                StateHasChanged();
            }
        }

        //stop listening for updates
        public void Dispose()
        {
            runningMeeting.OnChange -= RunningMeeting_OnChange;
        }

        /// <summary>
        /// The card body is passed as a RenderFragment, so RenderCardContent runs each time the
        /// card renders its child content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderCardContent);
            builder.CloseComponent();
        }

        private void RenderCardContent(RenderTreeBuilder builder)
        {
            // Returns early, so no header, organizer or attendee rows exist while loading.
            if (loading)
            {
                builder.OpenElement(2, "p");
                builder.AddContent(3, Loc["Loading"].Value);
                builder.CloseElement();
                return;
            }

            // Uses its own sequence numbers (74–81), so the diff treats the collapsed header as
            // different content from the expanded one.
            if (!Expanded)
            {
                builder.OpenElement(74, "h3");
                builder.AddMarkupContent(75, "<span>Participants</span>");
                builder.OpenElement(76, "span");
                builder.AddAttribute(77, "style", "float:right;");
                builder.OpenComponent<RadzenIcon>(78);
                builder.AddAttribute(79, "Icon", "expand_less");
                builder.AddAttribute(80, "Style", "cursor:pointer;");
                builder.AddAttribute(81, "onclick", (Action)ExpandCard);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // header with add and collapse buttons
            builder.OpenElement(4, "h3");
            builder.OpenElement(5, "span");
            builder.AddContent(6, Loc["Participants"].Value);
            builder.CloseElement();
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "style", "float:right;");
            // Guests get no add icon. The collapse icon and the per-attendee remove icons are
            // still rendered.
            if (!GuestMode)
            {
                builder.OpenComponent<RadzenIcon>(9);
                builder.AddAttribute(10, "Icon", "add");
                builder.AddAttribute(11, "onclick", (Func<Task>)OnClickAdd);
                builder.AddAttribute(12, "Style", "cursor:pointer;");
                builder.CloseComponent();
            }
            builder.OpenComponent<RadzenIcon>(13);
            builder.AddAttribute(14, "Icon", "expand_more");
            builder.AddAttribute(15, "onclick", (Action)ExpandCard);
            builder.AddAttribute(16, "Style", "cursor:pointer;");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // organizer row
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "row");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-12 text-truncate");
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "style", "display:flex; align-items:center;");
            // With no organizer, the row is still emitted as an empty paragraph.
            if (runningMeeting.Organizer != null)
            {
                builder.OpenComponent<RadzenIcon>(24);
                builder.AddAttribute(25, "Icon", "circle");
                builder.AddAttribute(26, "Style", "color:green;");
                builder.CloseComponent();
                builder.AddContent(27, $"{runningMeeting.Organizer.EmailAddress.Address} - {Loc["Organizer"]}");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // one row per attendee
            foreach (MeetingAttendee participant in runningMeeting.Attendees)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "row");
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "col-12 text-truncate");
                builder.OpenElement(32, "p");
                builder.AddAttribute(33, "style", "display:flex; align-items:center;");

                builder.OpenComponent<RadzenIcon>(34);
                builder.AddAttribute(35, "Icon", "close");
                builder.AddAttribute(36, "Style", "color:black;cursor:pointer;");
                // The foreach variable is fresh per iteration in C#, so each remove icon's lambda
                // removes its own attendee.
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => RemoveAttendee(participant)));
                builder.CloseComponent();

                builder.OpenComponent<RadzenIcon>(38);
                builder.AddAttribute(39, "Icon", "circle");
                // The colour comes from PresenceColor. The text after the address shows the same
                // raw presence string.
                builder.AddAttribute(40, "Style", $"color:{PresenceColor(participant.Presence)};");
                builder.CloseComponent();

                builder.AddContent(41, participant.Email + " - " + participant.Presence);

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Maps an exact, case-sensitive response name to a CSS colour. For example,
        /// "TentativelyAccepted" gives yellow, and null or any unlisted value falls through to
        /// lightgray.
        /// </summary>
        private static string PresenceColor(string presence)
        {
            switch (presence)
            {
                case "None":
                    return "gray";
                case "Accepted":
                    return "green";
                case "TentativelyAccepted":
                    return "yellow";
                case "Declined":
                    return "red";
                default:
                    return "lightgray";
            }
        }
    }
}
