/*
 * Renders a RadzenCard whose child content is an optional h2 title followed by the CardContents
 * fragment, all built in BuildRenderTree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen.Blazor;

namespace ZenleRen.Components
{
    /// <summary>
    /// A card with a title over the contents it is given.
    /// </summary>
    public class ZenleRenCard : ComponentBase
    {
        [Parameter] public string Title { get; set; }
        [Parameter] public RenderFragment CardContents { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                // A null or empty Title adds no h2, so the card begins directly with CardContents;
                // a null CardContents adds nothing.
                if (!string.IsNullOrEmpty(Title))
                {
                    card.OpenElement(2, "h2");
                    card.AddContent(3, Title);
                    card.CloseElement();
                }
                card.AddContent(4, CardContents);
            }));
            builder.CloseComponent();
        }
    }
}
