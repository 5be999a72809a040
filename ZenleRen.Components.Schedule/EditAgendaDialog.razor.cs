/*
 * Lets the user edit a meeting's agenda in a dialog. OnInitialized copies each agenda item into an
 * editable row with a one-based index and its length in minutes, and rows can then be added or
 * deleted. SaveClicked turns the rows back into an Agenda whose items store a percentage of the
 * meeting's length, sets it on the meeting and calls Notify before closing. runningMeeting must be
 * supplied as a parameter before the component initializes.
 */
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Radzen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ZenleRen.Components.Schedule
{
    public partial class EditAgendaDialog
    {
        [Inject]
        private ZenleRenUser thisUser { get; set; }

        [Inject]
        private DialogService _dialogService { get; set; }

        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        public List<mtgEditAgenda> agenda { get; set; } = new List<mtgEditAgenda>();


        [Inject]
        private GraphServiceClient _graph { get; set; }

        [Parameter]
        public IMeeting runningMeeting { get; set; }

       

        /// <summary>
        /// Holds the meeting's length in minutes after initialization, and SaveClicked divides by
        /// it.
        /// </summary>
        public double totalduration;
        public int items;

        protected override void OnInitialized()
        {
            totalduration = 0;
            
            foreach (var item in runningMeeting.MeetingAgenda)
            {
                // If the list holds the same item twice, IndexOf returns the first position, so
                // both rows get that index.
                agenda.Add (new mtgEditAgenda() { Index=(runningMeeting.MeetingAgenda.IndexOf(item) + 1).ToString(),Item=item.Title,Duration=item.Duration.TotalMinutes});
                totalduration += item.Duration.TotalMinutes; 
            }
            items = runningMeeting.MeetingAgenda.Count;
            var ts = runningMeeting.EndDate - runningMeeting.StartDate;
            // The meeting's span replaces the summed item minutes, so percentages are of the whole
            // meeting: a 15-minute item in a 60-minute meeting saves as 25.
            totalduration = ts.TotalMinutes;
            

        }

        private void addClicked()
        {
            // Deleting rows never lowers items, so with 3 rows, deleting one and adding one gives
            // the new row index "4".
            agenda.Add(new mtgEditAgenda() { Index=(items+1).ToString(), Item="", Duration=0 });
            items += 1;
         }

        private void CancelClicked()
        {
            _dialogService.Close();
        }

        private void delitem(mtgEditAgenda thisItem)
        {
            agenda.Remove(thisItem);
            StateHasChanged();
        }

        private void SaveClicked()
        {
            Agenda newAgenda = new Agenda();
            newAgenda.Items=new List<AgendaItem>();
            // Rows are saved in numeric Index order; an Index that doesn't parse sorts last, and
            // ties keep their list order.
            foreach (mtgEditAgenda a in agenda.OrderBy(a=>int.TryParse(a.Index, out int n) ? n : int.MaxValue))
            {
                // When start equals end, totalduration is 0, the division gives NaN or infinity,
                // and Convert.ToDecimal throws OverflowException.
                newAgenda.Items.Add(new AgendaItem() { Title=a.Item,Percentage=Convert.ToDecimal(a.Duration/totalduration*100)});
            }
            runningMeeting.SetAgenda(newAgenda);
            runningMeeting.Notify();
            _dialogService.Close();
        }
    }

    /// <summary>
    /// One editable agenda row. Index is kept as text, and Duration is in minutes.
    /// </summary>
    public class mtgEditAgenda
    {
        public string Index { get; set; }
        public string Item { get; set; }
        public double Duration { get; set; }
    }
}
