/*
 * Renders a Radzen card that lists the agenda of the meeting passed in as runningMeeting, and lets
 * a non-guest user replace, edit, clear and step through its items. The card switches between an
 * expanded view, built by the header, list and navigation helpers, and a collapsed header with
 * only an expand icon. All agenda state lives on runningMeeting. CurrentAgendaItem is a 1-based
 * position, and the value Count + 1 means every item is finished. NextItem and PreviousItem move
 * that position and keep each item's isCompleted and status flags in step with it. Both dialogs
 * receive the same runningMeeting object under the key "runningMeeting".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;

namespace ZenleRen.Components.Schedule;
public class MeetingAgendaCard : ComponentBase
{
    [Inject]
    ILogger<MeetingAgendaCard> _SysLogger { get; set; } = default!;
    /// <summary>
    /// Supplies the email recorded as the author of the note that NextItem adds when an item
    /// starts.
    /// </summary>
    [Inject]
    ZenleRenUser thisUser { get; set; } = default!;
    [Inject]
    DialogService _dialogService { get; set; } = default!;

    [Inject]
    IStringLocalizer<zenleRen365Strings> Loc { get; set; } = default!;

    [Parameter]
    public DateTime StartTime { get; set; }
    [Parameter]
    public bool GuestMode { get; set; } = false;
    [Parameter]

    public DateTime EndTime { get; set; }
    [Parameter]
    public IMeeting? runningMeeting { get; set; }
    [Parameter] 
    public EventCallback<Agenda> AgendaChosen { get; set; }
    
    Agenda? chosenAgenda { get; set; }
    /// <summary>
    /// Starts true, so the card first renders expanded; ExpandCard flips it on each click.
    /// </summary>
    bool isExpanded { get; set; } = true;
    /// <summary>
    /// Computed once in OnInitialized as the meeting's end minus its start, e.g. 10:00 to 11:30
    /// gives 1:30; later changes to those dates do not update it.
    /// </summary>
    TimeSpan MtgDuration { get; set; } = default!;

    private void ExpandCard()
    {
        isExpanded = !isExpanded;
    }

    [Inject]
    DialogService dialogService { get; set; } = default!;

    /// <summary>
    /// Drops the whole agenda and calls Notify on the meeting; on the next render the list shows
    /// the localized no-agenda text and the edit icon disappears.
    /// </summary>
    public void ClearAgenda()
    {
        runningMeeting!.MeetingAgenda = null;
        runningMeeting.Notify();
    }
    /// <summary>
    /// Waits until the chooser dialog closes; the dialog gets runningMeeting itself, so any agenda
    /// it sets is visible here afterwards.
    /// </summary>
    public async Task OpenAgendaChooser()
    {
        await dialogService.OpenAsync<AgendaChooser>(Loc["ChooseOrCreateAgenda"],
            new Dictionary<string, object>() { { "runningMeeting", runningMeeting! } });

        // Only a non-null agenda after the dialog closes triggers the debug log and Notify;
        // StateHasChanged runs either way so the card re-renders.
        if (runningMeeting!.MeetingAgenda != null)
        {
            _SysLogger.LogDebug($"ChosenAgenda: {runningMeeting.MeetingAgenda.Count}");
            runningMeeting.Notify();
        }
        StateHasChanged();
    }
    protected override void OnInitialized()
    {
        _SysLogger.LogDebug($"Current Agenda Item: {runningMeeting!.CurrentAgendaItem}");
        // Both lines dereference runningMeeting, so the parameter must already be non-null at
        // initialization.
        MtgDuration = runningMeeting!.EndDate - runningMeeting.StartDate;
    }

    /// <summary>
    /// Advances CurrentAgendaItem by one. On the last item it only completes that item and moves to
    /// Count + 1, e.g. Count 3 and current 3 completes index 2 and sets current to 4. Otherwise it
    /// completes the current item, marks the following one running and appends a note naming it,
    /// e.g. current 1 completes index 0, sets current to 2 and starts index 1.
    /// </summary>
    void NextItem()
    {
        if(runningMeeting!.CurrentAgendaItem >= runningMeeting!.MeetingAgenda!.Count)
        {
            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].isCompleted 
                = true;
            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].status = AgendaItemStatus.completed;
            runningMeeting.CurrentAgendaItem++;
        }
        else
        {
            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].isCompleted
                = true;
            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].status = AgendaItemStatus.completed;
            runningMeeting.CurrentAgendaItem++;

            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].status = AgendaItemStatus.running;
            // The note text is the localized StartedAgendaItem string followed by the new item's
            // title, stamped with local time; AdditionalNotes must be non-null here.
            runningMeeting.AdditionalNotes!.Add(new MeetingNotesItem() { User = thisUser.Email!, Contents = $"{Loc["StartedAgendaItem"]} {runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].Title}", DateRaised = DateTime.Now });
        }
    }
    /// <summary>
    /// Steps CurrentAgendaItem back by one and reverses NextItem. From the past-the-end position
    /// Count + 1 it only reopens the last item as running. Otherwise the current item returns to
    /// NotStarted and the previous one runs again, e.g. current 3 resets index 2, sets current to 2
    /// and reruns index 1. The navigation offers this only above position 1, so the index never
    /// drops below 0.
    /// </summary>
    void PreviousItem()
    {
        _SysLogger.LogDebug($"Moving Backwards from {runningMeeting!.CurrentAgendaItem}");
        if(runningMeeting!.CurrentAgendaItem == runningMeeting!.MeetingAgenda!.Count + 1)
        {
            runningMeeting.CurrentAgendaItem--;
            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].isCompleted = false;
            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].status = AgendaItemStatus.running;
        }
        else
        {
            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].isCompleted = false;
            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].status = AgendaItemStatus.NotStarted;
            runningMeeting.CurrentAgendaItem--;
            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].isCompleted
                = false;
            runningMeeting.MeetingAgenda[runningMeeting.CurrentAgendaItem - 1].status = AgendaItemStatus.running;
        }
    }

    /// <summary>
    /// Opens the edit dialog with the shared runningMeeting; nothing here re-renders or notifies
    /// after it closes.
    /// </summary>
    async void EditAgendaClicked()
    {
        await dialogService.OpenAsync<EditAgendaDialog>(Loc["EditAgenda"],
            new Dictionary<string, object>() { { "runningMeeting", runningMeeting! } });

    }

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor can diff renders. The expanded
    /// branch and its helpers use 0 to 89, and the collapsed branch uses 90 to 99.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (isExpanded)
        {
            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                RenderExpandedHeader(card);
                RenderAgendaList(card);
                RenderNavigation(card);
            }));
            builder.CloseComponent();
        }
        else
        {
            // The collapsed card shows a fixed Agenda title and an expand_less icon that reopens
            // the card through ExpandCard.
            builder.OpenComponent<RadzenCard>(90);
            builder.AddAttribute(91, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(92, "h3");
                card.AddMarkupContent(93, "<span>Agenda</span>");
                card.OpenElement(94, "span");
                card.AddAttribute(95, "style", "float:right;");
                AddIcon(card, 96, "expand_less", EventCallback.Factory.Create<MouseEventArgs>(this, ExpandCard));
                card.CloseElement();
                card.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    void RenderExpandedHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "h3");
        builder.OpenElement(3, "span");
        builder.AddContent(4, Loc["Agenda"].Value);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "style", "float:right;");
        // Guests get no edit, delete or add icons; each icon takes four sequence numbers, hence
        // the steps 7, 11, 16 and 20.
        if (!GuestMode)
        {
            // Editing is offered only when an agenda exists, while delete and add are always
            // shown.
            if (runningMeeting!.MeetingAgenda != null)
            {
                AddIcon(builder, 7, "edit", EventCallback.Factory.Create<MouseEventArgs>(this, EditAgendaClicked));
            }
            AddIcon(builder, 11, "delete", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAgenda));
            builder.AddMarkupContent(15, " ");
            AddIcon(builder, 16, "add", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAgendaChooser));
        }
        AddIcon(builder, 20, "expand_more", EventCallback.Factory.Create<MouseEventArgs>(this, ExpandCard));
        builder.CloseElement();
        builder.CloseElement();
    }

    void RenderAgendaList(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(24, " ");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "row");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "col-12");
        builder.AddAttribute(29, "style", "max-height:300px;overflow-y:scroll;");
        if (runningMeeting!.MeetingAgenda == null)
        {
            builder.OpenElement(30, "p");
            builder.AddContent(31, Loc["NoAgendaDefined"].Value);
            builder.CloseElement();
        }
        else
        {
            foreach (MeetingAgendaItems item in runningMeeting.MeetingAgenda)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "row");
                // Each item's row takes its look from its status: completed is grey, overrun is
                // red, not started has no style and running is a full-width green progress bar.
                // Any other status leaves the row empty.
                switch (item.status)
                {
                    case AgendaItemStatus.completed:
                        // AddAgendaItem consumes eight sequence numbers from its start, so the
                        // cases start at 34, 42 and 50 to avoid overlap.
                        AddAgendaItem(builder, 34, item, "color:gray;");
                        break;
                    case AgendaItemStatus.overrun:
                        AddAgendaItem(builder, 42, item, "color:red;");
                        break;
                    case AgendaItemStatus.NotStarted:
                        AddAgendaItem(builder, 50, item, null);
                        break;
                    case AgendaItemStatus.running:
                        builder.OpenElement(58, "div");
                        builder.AddAttribute(59, "class", "col-12 text-wrap");
                        builder.OpenElement(60, "div");
                        builder.AddAttribute(61, "class", "progress-bar bg-success");
                        builder.AddAttribute(62, "role", "progressbar");
                        builder.AddAttribute(63, "style", "width:100%;color:black;");
                        AddItemText(builder, 64, item);
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    void RenderNavigation(RenderTreeBuilder builder)
    {
        // Navigation appears only for a running meeting viewed by a non-guest.
        if (runningMeeting!.Status != MeetingStatus.Running || GuestMode)
        {
            return;
        }
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "row py-2");
        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "col-6");
        // The back button needs a previous item, which means a position above 1.
        if (runningMeeting.CurrentAgendaItem > 1)
        {
            builder.OpenComponent<RadzenButton>(74);
            builder.AddAttribute(75, "Text", "<");
            builder.AddAttribute<MouseEventArgs>(76, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousItem));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(77, " ");
        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "col-6");
        // The forward button stays on the last item so that item can be completed, which moves the
        // position to Count + 1, where the button disappears.
        if (runningMeeting.MeetingAgenda != null && runningMeeting.CurrentAgendaItem <= runningMeeting.MeetingAgenda.Count)
        {
            builder.OpenComponent<RadzenButton>(80);
            builder.AddAttribute(81, "Text", ">");
            builder.AddAttribute(82, "Style", "float:right;");
            builder.AddAttribute<MouseEventArgs>(83, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, NextItem));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders a clickable RadzenIcon using sequence through sequence + 3.
    /// </summary>
    static void AddIcon(RenderTreeBuilder builder, int sequence, string icon, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenComponent<RadzenIcon>(sequence);
        builder.AddAttribute(sequence + 1, "Icon", icon);
        builder.AddAttribute(sequence + 2, "Style", "cursor:pointer;");
        builder.AddAttribute<MouseEventArgs>(sequence + 3, "onclick", onClick);
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps an item in a full-width column with an optional inline style; the text takes sequence
    /// + 3 through sequence + 7.
    /// </summary>
    static void AddAgendaItem(RenderTreeBuilder builder, int sequence, MeetingAgendaItems item, string? style)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "col-12 text-wrap");
        if (style != null)
        {
            builder.AddAttribute(sequence + 2, "style", style);
        }
        AddItemText(builder, sequence + 3, item);
        builder.CloseElement();
    }

    /// <summary>
    /// Writes the item's Duration as hours:minutes followed by its title. For example, 1 hour 5
    /// minutes with the title "Budget" gives "1:05 - Budget". Minutes are zero-padded to two digits
    /// and hours are not.
    /// </summary>
    static void AddItemText(RenderTreeBuilder builder, int sequence, MeetingAgendaItems item)
    {
        var remaining = item.Duration;
        builder.AddContent(sequence, remaining.Hours);
        builder.AddContent(sequence + 1, ":");
        builder.AddContent(sequence + 2, remaining.Minutes.ToString("D2"));
        builder.AddContent(sequence + 3, " - ");
        builder.AddContent(sequence + 4, item.Title);
    }
}
