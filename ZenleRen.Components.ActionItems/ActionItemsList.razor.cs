/*
 * Shows action items in a Radzen data grid. They are loaded once from Microsoft Graph into memory,
 * and are then switched between open-only and all items, filtered, sorted and paged locally.
 * OnInitializedAsync fills the totalactionitems cache, and every later view change goes through
 * LoadData, which rebuilds the grid's rows and total count from that cache and a LoadDataArgs. The
 * header buttons set OpenOnly and reload, the add dialog appends to the cache, and the checkbox
 * column sends completion changes to Graph before reloading. BuildRenderTree draws the header and
 * grid by hand and hands the grid's paging, sorting and filtering events back to LoadData.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenleRen365.Shared;
using Microsoft.Extensions.Localization;
using Radzen;
using Radzen.Blazor;
using System;
using Microsoft.Graph;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Dynamic.Core;

namespace ZenleRen.Components.ActionItems
{
    public class ActionItemsList : ComponentBase
    {
        [Inject]
        private ZenleRenUser thisUser { get; set; }
        [Inject]
        private ActivityLogService _logger { get; set; }
        [Inject]
        private DialogService _dialogService { get; set; }
        [Inject]
        private NavigationManager _navman { get; set; }
        [Inject]
        private NotificationService _notification { get; set; }


        /// <summary>
        /// Supplied by the parent component and passed on for the initial load and for each
        /// completion change made from the checkbox column.
        /// </summary>
        [Parameter]
        public GraphServiceClient _graph { get; set; }

        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        /// <summary>
        /// Full in-memory copy of the items that every view is derived from; new items and
        /// completion changes are applied to it in place.
        /// </summary>
        private ZenleRenActionItems totalactionitems { get; set; } = new ZenleRenActionItems();
        private ZenleRenActionItems actionitems { get; set; } = new ZenleRenActionItems();
        /// <summary>
        /// Rows handed to the grid. LoadData first puts the whole open or all list here, then
        /// replaces it with just the current page.
        /// </summary>
        IEnumerable<ZenleRenTask> data = new List<ZenleRenTask>();

        /// <summary>
        /// True keeps only items whose Completed is false. OpenClick and AllClick set it, and
        /// LoadData and the header buttons read it.
        /// </summary>
        private bool OpenOnly = true;

        RadzenDataGrid<ZenleRenTask> itemsGrid;
        /// <summary>
        /// Number of items matching the current mode and filter before paging, given to the grid so
        /// its pager can work out the pages.
        /// </summary>
        int count;
        private bool ready { get; set; } = true;
        Timer clickTimer { get; set; }

        /// <summary>
        /// Header label for the current mode, set from the localizer whenever the mode is chosen.
        /// </summary>
        private string OpenType { get; set; } = "";
        /// <summary>
        /// Passed to the grid as IsLoading; LoadData sets it and renders before building the rows,
        /// then clears it and renders again.
        /// </summary>
        private bool isLoading { get; set; } = true;

        protected async override Task OnInitializedAsync()
        {
            OpenType = Loc["ShowingOpenItems"];
            OpenOnly = true;

            LoadDataArgs myArgs = new LoadDataArgs();


            // The full list comes from Graph once. Open/All switches, adds and completion changes
            // all work on this in-memory copy, which stays empty when Graph cannot be read.
            try
            {
                await totalactionitems.LoadItemsAsync(_graph);
            }
            catch (Exception exp)
            {
                _notification.Notify(NotificationSeverity.Error, Loc["ErrorOccurred"], exp.Message, duration: 3000);
            }
            // Start at the first page with 25 rows, the same size as the grid's PageSize, because
            // the grid has not asked for a page yet.
            myArgs.Skip = 0;
            myArgs.Top = 25;
            LoadData(myArgs);
            ready = true;

        }
        /// <summary>
        /// Builds the grid's rows from the cache in four steps: choose open or all items, apply the
        /// grid's filter, apply its ordering, then take one page. It has no await, so it runs to
        /// the end before returning to its caller. Example: with 60 items matching and Skip 25, Top
        /// 25, data becomes items 26 to 50 and count becomes 60.
        /// </summary>
        async void LoadData(LoadDataArgs args)
        {
            isLoading = true;

            StateHasChanged();


            if (OpenOnly)
            {
                data = totalactionitems.ActionItems.Where(a => !a.Completed).ToList();
            }
            else
            {
                data = totalactionitems.ActionItems.ToList();
            }
            Console.WriteLine("Done OpenOnly");

            // The query keeps a reference to the full mode list, so the Count further down still
            // sees every matching item after data is replaced by one page.
            var query = data.AsQueryable();

            if (!string.IsNullOrEmpty(args.Filter))
            {
                // The filter string from the grid is evaluated by System.Linq.Dynamic.Core against
                // ZenleRenTask. The names in it come from the column Property values, so those
                // must match real members.
                query = query.Where(args.Filter);
            }
            Console.WriteLine("Done Filter");


            // OrderBy is a Dynamic LINQ ordering string that the grid builds from the column
            // Property names, so it resolves against ZenleRenTask members.
            if (!string.IsNullOrEmpty(args.OrderBy))
            {
                query = query.OrderBy(args.OrderBy);

            }
            // Skip and Top are read with .Value, so each caller here sets both, starting at Skip 0
            // and Top 25.
            data = query.Skip(args.Skip.Value).Take(args.Top.Value).ToList();
            // Counted after filtering and ordering but before Skip and Take, so the pager gets the
            // total number of matches rather than the page size.
            count = query.Count();
            isLoading = false;

            StateHasChanged();
        }

        async void ItemClicked(ZenleRenTask task)
        {

            await _dialogService.OpenAsync<EditActionItem>(Loc["EditActionItem"],
                   new Dictionary<string, object>() { { "model", task } });
        }

        /// <summary>
        /// Opens the edit dialog with the clicked task as its model parameter. The dialog result is
        /// discarded and no reload follows, so the grid shows the task object as it stands at its
        /// next render.
        /// </summary>
        protected async Task RowClicked(ZenleRenTask args)
        {

            await _dialogService.OpenAsync<EditActionItem>(Loc["EditActionItem"],
                    new Dictionary<string, object>() { { "model", args } });
        }

        protected void OpenClick()
        {
            OpenType = Loc["ShowingOpenItems"];
            OpenOnly = true;
            // A fresh LoadDataArgs carries no Filter or OrderBy, so this reload shows the mode's
            // list unfiltered, in cache order, from the first page.
            LoadDataArgs args = new LoadDataArgs();
            args.Skip = 0;
            args.Top = 25;
            LoadData(args);
        }

        /// <summary>
        /// Same as OpenClick but keeps completed items as well.
        /// </summary>
        protected void AllClick()
        {
            OpenType = Loc["ShowingAllItems"];
            OpenOnly = false;
            LoadDataArgs args = new LoadDataArgs();
            args.Skip = 0;
            args.Top = 25;
            LoadData(args);
        }

        protected async Task NewClick()
        {
            var newItem = await _dialogService.OpenAsync<AddActionItem>(Loc["AddActionItem"]);
            // The dialog result is cast directly to ZenleRenTask and appended to the in-memory
            // list, unless the dialog was cancelled (null). The reload below is what makes it appear in the grid.
            if (newItem != null)
            {
                totalactionitems.ActionItems.Add((ZenleRenTask)newItem);
            }

            // Reloads with no Filter or OrderBy, so the list is shown in cache order and an item
            // appended at the end shows up on the last page.
            LoadDataArgs args = new LoadDataArgs();
            args.Skip = 0;
            args.Top = 25;
            LoadData(args);
            StateHasChanged();
        }
        /// <summary>
        /// Flips Completed on the task first, then sends the new state to Graph through the
        /// collection, then reloads the first page. If the Graph call throws, the flag stays
        /// flipped and the reload does not happen. In open-only mode a task that was just completed
        /// drops out of the rows.
        /// </summary>
        protected async Task CheckedClick(ZenleRenTask TaskSelected)
        {
            TaskSelected.Completed = !TaskSelected.Completed;
            if (TaskSelected.Completed) // make complete
            {
                await totalactionitems.CompleteItemAsync(_graph,TaskSelected );
            }
            else
            {
                await totalactionitems.UnCompleteItemAsync(_graph,TaskSelected );
            }
            LoadDataArgs args = new LoadDataArgs();
            args.Skip = 0;
            args.Top = 25;
            LoadData(args);
            StateHasChanged();
        }

        async void processChecked(ZenleRenTask TaskSelected)
        {
            totalactionitems.ActionItems.Remove(TaskSelected);
            TaskSelected.Completed = !TaskSelected.Completed;
            if (!TaskSelected.Completed) // make complete
            {
                await TaskSelected.CompleteTaskAsync(_graph);
            }
            else
            {
                await TaskSelected.UnCompleteAsync(_graph);
            }
            totalactionitems.ActionItems.Add(TaskSelected);
            if (OpenOnly)
            {
                data = totalactionitems.ActionItems.Where(a => !a.Completed).ToList();
            }
            else
            {
                data = totalactionitems.ActionItems.ToList();
            }
            count = data.Count();
            StateHasChanged();
        }

        /// <summary>
        /// Draws the header row and the grid by hand. Each sequence number is fixed to its place in
        /// this method so the renderer can match frames between renders. Both branches of an if use
        /// their own numbers, and a new element needs a number not used elsewhere.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-12");
            builder.OpenElement(4, "h3");
            builder.OpenElement(5, "span");
            // Header text is the localized title followed by the current mode label.
            builder.AddContent(6, (string)Loc["ActionItems"]);
            builder.AddContent(7, " - ");
            builder.AddContent(8, OpenType);
            builder.CloseElement();
            builder.AddMarkupContent(9, " ");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "style", "float:right;");
            builder.OpenComponent<RadzenButton>(12);
            builder.AddAttribute(13, "Text", (string)Loc["New"]);
            builder.AddAttribute(14, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, NewClick));
            builder.CloseComponent();

            // Both modes render the Open and All buttons, and the button for the current mode
            // carries the check icon. Each branch keeps its own sequence numbers.
            if (OpenOnly)
            {
                builder.OpenComponent<RadzenButton>(15);
                builder.AddAttribute(16, "Text", (string)Loc["Open"]);
                builder.AddAttribute(17, "Icon", "check");
                builder.AddAttribute(18, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OpenClick));
                builder.CloseComponent();
                builder.AddMarkupContent(19, " ");
                builder.OpenComponent<RadzenButton>(20);
                builder.AddAttribute(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AllClick));
                builder.AddAttribute(22, "Text", (string)Loc["All"]);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenButton>(23);
                builder.AddAttribute(24, "Text", (string)Loc["Open"]);
                builder.AddAttribute(25, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OpenClick));
                builder.CloseComponent();
                builder.AddMarkupContent(26, " ");
                builder.OpenComponent<RadzenButton>(27);
                builder.AddAttribute(28, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AllClick));
                builder.AddAttribute(29, "Text", (string)Loc["All"]);
                builder.AddAttribute(30, "Icon", "check");
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "row");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-12");

            if (ready)
            {
                // Data holds only the current page and Count the total. The grid's paging, sorting
                // and filtering events call LoadData with the grid's own arguments, and LoadData
                // does the slicing.
                builder.OpenComponent<RadzenDataGrid<ZenleRenTask>>(36);
                builder.AddAttribute(37, "Count", count);
                builder.AddAttribute(38, "Data", data);
                builder.AddAttribute(39, "AllowPaging", true);
                builder.AddAttribute(40, "PageSize", 25);
                builder.AddAttribute(41, "AllowSorting", true);
                builder.AddAttribute(42, "AllowFiltering", true);
                builder.AddAttribute(43, "SelectionMode", DataGridSelectionMode.Single);
                builder.AddAttribute(44, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, LoadData));
                builder.AddAttribute(45, "IsLoading", isLoading);
                // Localized labels for the filter menu and each filter operator.
                builder.AddAttribute(46, "FilterText", (string)Loc["Filter"]);
                builder.AddAttribute(47, "ApplyFilterText", (string)Loc["Apply"]);
                builder.AddAttribute(48, "AndOperatorText", (string)Loc["And"]);
                builder.AddAttribute(49, "OrOperatorText", (string)Loc["Or"]);
                builder.AddAttribute(50, "ClearFilterText", (string)Loc["Clear"]);
                builder.AddAttribute(51, "EqualsText", (string)Loc["EqualsStr"]);
                builder.AddAttribute(52, "NotEqualsText", (string)Loc["NotEquals"]);
                builder.AddAttribute(53, "LessThanText", (string)Loc["LessThan"]);
                builder.AddAttribute(54, "LessThanOrEqualsText", (string)Loc["LessThanOrEquals"]);
                builder.AddAttribute(55, "GreaterThanText", (string)Loc["GreaterThan"]);
                builder.AddAttribute(56, "GreaterThanOrEqualsText", (string)Loc["GreaterThanOrEquals"]);
                builder.AddAttribute(57, "IsNotNullText", (string)Loc["IsNotNull"]);
                builder.AddAttribute(58, "IsNullText", (string)Loc["IsNull"]);
                builder.AddAttribute(59, "ContainsText", (string)Loc["Contains"]);
                builder.AddAttribute(60, "StartsWithText", (string)Loc["StartsWith"]);
                builder.AddAttribute(61, "DoesNotContainText", (string)Loc["DoesNotContain"]);
                builder.AddAttribute(62, "EndsWithText", (string)Loc["EndsWith"]);
                // Column Property names match ZenleRenTask members exactly, including lower case.
                // The grid builds its filter and order strings from them.
                builder.AddAttribute(63, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<ZenleRenTask>>(64);
                    // Completed is shown as a checkbox filled from the task's flag, and the column
                    // can be neither filtered nor sorted.
                    columns.AddAttribute(65, "Property", "Completed");
                    columns.AddAttribute(66, "Title", (string)Loc["Completed"]);
                    columns.AddAttribute(67, "Type", typeof(bool));
                    columns.AddAttribute(68, "Width", "15%");
                    columns.AddAttribute(69, "Filterable", false);
                    columns.AddAttribute(70, "Sortable", false);
                    columns.AddAttribute(71, "Template", (RenderFragment<ZenleRenTask>)(context => cell =>
                    {
                        cell.OpenComponent<RadzenCheckBox<bool>>(72);
                        cell.AddAttribute(73, "Value", context.Completed);
                        // The checkbox's new value is ignored; CheckedClick flips the task's own
                        // Completed, which the checkbox shows on the next render.
                        cell.AddAttribute(74, "Change", EventCallback.Factory.Create<bool>(this, async () => await CheckedClick(context)));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<ZenleRenTask>>(76);
                    columns.AddAttribute(77, "Property", "title");
                    columns.AddAttribute(78, "Title", (string)Loc["Title"]);
                    columns.AddAttribute(79, "Type", typeof(string));
                    columns.AddAttribute(80, "Width", "50%");
                    columns.AddAttribute(81, "Template", (RenderFragment<ZenleRenTask>)(context => cell =>
                    {
                        cell.OpenElement(82, "span");
                        cell.AddAttribute(83, "style", "cursor:pointer;");
                        // Only the title text opens the edit dialog; no handler is attached to the
                        // grid's single row selection.
                        cell.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RowClicked(context)));
                        cell.AddContent(85, context.title);
                        cell.CloseElement();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<ZenleRenTask>>(87);
                    columns.AddAttribute(88, "Property", "dueDateTime");
                    columns.AddAttribute(89, "Title", (string)Loc["DueDate"]);
                    columns.AddAttribute(90, "Type", typeof(DateTime));
                    columns.AddAttribute(91, "Width", "15%");
                    columns.AddAttribute(92, "Template", (RenderFragment<ZenleRenTask>)(context => cell =>
                    {
                        // DateTime.MinValue stands for no due date, so the cell is left empty.
                        if (context.dueDateTime != DateTime.MinValue)
                        {
                            cell.OpenElement(93, "span");
                            cell.AddAttribute(94, "style", "float:right");
                            cell.AddContent(95, context.dueDateTime.ToLocalTime().ToShortDateString());
                            cell.CloseElement();
                        }
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<ZenleRenTask>>(97);
                    columns.AddAttribute(98, "Property", "type");
                    columns.AddAttribute(99, "Title", (string)Loc["Type"]);
                    columns.AddAttribute(100, "Type", typeof(string));
                    columns.AddAttribute(101, "Width", "120px");
                    columns.AddAttribute(102, "Template", (RenderFragment<ZenleRenTask>)(context => cell =>
                    {
                        cell.AddContent(103, context.type);
                    }));
                    columns.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                // Shown in place of the grid while ready is false, as an indeterminate bar with no
                // value text.
                builder.OpenComponent<RadzenProgressBar>(104);
                builder.AddAttribute(105, "Value", 100d);
                builder.AddAttribute(106, "ShowValue", false);
                builder.AddAttribute(107, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(108, "Style", "margin-bottom: 20px");
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
