/*
 * A dialog component, built in code rather than markup, that edits an agenda's name, description
 * and list of items weighted by percentage. The agenda arrives as a parameter, and every input
 * writes straight into it or its items, so edits are live on that object before any save. New
 * items are typed into an entry row backed by strings; OnAdd then parses each one and caps it so
 * that adding never pushes the total past 100. Save hands the agenda to the O365Agendas instance,
 * adding or updating depending on whether it had a name when the dialog opened, and closes with
 * the agenda as the result. Cancel closes with no result.
 */
using Microsoft.AspNetCore.Components;
using ZenleRen365.Shared;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using System;
using Radzen;
using Radzen.Blazor;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ZenleRen.Components
{
    public class AddAgenda : ComponentBase
    {
        /// <summary>
        /// The store that OnSave hands the agenda to. The caller must set it, because OnSave
        /// dereferences it whenever the name is non-empty.
        /// </summary>
        [Parameter]
        public O365Agendas O365Agendas { get; set; }    
        [Inject]
        private ZenleRenUser thisUser { get; set; }
        [Inject]
        private ActivityLogService _logger { get; set; }
        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        [Inject]
        private GraphServiceClient _graph { get; set; }
        [Inject]
        private DialogService dialogService { get; set; }
        /// <summary>
        /// The agenda being edited, changed in place by every bound input. Its Items list must be
        /// non-null, since the sums and the item loop read it directly. The default empty Agenda
        /// starts a new one.
        /// </summary>
        [Parameter] public Agenda thisAgenda { get; set; } = new Agenda();

        /// <summary>
        /// Set once in OnInitialized, it decides whether OnSave adds or updates. Typing a name
        /// during the dialog does not change it.
        /// </summary>
        private bool isNew { get; set; } = true;

        /// <summary>
        /// The title typed into the entry row, which OnAdd consumes and clears.
        /// </summary>
        public string itemtoadd { get; set; }
        /// <summary>
        /// The percentage as typed, kept as text because the entry row binds a string numeric.
        /// OnAdd converts it.
        /// </summary>
        public string itempercentage { get; set; }
        public string itemtoadddesc { get; set; }
        /// <summary>
        /// Determine if new or existing.
        /// </summary>
        protected override void OnInitialized()
        {
            // An agenda passed in with a name counts as existing. OnInitialized runs once per
            // instance, so this is never re-evaluated.
            if (!String.IsNullOrEmpty(thisAgenda.Name))
                isNew = false;
        }

        private void OnAdd()
        {
            decimal percentage;
            // Convert.ToDecimal uses the current culture. A null string yields 0, while empty or
            // non-numeric text throws and falls into the catch, so a blank field adds a 0% item.
            try
            {
                percentage = Convert.ToDecimal(itempercentage);
            }
            catch
            {
                percentage = 0;
            }
            // Caps the new item at whatever share remains: with existing items summing to 70 and
            // 50 entered, 120 exceeds 100, so the item gets 30.
            if( thisAgenda.Items.Sum(a => a.Percentage) + percentage > 100)
            {
                percentage = 100 - thisAgenda.Items.Sum(a => a.Percentage);
            }
            // Only the title and the percentage are set on the new item.
            thisAgenda.Items.Add(new AgendaItem()
            {
                Title = itemtoadd,
                Percentage = percentage
            });
            // Clears the entry row so the next item starts blank. StateHasChanged then re-renders
            // the total and the list.
            itemtoadd = "";
            itempercentage = "";
            StateHasChanged();
        }
        private async Task OnSave()
        {          
            // An agenda with no name is not stored at all, yet the dialog still closes below with
            // the agenda as its result.
            if (!string.IsNullOrEmpty(thisAgenda.Name))
            {
                // isNew reflects the state when the dialog opened. An agenda opened unnamed and
                // named here is added; one opened with a name is updated.
                if (isNew)
                {
                    await O365Agendas.AddAsync(thisAgenda);
                }
                else
                {
                    await O365Agendas.UpdateAsync(thisAgenda);
                }
            }
            // Passing the agenda as the result lets the caller see the edited agenda whether or
            // not it was stored.
            dialogService.Close(thisAgenda);
        
        }
        /// <summary>
        /// Switches this item's row in BuildItemList to inline editors on the next render.
        /// </summary>
        private void OnEditClicked(AgendaItem thisitem) { 
            thisitem.EditMode = true;
        }
        /// <summary>
        /// The bound inputs have already written the edits to the item, so only leaving edit mode
        /// remains. Nothing is stored until Save.
        /// </summary>
        private void OnEditDone(AgendaItem thisItem)
        {
            thisItem.EditMode = false;
        }
        private void OnCancel()
        {
            // Closes without a result. Edits already written into thisAgenda and its items stay on
            // that object.
            dialogService.Close();
        }

        /// <summary>
        /// Lays out two rows: a card whose content comes from BuildAgendaCard, then Cancel and Save
        /// buttons with an empty middle column as spacing. Sequence numbers are fixed per source
        /// position so the renderer can diff frames. Fragments passed as ChildContent render inside
        /// the child component, so their numbers only need to be consistent within that fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-12");
            builder.OpenComponent<RadzenCard>(4);
            // Casting the method group to RenderFragment passes BuildAgendaCard as the card's
            // content, and it is invoked each time the card renders.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildAgendaCard);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "row py-2");
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "col-4");
            builder.OpenComponent<RadzenButton>(118);
            builder.AddAttribute(119, "Text", (string)Loc["Cancel"]);
            builder.AddAttribute(120, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(121, "<div class=\"col-4\"></div>");
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "col-4");
            builder.OpenComponent<RadzenButton>(124);
            builder.AddAttribute(125, "style", "float:right;");
            builder.AddAttribute(126, "Text", (string)Loc["Save"]);
            // OnSave is async, and the callback awaits it before the component re-renders.
            builder.AddAttribute(127, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildAgendaCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(6, "h3");
            builder.AddContent(7, (string)Loc["AgendaName"]);
            builder.CloseElement();
            builder.OpenComponent<RadzenTextBox>(9);
            // Value, ValueChanged and ValueExpression together make a two-way binding, the same
            // three that @bind-Value produces. Typed text is written back to thisAgenda.Name, and
            // the expression identifies the field for validation.
            builder.AddAttribute(10, "Value", thisAgenda.Name);
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => thisAgenda.Name = value));
            builder.AddAttribute(12, "ValueExpression", (Expression<Func<string>>)(() => thisAgenda.Name));
            builder.CloseComponent();

            builder.OpenElement(14, "h3");
            builder.AddContent(15, (string)Loc["Description"]);
            builder.CloseElement();
            builder.OpenComponent<RadzenTextArea>(17);
            builder.AddAttribute(18, "Value", thisAgenda.Description);
            builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => thisAgenda.Description = value));
            builder.AddAttribute(20, "ValueExpression", (Expression<Func<string>>)(() => thisAgenda.Description));
            builder.CloseComponent();
            builder.AddMarkupContent(21, "<hr>");

            // The item list sits in a nested card whose content BuildItemList produces.
            builder.OpenComponent<RadzenCard>(22);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)BuildItemList);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders a header with the running total, an entry row while the total is under 100, and
        /// one row per item, either read-only or editable according to its EditMode flag.
        /// </summary>
        private void BuildItemList(RenderTreeBuilder builder)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "row");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "col-5");
            builder.OpenElement(28, "h3");
            builder.AddContent(29, (string)Loc["Item"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col-4");
            builder.OpenElement(33, "h3");
            builder.AddContent(34, (string)Loc["Percentage"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "col-3");
            builder.OpenElement(38, "h3");
            builder.AddMarkupContent(39, "[");
            // The running total across all items, recomputed on every render.
            builder.AddContent(40, thisAgenda.Items.Sum(a => a.Percentage));
            builder.AddMarkupContent(41, "%]");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The entry row disappears once the items sum to 100 or more, so a full agenda accepts
            // no further items until a percentage is edited down.
            if (thisAgenda.Items.Sum(a => a.Percentage) < 100)
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "row");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "col-5");
                builder.OpenComponent<RadzenTextBox>(46);
                builder.AddAttribute(47, "Value", itemtoadd);
                builder.AddAttribute(48, "ValueChanged", EventCallback.Factory.Create<string>(this, value => itemtoadd = value));
                builder.AddAttribute(49, "ValueExpression", (Expression<Func<string>>)(() => itemtoadd));
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "col-4");
                // Bound to the string field itempercentage, which OnAdd parses when the add button
                // is clicked.
                builder.OpenComponent<RadzenNumeric<string>>(53);
                builder.AddAttribute(54, "Name", "Percentage");
                builder.AddAttribute(55, "Value", itempercentage);
                builder.AddAttribute(56, "ValueChanged", EventCallback.Factory.Create<string>(this, value => itempercentage = value));
                builder.AddAttribute(57, "ValueExpression", (Expression<Func<string>>)(() => itempercentage));
                builder.CloseComponent();
                // A validator tied by Name to the numeric above. It checks that this one value
                // lies between 0 and 100, not the total.
                builder.OpenComponent<RadzenNumericRangeValidator>(59);
                builder.AddAttribute(60, "Max", 100);
                builder.AddAttribute(61, "Min", 0);
                builder.AddAttribute(62, "Component", "Percentage");
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(64, "div");
                builder.AddAttribute(65, "class", "col-3");
                builder.OpenComponent<RadzenButton>(66);
                builder.AddAttribute(67, "Icon", "add");
                builder.AddAttribute(68, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnAdd));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Sequence numbers repeat on each pass, and the renderer matches rows by their
            // position in the list.
            foreach (AgendaItem item in thisAgenda.Items)
            {
                if (!item.EditMode)
                {
                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "row");
                    builder.OpenElement(71, "div");
                    builder.AddAttribute(72, "class", "col-5");
                    builder.AddContent(73, item.Title);
                    builder.CloseElement();
                    builder.OpenElement(75, "div");
                    builder.AddAttribute(76, "class", "col-4");
                    builder.AddMarkupContent(77, "(");
                    builder.AddContent(78, item.Percentage);
                    builder.AddMarkupContent(79, "%)");
                    builder.CloseElement();
                    builder.OpenElement(81, "div");
                    builder.AddAttribute(82, "class", "col-3");
                    builder.OpenComponent<RadzenButton>(83);
                    builder.AddAttribute(84, "Icon", "edit");
                    // Each foreach iteration has its own item variable, so each button's lambda
                    // targets the item of its own row.
                    builder.AddAttribute(85, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnEditClicked(item)));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(86, "div");
                    builder.AddAttribute(87, "class", "row");
                    builder.OpenElement(88, "div");
                    builder.AddAttribute(89, "class", "col-5");
                    builder.OpenComponent<RadzenTextBox>(90);
                    builder.AddAttribute(91, "Value", item.Title);
                    builder.AddAttribute(92, "ValueChanged", EventCallback.Factory.Create<string>(this, value => item.Title = value));
                    builder.AddAttribute(93, "ValueExpression", (Expression<Func<string>>)(() => item.Title));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.OpenElement(95, "div");
                    builder.AddAttribute(96, "class", "col-4");
                    // Edits the item's decimal percentage directly, and the value is written
                    // straight to the item with no cap against the other items.
                    builder.OpenComponent<RadzenNumeric<decimal>>(97);
                    builder.AddAttribute(98, "Name", "Percentage");
                    builder.AddAttribute(99, "Value", item.Percentage);
                    builder.AddAttribute(100, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => item.Percentage = value));
                    builder.AddAttribute(101, "ValueExpression", (Expression<Func<decimal>>)(() => item.Percentage));
                    builder.CloseComponent();
                    builder.OpenComponent<RadzenNumericRangeValidator>(103);
                    builder.AddAttribute(104, "Max", 100);
                    builder.AddAttribute(105, "Min", 0);
                    builder.AddAttribute(106, "Component", "Percentage");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.OpenElement(108, "div");
                    builder.AddAttribute(109, "class", "col-3");
                    builder.OpenComponent<RadzenButton>(110);
                    builder.AddAttribute(111, "Icon", "save");
                    // This save button only calls OnEditDone to leave edit mode. It does not store
                    // anything.
                    builder.AddAttribute(112, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnEditDone(item)));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        }
    }
}
