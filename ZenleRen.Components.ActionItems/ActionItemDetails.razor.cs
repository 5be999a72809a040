/*
 * A Blazor component that accepts a Graph client and an action item id, is injected with the
 * current user, an activity log service and a localizer, and renders a fixed heading as static
 * markup at sequence slot 0.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Graph;
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenleRen.Components.ActionItems;

public class ActionItemDetails : ComponentBase
{
    [Parameter]
    public GraphServiceClient? _graph { get; set; }
    [Parameter]
    public string? ActionItemId { get; set; }

    private ZenleRenTask thisTask { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>ActionItemDetails</h3>");
    }
    [Inject]
    private ZenleRenUser thisUser { get; set; }

    [Inject]
    private ActivityLogService _logger { get; set; }
    [Inject]
    private IStringLocalizer<zenleRen365Strings>? Loc { get; set; }
}
