/*
 * Renders an AuthorizeView with two templates. An authenticated user sees their name and a log-out
 * link, and anyone else sees a log-in link. The link texts come from the injected localizer under
 * the keys LogOut and LogIn. AuthorizeView takes its state from the cascaded authentication state,
 * so that state must be provided above this component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;

namespace ZenleRen.Components
{
    /// <summary>
    /// The signed-in user's name with a log out link, or a log in link for a visitor.
    /// </summary>
    public class ZenleRenLoginDisplay : ComponentBase
    {
        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                authorized.OpenElement(2, "span");
                // Identity?.Name is null when there is no identity or it has no name, and then the
                // span is rendered empty.
                authorized.AddContent(3, context.User.Identity?.Name);
                authorized.CloseElement();
                authorized.AddContent(4, " ");
                authorized.OpenElement(5, "a");
                // Both links are relative, so they resolve against the page's base address.
                authorized.AddAttribute(6, "href", "authentication/logout");
                authorized.AddContent(7, Loc["LogOut"].Value);
                authorized.CloseElement();
            }));
            builder.AddAttribute(8, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => visitor =>
            {
                visitor.OpenElement(9, "a");
                visitor.AddAttribute(10, "href", "authentication/login");
                visitor.AddContent(11, Loc["LogIn"].Value);
                visitor.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
