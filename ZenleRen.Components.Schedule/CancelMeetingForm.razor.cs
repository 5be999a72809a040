/*
 * Backs a dialog that asks for a cancellation reason. formmodel holds what the user enters, and
 * submitting hands its Reason back through DialogService.Close, so whoever opened the dialog
 * receives that string as the result. Cancel closes the dialog without a result.
 */
using ZenleRen365.Shared;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Radzen;
using Radzen.Blazor;

namespace ZenleRen.Components.Schedule
{
    public partial class CancelMeetingForm
    {
        [Inject]
        private ZenleRenUser thisUser { get; set; }

        [Inject]
        private DialogService _dialogService { get; set; }

        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject]
        private GraphServiceClient _graph { get; set; }

        public Cancelmodel formmodel { get; set; } = new Cancelmodel();

        public string model { get; set; }
        /// <summary>
        /// Closing with no argument gives the opener no result, unlike OnSubmit, which returns the
        /// reason.
        /// </summary>
        public void Cancel()
        {
            _dialogService.Close();
        }
        public void OnSubmit()
        {
            // Close the dialog and pass the cancellation reason to the caller.
            model = formmodel.Reason;
            _dialogService.Close(model);
        }

    }
    /// <summary>
    /// Reason stays null until the form sets it, so submitting with nothing entered passes null
    /// back.
    /// </summary>
    public class Cancelmodel
    {
        public string Reason { get; set; }
    }
 }
