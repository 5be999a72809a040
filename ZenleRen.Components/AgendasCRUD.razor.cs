/*
 * Lists the user's personal agendas in a sortable, filterable grid and lets them create, edit or
 * delete them through the O365Agendas helper. The grid and the count header both read
 * _config.PersonalAgendas, so every change ends by reloading through Setup and copying
 * Agendas.Agendas back into that list. Create and edit open the AddAgenda dialog and reload only
 * once it closes. Delete clears the helper's loaded flag and re-renders before deleting, then
 * reloads. When the configuration already holds agendas, the first render shows them and a reload
 * runs in the background.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Net.Http;
using Microsoft.Extensions.Localization;

namespace ZenleRen.Components
{

    public class AgendasCRUD : ComponentBase
    {
        [Inject] AppConfiguration _config { get; set; }
        [Inject] ZenleRenUser thisUser { get; set; }
        [Inject] ActivityLogService _logger { get; set; }
        [Inject] IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        [Inject] HttpClient _http { get; set; }
        [Inject] DialogService dialogService { get; set; }
        [Inject] GraphServiceClient _graph { get; set; }

        public List<Agenda> PersonalAgendas { get; set; }
        public int PersonalAgendaCount { get; set; }
        public DriveItem Root { get; set; }
        public DriveItem Parent { get; set; }
        public DriveItem zenleRenAgendasFolder { get; set; }
        /// <summary>
        /// Helper shared with the AddAgenda dialog, which receives this same instance as its
        /// "O365Agendas" parameter.
        /// </summary>
        private O365Agendas Agendas { get; set; }
        /// <summary>
        /// With a non-empty cached list, initialization does not wait for the load. The
        /// continuation swaps in the fresh list once Setup finishes, without asking for a render,
        /// so the grid shows it only when the component next renders. With an empty cache, the
        /// first render waits for the full load.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (_config.PersonalAgendas.Count > 0)
            {
                Agendas = new O365Agendas();
                Agendas.Setup(_graph, _http).ContinueWith(
                    antecedant =>
                    {
                        _config.PersonalAgendas = Agendas.Agendas;
                    });
            }
            else
            {
                Agendas = new O365Agendas();
                await Agendas.Setup(_graph, _http);
                _config.PersonalAgendas = Agendas.Agendas;
            }
        }

        /// <summary>
        /// OpenAsync completes when the dialog closes, so the reload runs after any save or cancel.
        /// Because the handler is an EventCallback on this component, Blazor re-renders once the
        /// reload finishes.
        /// </summary>
        async  Task OnNewClicked()
        {
            await dialogService.OpenAsync<AddAgenda>(Loc["CreateNewAgenda"],
                new Dictionary<string, object>() { { "O365Agendas", Agendas } });
            await Agendas.Setup(_graph, _http);
            _config.PersonalAgendas = Agendas.Agendas;
        }

        /// <summary>
        /// Editing reuses the create dialog and its title key but also passes the row's agenda as
        /// "thisAgenda", then reloads the same way as create.
        /// </summary>
        async Task onClicked(Agenda args)
        {
            await dialogService.OpenAsync<AddAgenda>(Loc["CreateNewAgenda"],
                new Dictionary<string, object>() { { "O365Agendas", Agendas }, {"thisAgenda", args} });

            await Agendas.Setup(_graph, _http);
            _config.PersonalAgendas = Agendas.Agendas;
        }
        /// <summary>
        /// loaded is set to false and a render is forced before the slow steps, so the component
        /// renders in the not-loaded state while the delete and reload run. Setting it back to true
        /// happens last, and the EventCallback's automatic re-render then shows the refreshed list.
        /// </summary>
        async Task onDelete(Agenda agenda)
        {
            Agendas.loaded = false;
            StateHasChanged();   
            await Agendas.DeleteAsync(agenda);
            await Agendas.Setup(_graph, _http);
            _config.PersonalAgendas = Agendas.Agendas;
            Agendas.loaded = true;
        }

        /// <summary>
        /// Hand-built render tree. The sequence numbers must remain fixed literals so that Blazor's
        /// diff can match frames across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ZenleRenCard>(0);
            builder.AddAttribute(1, "Title", (string)Loc["AgendaManagement"]);
            builder.AddAttribute(2, "CardContents", (RenderFragment)(card =>
            {
                card.OpenElement(3, "div");
                card.AddAttribute(4, "class", "row");
                card.OpenElement(5, "div");
                card.AddAttribute(6, "class", "col-12");
                card.OpenElement(7, "h3");
                card.OpenElement(8, "span");
                card.AddContent(9, (string)Loc["PersonalAgendas"]);
                card.AddContent(10, " [");
                // Count is read from the same list the grid binds to, so it stays in step with the
                // rows after each reload.
                card.AddContent(11, _config.PersonalAgendas.Count);
                card.AddContent(12, "]");
                card.CloseElement();
                card.OpenElement(13, "span");
                card.AddAttribute(14, "style", "float:right;");
                card.OpenComponent<RadzenButton>(15);
                card.AddAttribute(16, "Text", (string)Loc["CreateNew"]);
                card.AddAttribute(17, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnNewClicked));
                card.CloseComponent();
                card.CloseElement();
                card.CloseElement();
                card.CloseElement();
                card.CloseElement();
                card.AddMarkupContent(18, "\n   ");

                card.OpenElement(19, "div");
                card.AddAttribute(20, "class", "row");
                card.OpenElement(21, "div");
                card.AddAttribute(22, "class", "col-12");
                card.OpenComponent<RadzenDataGrid<Agenda>>(23);
                card.AddAttribute(24, "AllowSorting", true);
                card.AddAttribute(25, "AllowFiltering", true);
                // Bound to the configuration's list rather than the helper's, which is why each
                // handler copies Agendas.Agendas into it.
                card.AddAttribute(26, "Data", _config.PersonalAgendas);
                // The text attributes that follow replace the grid's built-in filter labels with
                // localized strings.
                card.AddAttribute(27, "FilterText", (string)Loc["Filter"]);
                card.AddAttribute(28, "ApplyFilterText", (string)Loc["Apply"]);
                card.AddAttribute(29, "AndOperatorText", (string)Loc["And"]);
                card.AddAttribute(30, "OrOperatorText", (string)Loc["Or"]);
                card.AddAttribute(31, "ClearFilterText", (string)Loc["Clear"]);
                card.AddAttribute(32, "EqualsText", (string)Loc["EqualsStr"]);
                card.AddAttribute(33, "NotEqualsText", (string)Loc["NotEquals"]);
                card.AddAttribute(34, "LessThanText", (string)Loc["LessThan"]);
                card.AddAttribute(35, "LessThanOrEqualsText", (string)Loc["LessThanOrEquals"]);
                card.AddAttribute(36, "GreaterThanText", (string)Loc["GreaterThan"]);
                card.AddAttribute(37, "GreaterThanOrEqualsText", (string)Loc["GreaterThanOrEquals"]);
                card.AddAttribute(38, "IsNotNullText", (string)Loc["IsNotNull"]);
                card.AddAttribute(39, "IsNullText", (string)Loc["IsNull"]);
                card.AddAttribute(40, "ContainsText", (string)Loc["Contains"]);
                card.AddAttribute(41, "StartsWithText", (string)Loc["StartsWith"]);
                card.AddAttribute(42, "DoesNotContainText", (string)Loc["DoesNotContain"]);
                card.AddAttribute(43, "EndsWithText", (string)Loc["EndsWith"]);
                card.AddAttribute(44, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<Agenda>>(45);
                    columns.AddAttribute(46, "Property", "Name");
                    columns.AddAttribute(47, "Title", (string)Loc["Name"]);
                    columns.CloseComponent();
                    columns.AddMarkupContent(48, "\n                ");
                    columns.OpenComponent<RadzenDataGridColumn<Agenda>>(49);
                    columns.AddAttribute(50, "Property", "Description");
                    columns.AddAttribute(51, "Title", (string)Loc["Desc"]);
                    columns.CloseComponent();
                    columns.AddMarkupContent(52, "\n                ");
                    // The actions column has no Property, so filtering and sorting are switched
                    // off for it.
                    columns.OpenComponent<RadzenDataGridColumn<Agenda>>(53);
                    columns.AddAttribute(54, "Title", (string)Loc["Actions"]);
                    columns.AddAttribute(55, "Filterable", false);
                    columns.AddAttribute(56, "Sortable", false);
                    columns.AddAttribute(57, "Width", "120px");
                    columns.AddAttribute(58, "TextAlign", TextAlign.Right);
                    // context is the row's Agenda, captured by each icon's handler so that a click
                    // acts on that row.
                    columns.AddAttribute(59, "Template", (RenderFragment<Agenda>)(context => cell =>
                    {
                        cell.OpenElement(60, "span");
                        cell.AddAttribute(61, "style", "float:right;");
                        cell.OpenComponent<RadzenIcon>(62);
                        cell.AddAttribute(63, "Icon", "edit");
                        cell.AddAttribute(64, "Style", "cursor:pointer;");
                        cell.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async (MouseEventArgs args) => await onClicked(context)));
                        cell.CloseComponent();
                        cell.AddMarkupContent(66, "\n                            ");
                        cell.OpenComponent<RadzenIcon>(67);
                        cell.AddAttribute(68, "Icon", "close");
                        cell.AddAttribute(69, "Style", "cursor:pointer;");
                        // Delete runs immediately on click, with no confirmation dialog.
                        cell.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async (MouseEventArgs args) => await onDelete(context)));
                        cell.CloseComponent();
                        cell.CloseElement();
                    }));
                    columns.CloseComponent();
                }));
                card.CloseComponent();
                card.CloseElement();
                card.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
