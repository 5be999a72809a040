/*
 * Shows a Radzen card that lists the user's incomplete action items. OnInitializedAsync loads the
 * items through Microsoft Graph, keeps those not completed and then sets ready. Until then the
 * card renders a localized loading text. Once ready, the card lists up to ten items, latest due
 * date first, each coloured by due date and starred by importance. A click on an item opens an
 * edit dialog, and the header icon navigates to the full list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;
using Microsoft.Extensions.Localization;


namespace ZenleRen.Components.ActionItems;

public class ActionItemsCard : ComponentBase
{
    [Parameter]
    public GraphServiceClient? _graph { get; set; }
    [Inject]
    private ZenleRenUser thisUser { get; set; }
    [Inject]
    private ActivityLogService _logger { get; set; }
    [Inject]
    private IStringLocalizer<zenleRen365Strings>? Loc { get; set; }
    [Inject]
    private DialogService _dialogService { get; set; }
    [Inject]
    private ZenleRenActionItems? _actionitems { get; set; }
    [Inject]
    private NavigationManager _navman { get; set; }

    /// <summary>
    /// This guards the render path: it turns true only after actionitemsList is assigned, which is
    /// why the list is dereferenced with ! once ready is set.
    /// </summary>
    public bool ready { get; set; } = false;
    private List<ZenleRenTask>? actionitemsList { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // The injected _actionitems is loaded here, but the rows are taken from the separate
        // instance that getNextItemsAsync creates and loads.
        await _actionitems.LoadItemsAsync(_graph);
        var functions = new ActionItemFunctions();
        var nextItems = await functions.getNextItemsAsync(_graph);
        actionitemsList = nextItems.ActionItems.Where(a => a.Completed == false ).ToList();
        ready = true;
    }


    private void OnIconClick()
    {
        // This is client-side navigation (forceLoad false) that adds a history entry rather than
        // replacing the current one (replace false).
        _navman.NavigateTo("/actionitems",false, false);
    }


    private async Task EditActionItem(ZenleRenTask actionItem)
    {
        // The task is passed to the EditActionItem dialog under the parameter name model, which
        // must match a parameter declared by that component.
        await _dialogService.OpenAsync<EditActionItem>("Edit Action Item", 
            new Dictionary<string, object>
                {
                    { "model", actionItem },
                });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderCardContent);
        builder.CloseComponent();
    }

    private void RenderCardContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h2");
        builder.OpenElement(1, "span");
        builder.AddContent(2, Loc?["ActionItems"].Value);
        builder.CloseElement();
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "style", "float:right;");
        builder.OpenComponent<RadzenIcon>(5);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnIconClick));
        builder.AddAttribute(7, "Icon", "check_circle");
        builder.AddAttribute(8, "Style", "cursor:pointer;");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        if (ready)
        {
            // Latest due dates come first, so items without a due date (DateTime.MinValue) sort
            // last. Only ten rows show: for example, 14 open items give ten rows plus the ellipsis
            // link below.
            foreach (var item in actionitemsList!.OrderByDescending(a => a.dueDateTime).Take(10))
            {
                // A region gives each item its own sequence-number space, so RenderActionItem can
                // restart at 0 on every loop without clashing with this method's numbers.
                builder.OpenRegion(9);
                RenderActionItem(builder, item);
                builder.CloseRegion();
            }
            if (actionitemsList.Count > 10)
            {
                builder.AddMarkupContent(10, "<div class=\"row\"><div class=\"col-12 text-truncate\"><a href=\"/actionitems\">...</a></div></div>");
            }
        }
        else
        {
            builder.OpenElement(11, "p");
            builder.AddContent(12, Loc?["Loading"].Value);
            builder.CloseElement();
        }
    }

    private void RenderActionItem(RenderTreeBuilder builder, ZenleRenTask item)
    {
        // DateTime.MinValue marks a task without a due date. Today is matched against DateTime.Now
        // by day, month and year, ignoring the time. Overdue excludes today: a task due 09:00
        // today, viewed at 15:00, shows orange, not red.
        bool hasDueDate = item.dueDateTime > DateTime.MinValue;
        bool dueToday = hasDueDate && item.dueDateTime.ToString("dd-MM-yyyy") == DateTime.Now.ToString("dd-MM-yyyy");
        bool overdue = hasDueDate && !dueToday && item.dueDateTime < DateTime.Now;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12 text-truncate");
        builder.OpenElement(4, "a");
        builder.AddAttribute(5, "href", "/actionitems");
        builder.AddAttribute(6, "style", dueToday ? "color:orange" : overdue ? "color:red" : null);
        // The lambda captures this loop's item, so each row opens the dialog for its own task.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditActionItem(item)));
        // The href stays for the link's look; the click opens the edit dialog here instead of navigating.
        builder.AddEventPreventDefaultAttribute(14, "onclick", true);
        if (hasDueDate)
        {
            builder.AddContent(8, item.dueDateTime.ToShortDateString());
            builder.AddMarkupContent(9, overdue ? " -\n" : " - \n");
        }
        else
        {
            builder.AddMarkupContent(9, "No Due Date - \n");
        }
        // Every item gets exactly three icons, and the filled stars encode its importance.
        foreach (var icon in GetImportanceIcons(item.importance))
        {
            builder.OpenComponent<RadzenIcon>(10);
            builder.AddAttribute(11, "Icon", icon);
            // Material Symbols draws "star" unfilled unless the icon's fill is set.
            builder.AddAttribute(15, "Style", icon == "star" ? "--rz-icon-fill: 1" : null);
            builder.CloseComponent();
        }
        if (dueToday)
        {
            builder.AddMarkupContent(12, "                                \n                               - ");
        }
        else
        {
            builder.AddContent(12, "                                - ");
        }
        builder.AddContent(13, item.title);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Returns three icon names whose count of filled stars shows importance: High 3, Normal 2, Low
    /// 1. Any other value, including null or a different casing such as "high", gives none.
    /// </summary>
    private static string[] GetImportanceIcons(string? importance)
    {
        switch (importance)
        {
            case "Normal":
                return new[] { "star_border", "star", "star" };
            case "High":
                return new[] { "star", "star", "star" };
            case "Low":
                return new[] { "star_border", "star_border", "star" };
            default:
                return new[] { "star_border", "star_border", "star_border" };
        }
    }
}
