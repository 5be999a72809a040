/*
 * Shows a card with a day-view scheduler of appointments built from the events returned by
 * ScheduleFunctions for the Graph client. On initialization it converts each event and its
 * attendees into app appointment objects and reloads the scheduler once its reference has been
 * captured. Selecting a slot opens an add dialog prefilled with a one-hour range and appends the
 * returned appointment locally. The header's add button opens the same dialog and then refetches
 * everything. Selecting an appointment navigates to its meeting page, and appointments the user's
 * IsInternal check rejects are drawn purple.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using Microsoft.Graph.Models;

using Radzen;
using Radzen.Blazor;

using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{


    public class ScheduleCard : ComponentBase
    {
        [Inject]
        private ZenleRen365.Shared.ZenleRenUser thisUser { get; set; } = null!;


        /// <summary>
        /// Assigned by the component reference capture in RenderCardContent, so it is null until
        /// the scheduler has rendered once.
        /// </summary>
        private RadzenScheduler<ZenleRenAppointment> scheduler = null!;

        [Inject] private DialogService _dialogService { get; set; } = null!;
        /// <summary>
        /// Both the Graph client and this DialogService come from the parent. OnSlotSelect uses the
        /// parameter, while OnAddAppointmentClick uses the injected _dialogService.
        /// </summary>
        [Parameter] public Microsoft.Graph.GraphServiceClient _graph { get; set; } = null!;
        [Parameter] public DialogService DialogService { get; set; } = null!;


        [Inject] private IStringLocalizer<ZenleRen365.Shared.zenleRen365Strings> Loc { get; set; } = null!;
        [Inject] private ZenleRenUser _thisUser { get; set; } = null!;

        /// <summary>
        /// Passed as the scheduler's Data. LoadCalendar replaces it with a new list, while
        /// OnSlotSelect appends to the current one.
        /// </summary>
        IList<ZenleRenAppointment> appointments = new List<ZenleRenAppointment>();


        protected override async Task OnInitializedAsync()
        {

            //get this weeks schedule

            await LoadCalendar();


        }

        [Inject] private NavigationManager _navman { get; set; } = null!;

        private async Task LoadCalendar()
        {
            // A fresh list each time, so a reload never duplicates earlier appointments.
            appointments = new List<ZenleRenAppointment>();

            ScheduleFunctions functions = new ScheduleFunctions();

            var events = await functions.GetNextWeeksEvents(_graph);

            foreach (Microsoft.Graph.Models.Event e in events)
            {

                // DateTime.Parse on a string without an offset yields an unspecified kind, which
                // ToLocalTime treats as UTC. A value of 09:00 shows as 11:00 on a machine at
                // UTC+2.
                ZenleRenAppointment tempappt = new ZenleRenAppointment()
                {
                    Start = DateTime.Parse(e.Start.DateTime).ToLocalTime(),
                    End = DateTime.Parse(e.End.DateTime).ToLocalTime(),
                    Title = e.Subject,
                    Location = e.Location.DisplayName,
                    Details = e.Body.Content,
                    iD = e.Id,
                };
                tempappt.AttendeeList = new List<ZenleRenAttendee>();

                // Each attendee keeps only the name and address of its EmailAddress.
                foreach (Microsoft.Graph.Models.Attendee att in e.Attendees)
                {
                    ZenleRenAttendee attendee = new ZenleRenAttendee()
                    {
                        DisplayName = att.EmailAddress!.Name,
                        Email = att.EmailAddress.Address
                    };
                    tempappt.AttendeeList.Add(attendee);
                }
                appointments.Add(tempappt);
            }


            // The scheduler field is only set once the reference capture below has run during
            // rendering; until then, that first render shows the new list itself.
            if (scheduler != null)
            {
                await scheduler.Reload();
            }
        }


        /// <summary>
        /// The end is fixed at one hour after the selected start, so picking 14:00 prefills
        /// 14:00–15:00.
        /// </summary>
        private async Task OnSlotSelect(SchedulerSlotSelectEventArgs args)
        {
            // The dialog result is taken as an appointment. The dialog closes with null when
            // cancelled, and nothing is added.
            ZenleRenAppointment outcome = await DialogService.OpenAsync<AddAppointmentPage>(Loc["AddMeeting"],
                new Dictionary<string, object> { { "Start", args.Start }, { "End", args.Start.AddHours(1) } } );

            if (outcome != null)
            {
                appointments.Add(outcome);
                // Only the local list changes here. Nothing is refetched from Graph, unlike the
                // header add button.
                await scheduler.Reload();
            }

        }

        private Task OnAppointmentSelect(SchedulerAppointmentSelectEventArgs<ZenleRenAppointment> args)
        {
            // Uses the Graph event id stored on the appointment as the route segment.
            _navman.NavigateTo($"/meeting/{args.Data.iD}");
            return Task.CompletedTask;
        }

        private void OnAppointmentRender(SchedulerAppointmentRenderEventArgs<ZenleRenAppointment> args)
        {


            // Any appointment for which IsInternal returns false with the user's email gets a
            // purple background. The others keep the scheduler's default style.
            if (!args.Data.IsInternal(_thisUser.Email))
            {
                args.Attributes["style"] = "background: purple";
            }
        }

        /// <summary>
        /// The dialog result is ignored. After the dialog closes, the whole calendar is fetched
        /// again, whether or not anything was added.
        /// </summary>
        private async Task OnAddAppointmentClick()
        {
            await _dialogService.OpenAsync<AddAppointmentPage>(Loc["AddMeeting"],
                new Dictionary<string, object> { { "Start", DateTime.Now }, { "End", DateTime.Now.AddHours(1) } });
            await LoadCalendar();
        }



        private void OpenSchedule()
        {
            _navman.NavigateTo("/Scheduler");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderCardContent);
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\n");
            // Hides the scheduler's view-switch buttons with a global style rule. With only one
            // view, they would offer no choice.
            builder.AddMarkupContent(31, "<style>\n    div.rz-scheduler-nav-views{\n        visibility: hidden;\n    }\n</style>");
        }

        private void RenderCardContent(RenderTreeBuilder builder)
        {
            // header with add and open-scheduler buttons
            builder.OpenElement(2, "h2");
            builder.OpenElement(3, "span");
            builder.AddContent(4, Loc["Schedule"].Value);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "style", "float:right;");
            builder.OpenComponent<RadzenIcon>(7);
            builder.AddAttribute(8, "Icon", "add");
            builder.AddAttribute(9, "onclick", (Func<Task>)OnAddAppointmentClick);
            builder.AddAttribute(10, "Style", "cursor:pointer;");
            builder.CloseComponent();
            builder.OpenComponent<RadzenIcon>(11);
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => OpenSchedule()));
            builder.AddAttribute(13, "Icon", "event");
            builder.AddAttribute(14, "Style", "cursor:pointer;");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // day view of the coming appointments
            builder.OpenComponent<RadzenScheduler<ZenleRenAppointment>>(16);
            builder.AddAttribute(17, "style", "height: 400px;");
            builder.AddAttribute(18, "Data", appointments);
            builder.AddAttribute(19, "StartProperty", "Start");
            builder.AddAttribute(20, "EndProperty", "End");
            builder.AddAttribute(21, "TextProperty", "Title");
            // Index 0 selects the single RadzenDayView declared in the child content.
            builder.AddAttribute(22, "SelectedIndex", 0);
            builder.AddAttribute(23, "TodayText", Loc["TODAY"].Value);
            builder.AddAttribute(24, "SlotSelect", EventCallback.Factory.Create<SchedulerSlotSelectEventArgs>(this, OnSlotSelect));
            builder.AddAttribute(25, "AppointmentSelect", EventCallback.Factory.Create<SchedulerAppointmentSelectEventArgs<ZenleRenAppointment>>(this, OnAppointmentSelect));
            builder.AddAttribute(26, "AppointmentRender", (Action<SchedulerAppointmentRenderEventArgs<ZenleRenAppointment>>)OnAppointmentRender);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(views =>
            {
                views.OpenComponent<RadzenDayView>(28);
                views.CloseComponent();
            }));
            // Gives LoadCalendar and OnSlotSelect a handle for calling Reload after the
            // appointment list changes.
            builder.AddComponentReferenceCapture(29, value => scheduler = (RadzenScheduler<ZenleRenAppointment>)value);
            builder.CloseComponent();
        }
    }
}
