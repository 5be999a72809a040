/*
 * Shows a card where a user adds notes to a running meeting, edits or clears the notes text,
 * switches between chat and long-text modes, and minimizes or maximizes the card. It subscribes to
 * the meeting's OnChange event when initialized and unsubscribes on Dispose, re-rendering whenever
 * that event fires. New text goes to runningMeeting.AddNote with the current user's email, and the
 * parent is then told through NotesChanged. Size changes are stored on the meeting and reported
 * through SizeChanged.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using System;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;
using ZenleRen365.Shared;
using Ganss.Xss;


namespace ZenleRen.Components.Schedule
{
    public partial class MeetingNotesCard : ComponentBase, IDisposable
    {
       
        [Inject]
        private ILogger<MeetingNotesCard> _SysLogger { get; set; }
        [Inject]
        private AppConfiguration _config { get; set; }

     


        #region Modal Control

        [Inject]
        private DialogService _dialogService { get; set; }

    

        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject]
        private TooltipService tooltipService { get; set; }


        [Inject]
        private ZenleRenUser thisUser { get; set; }

        [Inject]
        private IHtmlSanitizer HtmlSanitizer { get; set; }




        private string NewText { get; set; } = "";
        private bool small { get; set; } = true;
        private bool expanded { get; set; } = true;
       

        [Parameter]
        public string Notes { get; set; }

        [Parameter]
        public EventCallback<string> NotesChanged { get; set; }

        [Parameter]
        public IMeeting runningMeeting { get; set; }

        [Parameter]
        public bool GuestMode { get; set; }

        [Parameter]
        public EventCallback<bool> SizeChanged { get; set; }


        private bool EditNotes { get; set; }

        protected override void OnInitialized()
        {
            // runningMeeting must already be set when the component initializes; the matching
            // removal in Dispose stops the meeting from calling into a disposed card.
            runningMeeting.OnChange += MeetingUpdated;
        }

        public void Dispose()
        {
            runningMeeting.OnChange -= MeetingUpdated;
        }

        private async void onkeyup(KeyboardEventArgs args)
        {
            // Only Enter submits, and any other key leaves NewText untouched; the parent is then
            // notified with the current Notes value, and the input is cleared and re-rendered.
            if (args.Key == "Enter")
            {
                _SysLogger.LogDebug("Enter Pressed");
                runningMeeting.AddNote(NewText, thisUser.Email);
                await NotesChanged.InvokeAsync(Notes);
                NewText = "";
                StateHasChanged();
            }
        }
      
        private void ExpandCard()
        {
            expanded = !expanded;
        }

        private void MeetingUpdated()
        {
            // Re-renders so that changes made to the meeting elsewhere show up in this card.
            this.StateHasChanged();
        }

        private async void EditNotesClick()
        {
            // Leaving edit mode adds the edited Notes to the meeting and reports them; entering
            // edit mode clears Notes, so editing starts from empty text.
            if (EditNotes)
            {
                runningMeeting.AddNote(Notes, thisUser.Email);
                await NotesChanged.InvokeAsync(Notes);
            } else
            {
                Notes = "";
            }
            EditNotes = !EditNotes;
        }

        private async void DeleteNotesClick()
        {
            // Reports an empty string to the parent only; the meeting's notes are not changed
            // here.
            await NotesChanged.InvokeAsync("");
        }


        private void ChatClicked()
        {
            // The chat or long-text choice lives in the injected configuration object, so anything
            // else reading that object sees the same mode.
            _config.MeetingNotesChatMode = true;
        }

        private void longtextclicked()
        {
            _config.MeetingNotesChatMode = false;
        }

        private async void saveNote()
        {
            _SysLogger.LogDebug("Save Pressed");
            // Repeats the Enter path of onkeyup for a save button.
            runningMeeting.AddNote(NewText, thisUser.Email);
            await NotesChanged.InvokeAsync(Notes);
            NewText = "";
            StateHasChanged();
        }

        private async void Minimize()
        {
            // SizeChanged reports true here and false from Maximize, matching the NotesMinimized
            // value stored on the meeting.
            runningMeeting.NotesMinimized = true;
            StateHasChanged();
            await SizeChanged.InvokeAsync(true);
        }

        private async void Maximize()
        {
            runningMeeting.NotesMinimized = false;
            await SizeChanged.InvokeAsync(false);
            StateHasChanged();
        }

        /// <summary>
        /// Options may be null and the message defaults to an empty string.
        /// </summary>
        void ShowTooltip(ElementReference elementReference, TooltipOptions options = null, string messageToShow = "") =>
        tooltipService.Open(elementReference, messageToShow, options);

        #endregion


    }
}
