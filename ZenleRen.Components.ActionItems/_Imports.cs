/*
 * Makes these namespaces global for the project; the class is an empty component whose render tree
 * adds nothing.
 */
global using Microsoft.AspNetCore.Components;
global using Microsoft.Extensions.Localization;
global using ZenleRen365.Shared;
global using Radzen;
global using Radzen.Blazor;

using Microsoft.AspNetCore.Components.Rendering;

namespace ZenleRen.Components.ActionItems;
public class _Imports : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}
