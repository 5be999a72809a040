using Microsoft.AspNetCore.Components;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;
using System.Timers;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Timer = System.Threading.Timer;

namespace ZenleRen.Components.Schedule;
public partial class MeetingTimer : ComponentBase, IDisposable
{
    /// <summary>
    ///  The time which the meeting started.
    /// </summary>
    [Parameter] public DateTime StartTime { get; set; }

    /// <summary>
    ///  The time which the meetings was planned to end.
    /// </summary>

    [Parameter] public DateTime EndTime { get; set; }

    /// <summary>
    ///  Called when the timer starts.
    /// </summary>
    [Parameter] public EventCallback<DateTime> Started { get; set; }

    /// <summary>
    ///  Called when the timer pauses.
    /// </summary>
    [Parameter] public EventCallback<TimeSpan> Paused { get; set; }

    /// <summary>
    ///  Called when the timer ends.
    /// </summary>
    [Parameter] public EventCallback<TimeSpan> Ended { get; set; }

    /// <summary>
    ///  If the timer is shown without the play, pause and stop controls.
    /// </summary>
    [Parameter] public bool GuestMode { get; set; } = false;

    /// <summary>
    ///  Called on every countdown tick with the calculated time.
    /// </summary>
    [Parameter] public EventCallback<TimeSpan> MeetingClick { get; set; }

    /// <summary>
    ///  Details about the running meeting.
    /// </summary>
    [Parameter] public IMeeting runningMeeting { get; set; }

    /// <summary>
    ///  The last status of the meeting seen by the timer.
    /// </summary>
    private MeetingStatus oldStatus { get; set; }

    /// <summary>
    ///  If the timer is playing.
    /// </summary>
    private bool playing { get; set; } = false;

    /// <summary>
    ///  If the timer is expanded.
    /// </summary>
    private bool expandcard { get; set; } = true;

    // Sets a timer that refreshes the UI once every second to update the countdown timer.
    private System.Threading.Timer? Clocktimer;

    // Hour amount of the timer.
    private double hours = 0;

    // If the timer is paused.
    private bool paused = false;

    // Minute amount of the timer.
    private double minutes = 0;

    // Seconds that is passed in the timer.
    private double seconds = 0;

    // If the stop button has already been clicked once.
    private bool clickreset = false;

    // How much time that have passed.
    private TimeSpan timeTook;
    private System.Timers.Timer? countdown;

    private double minorStep = 0.2;

    // Injects
    [Inject] private ILogger<MeetingTimer> _SysLogger { get; set; }
    [Inject] private ZenleRenUser thisUser { get; set; }
    [Inject] private DialogService _dialogService { get; set; }
    [Inject] IStringLocalizer<zenleRen365Strings> Loc { get; set; }

    /// <summary>
    ///  Sets the timers.
    /// </summary>
    protected override void OnInitialized()
    {
        if (GuestMode)
        {
            // The timer callback runs on a thread-pool thread, so the re-render goes through
            // InvokeAsync rather than calling StateHasChanged directly.
            Clocktimer = new Timer((state) =>
            {
                var now = DateTime.Now;
                // Clock hand values sit on a 0..12 dial. At 14:30:15, hours = 2 + 0.5 = 2.5,
                // minutes = 30*0.2 + 15*12/3600 = 6.05, seconds = 15*0.2 = 3.
                hours = now.Hour % 12 + (now.Minute / 60.0);
                minutes = (now.Minute * minorStep) + (now.Second * 12 / 3600.0);
                seconds = now.Second * minorStep;
                // Guest mode always shows hours and minutes only, whatever the meeting status.
                runningMeeting.RemainingTime = timeTook.ToString(@"hh\:mm");
                InvokeAsync(StateHasChanged);

            }, null, 0, 1000);
            // timeTook starts as StartTime minus EndTime, so it is negative when StartTime is
            // earlier; the markup shows red only when Ticks is positive.
            timeTook = StartTime - EndTime;
        }
        else
        {
            Clocktimer = new Timer((state) =>
            {
                var now = DateTime.Now;
                hours = now.Hour % 12 + (now.Minute / 60.0);
                minutes = (now.Minute * minorStep) + (now.Second * 12 / 3600.0);
                seconds = now.Second * minorStep;
                // Seconds are added to the displayed time only while the meeting is playing.
                if (runningMeeting.Status == MeetingStatus.Running)
                {
                    runningMeeting.RemainingTime = timeTook.ToString(@"hh\:mm\:ss");

                }
                else
                {
                    runningMeeting.RemainingTime = timeTook.ToString(@"hh\:mm");
                }
                InvokeAsync(StateHasChanged);

            }, null, 0, 1000);
            timeTook = StartTime - EndTime;
        }
    }

    /// <summary>
    ///  Starts or stops the countdown timer when the meeting status changes.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        _SysLogger.LogDebug($"Into OnAfterRender with Status {runningMeeting.Status}");
        // Acting only when the status differs from the last one seen keeps each render from
        // starting another countdown timer.
        if (oldStatus != runningMeeting.Status)
        {
            if (runningMeeting.Status == MeetingStatus.Running)
            {
                playing = true;
                // clickPlay and clickPause record the status they set, so no countdown of theirs is
                // replaced here.
                countdown = new System.Timers.Timer(1000);
                countdown.Elapsed += cdtick;
                countdown.Start();
            }
            else
            {
                if (countdown != null)
                {
                    countdown.Dispose();
                }
                playing = false;
            }
            // Recording the status here is what stops the next render from repeating this branch.
            oldStatus = runningMeeting.Status;
        }
    }

    public void Dispose()
    {
        Clocktimer.Dispose();
        countdown?.Dispose();
    }

    private void ExpandCard()
    {
        expandcard = !expandcard;
    }

    private void clickPlay()
    {
        _SysLogger.LogDebug("Play Clicked");
        clickreset = false;
        playing = true;
        // ActualStart is stamped on every play click but a resume, which keeps the real start.
        if (runningMeeting.Status != MeetingStatus.Paused)
        {
            runningMeeting.ActualStart = DateTime.Now;
        }
        countdown = new System.Timers.Timer(1000);
        countdown.Elapsed += cdtick;
        countdown.Start();

        Started.InvokeAsync(DateTime.Now.ToLocalTime());
        // Agenda item numbers start at 1 while MeetingAgenda is indexed from 0, so item 1 maps to
        // index 0.
        if (runningMeeting.CurrentAgendaItem == 0)
        {
            runningMeeting.CurrentAgendaItem = 1;
            if (runningMeeting.MeetingAgenda?.Count > 0)
            {
                runningMeeting.MeetingAgenda[0].status = AgendaItemStatus.running;
            }
        }
        if (runningMeeting.Status == MeetingStatus.Paused && GuestMode)
        {
            paused = !paused;
            Started.InvokeAsync(DateTime.Now.ToLocalTime());
        }
        runningMeeting.Status = MeetingStatus.Running;
        // oldStatus follows the status set here, so OnAfterRender leaves the countdown to this method.
        oldStatus = MeetingStatus.Running;
        paused = false;
    }

    private void clickPause()
    {
        clickreset = false;
        paused = !paused;
        if (runningMeeting.Status != MeetingStatus.Paused)
        {
            // oldStatus follows the status set here, so OnAfterRender leaves the countdown to this method.
            runningMeeting.Status = MeetingStatus.Paused;
            oldStatus = MeetingStatus.Paused;
            Paused.InvokeAsync(timeTook);
            countdown.Dispose();
        }
        else
        {
            runningMeeting.Status = MeetingStatus.Running;
            oldStatus = MeetingStatus.Running;
            Started.InvokeAsync(DateTime.Now.ToLocalTime());
            countdown = new System.Timers.Timer(1000);
            countdown.Elapsed += cdtick;
            countdown.Start();
        }
    }

    private void clickReset()
    {
        // The first stop click marks the meeting Ended and stamps ActualEnd; a second click only
        // raises Ended again and disposes the countdown.
        if (clickreset)
        {
            Ended.InvokeAsync(timeTook);
            playing = false;
            try
            {
                // If disposing throws, the meeting status falls back to NotStarted.
                countdown?.Dispose();
            }
            catch
            {
                runningMeeting.Status = MeetingStatus.NotStarted;
            }
        }
        else
        {
            runningMeeting.ActualEnd = DateTime.Now;
            runningMeeting.Status = MeetingStatus.Ended;
            calculateRemainingtime();
            playing = false;
            Ended.InvokeAsync(timeTook);
            try
            {
                countdown?.Dispose();
            }
            catch
            {
                runningMeeting.Status = MeetingStatus.NotStarted;
            }
            clickreset = true;
        }
    }

    // countdown timer
    private void cdtick(object? statInfo, ElapsedEventArgs e)
    {
        _SysLogger.LogDebug("COUNTDOWNTICK");
        if (!paused)
        {
            // Ticks arrive on a System.Timers thread; while paused they do nothing, though the
            // timer keeps firing.
            calculateRemainingtime();

            MeetingClick.InvokeAsync(timeTook);

            InvokeAsync(StateHasChanged);
        }
    }

    private void calculateRemainingtime()
    {
        _SysLogger.LogDebug($"Calculating with status {runningMeeting.Status}");
        if ((runningMeeting.Status == MeetingStatus.Paused) || (runningMeeting.Status == MeetingStatus.Ended))
        {
            // Paused: timeTook is the planned end minus the actual start; Ended: the time the
            // meeting took, its actual end minus its actual start.
            timeTook = (runningMeeting.Status == MeetingStatus.Ended ? runningMeeting.ActualEnd : runningMeeting.EndDate) - runningMeeting.ActualStart;
        }
        if (runningMeeting.Status == MeetingStatus.Running)
        {
            // Running: timeTook is now minus the planned end, so it is positive only after an
            // overrun, which the markup shows in red.
            timeTook = DateTime.Now - runningMeeting.EndDate;
        }
        if (runningMeeting.Status == MeetingStatus.Running)
        {
            // The "hh" format drops whole days and the custom format has no sign, so a span of
            // -00:05:00 also prints as 00:05:00.
            runningMeeting.RemainingTime = timeTook.ToString(@"hh\:mm\:ss");

        }
        else
        {
            runningMeeting.RemainingTime = timeTook.ToString(@"hh\:mm");
        }

        _SysLogger.LogDebug("Remaining Time: " + runningMeeting.RemainingTime);
    }
}
