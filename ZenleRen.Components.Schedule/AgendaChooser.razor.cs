/*
 * Lets the user pick an agenda for a running meeting, or create one, and applies the choice on
 * Save. On initialization it loads agendas through O365Agendas.Setup with the Graph and HTTP
 * clients and copies their names into the drop-down data. It then clears the loading flag and
 * subscribes StateHasChanged to RunningMeeting.OnChange, and Dispose removes that handler. Picking
 * a name looks up the matching Agenda, and OnSave gives it to the meeting and calls Notify before
 * closing. AddNewAgenda opens an AddAgenda dialog and appends any returned agenda to both lists.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;
using System.Net.Http;
using Microsoft.Extensions.Localization;

namespace ZenleRen.Components.Schedule
{
    public class AgendaChooser : ComponentBase, IDisposable
    {
        [Parameter]
        public IMeeting RunningMeeting { get; set; }

        /// <summary>
        /// Set by OnChange; null until the first pick from the drop-down.
        /// </summary>
        Agenda ChosenAgenda { get; set; }

        /// <summary>
        /// Names only, used as the drop-down data; OnChange maps a name back to its Agenda in
        /// FullAgendaList.
        /// </summary>
        List<string> AgendaList { get; set; }
        O365Agendas FullAgendaList { get; set; }

        [Inject]
        ILogger<AgendaChooser> _SysLogger { get; set; }

        [Inject]
        ZenleRenUser thisUser { get; set; }

        [Inject]
        DialogService _dialogService { get; set; }

        [Inject]
        IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject]
        DialogService dialogService { get; set; }

        [Inject]
        HttpClient _http { get; set; }

        [Inject]
        GraphServiceClient _graph { get; set; }

        /// <summary>
        /// loading stays true until Setup completes, so the progress bar shows in place of the
        /// drop-down.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            FullAgendaList = new O365Agendas();
            await FullAgendaList.Setup(_graph, _http);

            AgendaList = new List<string>();
            foreach (var Agenda in FullAgendaList.Agendas)
            {
                AgendaList.Add(Agenda.Name);
            }

            loading = false;
            // Re-renders this dialog when the meeting changes; Dispose must detach it, or the
            // meeting keeps a reference to this component.
            RunningMeeting.OnChange += StateHasChanged;
        }

        void OnSave()
        {
            // Skips the update when nothing was picked or the agenda has no name; the dialog
            // closes either way, with a null result.
            if (ChosenAgenda != null && !String.IsNullOrEmpty(ChosenAgenda.Name))
            {
                RunningMeeting.SetAgenda(ChosenAgenda);
                RunningMeeting.Notify();
            }
            dialogService.Close(null);
        }

        void OnChange(object value, string name)
        {
            // A multi-value selection is joined, for example "A" and "B" become "A, B"; a single
            // string is used as it is.
            var values = value as IEnumerable<object>;
            var val = values != null ? string.Join(", ", values) : value;
            
            _SysLogger.LogDebug($"{val}");
            

            // Example: picking "Weekly" returns the first agenda named "Weekly". A name with no
            // match gives a new Agenda, which OnSave applies only if its Name is not null or
            // empty.
            ChosenAgenda = FullAgendaList.Agendas.Where(a => a.Name == val.ToString()).FirstOrDefault(new Agenda());
        }

        public void Dispose()
        {
            RunningMeeting.OnChange -= StateHasChanged;
        }

        /// <summary>
        /// Chooses between the progress bar and the drop-down in BuildCardContent.
        /// </summary>
        bool loading = true;
        public void Cancel() { dialogService.Close(null); }

        /// <summary>
        /// Uses its own freshly loaded O365Agendas for the dialog, not FullAgendaList, and shows
        /// the progress bar while loading and while the dialog is open.
        /// </summary>
        async Task AddNewAgenda()
        {
            O365Agendas Agendas = new O365Agendas();
            loading = true;
            StateHasChanged();
            await Agendas.Setup(_graph, _http);

            // The dialog's result is null when no agenda comes back, and then nothing is added.
            Agenda newAgenda = await dialogService.OpenAsync<AddAgenda>(Loc["CreateNewAgenda"], new Dictionary<string, object> { { "O365Agendas", Agendas } });

            if (newAgenda != null)
            {
                // The new agenda joins FullAgendaList, where OnChange looks it up, and its name the drop-down.
                FullAgendaList.Agendas.Add(newAgenda);
                AgendaList.Add(newAgenda.Name);
                _SysLogger.LogDebug("ADDING " + newAgenda.Name + " To Agenda List");
                StateHasChanged();
            }

            // No StateHasChanged here: the event callback renders again once this task completes,
            // which hides the progress bar.
            loading = false;
        }

        /// <summary>
        /// The card holds the title and the picker, and the row below it holds the Cancel,
        /// CreateNew and Save buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "ChildContent", new RenderFragment(BuildCardContent));
            builder.CloseComponent();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "row");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "col-4 py-2");
            builder.OpenComponent<RadzenButton>(17);
            builder.AddAttribute(18, "Text", Loc["Cancel"].Value);
            builder.AddAttribute(19, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "col-4 py-2");
            builder.OpenElement(23, "span");
            builder.OpenComponent<RadzenButton>(24);
            builder.AddAttribute(25, "Text", Loc["CreateNew"].Value);
            builder.AddAttribute(26, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewAgenda));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "col-4 py-2");
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "style", "float:right;");
            builder.OpenComponent<RadzenButton>(32);
            builder.AddAttribute(33, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(34, "Text", Loc["Save"].Value);
            // The save happens through this Click handler, which calls OnSave.
            builder.AddAttribute(35, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        void BuildCardContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(2, "h3");
            builder.AddContent(3, Loc["ChooseAgenda"].Value);
            builder.CloseElement();

            if (loading)
            {
                builder.OpenComponent<RadzenProgressBar>(4);
                builder.AddAttribute(5, "Value", 100d);
                builder.AddAttribute(6, "ShowValue", false);
                builder.AddAttribute(7, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(8, "Style", "margin-bottom: 20px");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenDropDown<string>>(9);
                builder.AddAttribute(10, "Data", AgendaList);
                // The second argument is only a label; OnChange does the name lookup.
                builder.AddAttribute(11, "Change", EventCallback.Factory.Create<object>(this, args => OnChange(args, "DropDown")));
                builder.CloseComponent();
            }
        }
    }
}
