/*
 * Shows a Radzen scheduler with day, week and month views, filled with calendar events read
 * through a Microsoft Graph client. When the scheduler asks for a date range, LoadData fetches the
 * events for it and maps each one, with its attendees, into a ZenleRenAppointment, replacing the
 * bound list. Selecting an empty slot opens an add-meeting dialog, and a returned appointment is
 * appended locally before the scheduler reloads. Selecting an existing appointment navigates to
 * its meeting page by id. OnInitializedAsync populates the injected user from the Graph client,
 * because OnAppointmentRender reads that user's Email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule;

public class MainSchedule : ComponentBase{
    
    [Inject]
    ILogger<MainSchedule> _SysLogger{get;set;}

    [Inject]
    ZenleRenUser thisUser{get;set;}

    [Inject]
    DialogService _dialogService{get;set;}

    [Inject]
    IStringLocalizer<zenleRen365Strings> Loc{get;set;}

        [Inject]
    ZenleRenUser _thisUser{get;set;}

    [Inject]
    NavigationManager _navman{get;set;}

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it is only available after the first
    /// render.
    /// </summary>
    RadzenScheduler<ZenleRenAppointment> scheduler;

    /// <summary>
    /// Bound to the scheduler's Data; updates replace the whole sequence instead of changing it in
    /// place.
    /// </summary>
    IEnumerable<ZenleRenAppointment> appointments = new List<ZenleRenAppointment>();

    [Parameter]
    public Microsoft.Graph.GraphServiceClient _graph{get;set;}

    [Parameter]
    public DialogService dialogService{get;set;}

    DateTime startDate{get;set;}

    protected override async Task OnInitializedAsync(){
        await _thisUser.PopulateAsync(_graph);
    }

    async Task OnSlotSelect(SchedulerSlotSelectEventArgs args)
    {
        _SysLogger.LogDebug($"Start Time: {args.Start.ToLocalTime()}");

        // A slot exactly one day long, from midnight to the next midnight, gets its start moved to
        // 08:00 on that date; shorter slots keep their own start.
        if(args.End- args.Start== TimeSpan.FromDays(1) )
        {
            args.Start = new DateTime(args.Start.Year,args.Start.Month,args.Start.Day,8,0,0);
        }

         _SysLogger.LogDebug($"Start Time: {args.Start.ToLocalTime()}");
        // The dialog gets the start in local time and an end one hour after it, whatever the
        // slot's own end was. Only a non-null result is stored.
        ZenleRenAppointment appointmentUpdateResult = await dialogService.OpenAsync<AddAppointmentPage>(Loc["AddMeeting"],
                new Dictionary<string, object> { { "Start", args.Start.ToLocalTime() }, { "End", args.Start.ToLocalTime().AddHours(1) } });

        
        if (appointmentUpdateResult != null)
        {
            // Append builds a new sequence and ToList materializes it. The added item exists only
            // locally, and the next LoadData replaces the whole list with whatever Graph returns.
            appointments = appointments.Append(appointmentUpdateResult).ToList();

            await scheduler.Reload();
        }
    }
 
    void OnAppointmentSelect(SchedulerAppointmentSelectEventArgs<ZenleRenAppointment> args)
    {
        // Uses the Graph event Id that LoadData stored in iD as the route segment.
        _navman.NavigateTo($"/Meeting/{args.Data.iD}");
    }

        void OnAppointmentRender(SchedulerAppointmentRenderEventArgs<ZenleRenAppointment> args)
    {
        // Appointments that IsInternal rejects for the current user's email get a purple
        // background; all others keep the default style.
        if(!args.Data.IsInternal(_thisUser.Email))
        {
            args.Attributes["style"] = "background: purple";
        }
    }

   async Task LoadData(SchedulerLoadDataEventArgs args)
    {
        _SysLogger.LogDebug("Into LoadData");
        ScheduleFunctions functions= new ScheduleFunctions();

        List<ZenleRenAppointment> Updateappointments = new List<ZenleRenAppointment>();

        // args.Start and args.End are the range the scheduler is currently showing.
        var GraphResponse = await functions.GetForwardEvents(_graph,args.Start,args.End);

        foreach(var Item in GraphResponse)
        {
            // Graph gives times as strings. DateTime.Parse yields an unspecified kind unless the
            // string carries an offset, and ToLocalTime treats an unspecified time as UTC.
            var appointment = new ZenleRenAppointment{
                Start=DateTime.Parse(Item.Start.DateTime).ToLocalTime(),
                End=DateTime.Parse(Item.End.DateTime).ToLocalTime(),
                Title=Item.Subject,
                Location=Item.Location.DisplayName,
                Details=Item.Body.Content,
                iD=Item.Id
            };
            
            appointment.AttendeeList = new List<ZenleRenAttendee>();
            foreach(var Attendee in Item.Attendees)
            {
                var ThisAttendee = new ZenleRenAttendee{
                    DisplayName=Attendee.EmailAddress.Name,
                    Email=Attendee.EmailAddress.Address
                };

                appointment.AttendeeList.Add(ThisAttendee);
            }

            Updateappointments.Add(appointment);
        }

        // The list is swapped in only after the loop finishes, so the scheduler never sees a
        // half-filled list.
        appointments = Updateappointments;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12");
        builder.OpenElement(4, "h2");
        builder.AddContent(5, (string)Loc["Schedule"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-12");
        builder.OpenComponent<RadzenScheduler<ZenleRenAppointment>>(11);
        builder.AddAttribute(12, "style", "height: 700px;");
        builder.AddAttribute(13, "Data", appointments);
        builder.AddAttribute(14, "StartProperty", "Start");
        builder.AddAttribute(15, "EndProperty", "End");
        builder.AddAttribute(16, "TextProperty", "Title");
        builder.AddAttribute(17, "SlotSelect", EventCallback.Factory.Create<SchedulerSlotSelectEventArgs>(this, OnSlotSelect));
        builder.AddAttribute(18, "AppointmentSelect", EventCallback.Factory.Create<SchedulerAppointmentSelectEventArgs<ZenleRenAppointment>>(this, OnAppointmentSelect));
        builder.AddAttribute(19, "AppointmentRender", new Action<SchedulerAppointmentRenderEventArgs<ZenleRenAppointment>>(OnAppointmentRender));
        builder.AddAttribute(20, "LoadData", EventCallback.Factory.Create<SchedulerLoadDataEventArgs>(this, LoadData));
        builder.AddAttribute(21, "TodayText", (string)Loc["TODAY"]);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(views =>
        {
            views.OpenComponent<RadzenDayView>(23);
            views.AddAttribute(24, "Text", (string)Loc["Day"]);
            views.CloseComponent();
            views.OpenComponent<RadzenWeekView>(26);
            views.AddAttribute(27, "Text", (string)Loc["Week"]);
            views.CloseComponent();
            views.OpenComponent<RadzenMonthView>(29);
            views.AddAttribute(30, "Text", (string)Loc["Month"]);
            views.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(31, value => scheduler = (RadzenScheduler<ZenleRenAppointment>)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
