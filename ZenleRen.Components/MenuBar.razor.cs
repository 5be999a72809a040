/*
 * Renders a responsive navigation bar as a hand-built Blazor component: a logo with the localized
 * product name, a row of desktop links, a notifications button, the login display, and a toggle
 * button that reveals a mobile panel. Three private fields hold the UI state (active page key,
 * mobile panel open, user dropdown open), and BuildRenderTree reads them on each render.
 * RenderNavLink emits every link, highlights the one whose key matches currentPage, and updates
 * that state on click. On desktop, the links between Dashboard and About are wrapped in
 * AuthorizeView, while the mobile panel lists every link without that check.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ZenleRen.Components
{
    public class MenuBar : ComponentBase
    {
        #nullable disable
        /// <summary>
        /// Filled in by dependency injection before the first render; RenderNavLink uses each
        /// link's textKey argument, such as "Dashboard", as the resource key.
        /// </summary>
        [Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<ZenleRen365.Shared.zenleRen365Strings> Loc { get; set; }

        /// <summary>
        /// Key of the link drawn as active. It starts as "dashboard" and changes only when a
        /// rendered link is clicked, since nothing here reads the current URL.
        /// </summary>
        private string currentPage = "dashboard";
        /// <summary>
        /// Flipped by the toggle button and cleared by any mobile link click; while false, the
        /// whole mobile panel, including its second login display, is absent from the render tree.
        /// </summary>
        private bool showMobile;
        /// <summary>
        /// When true, the static user menu markup is added to both the desktop area and the mobile
        /// panel; it starts false.
        /// </summary>
        private bool dropdownextended;

        /// <summary>
        /// Active and inactive variants share their layout classes and differ only in colour and
        /// border, so switching the highlight does not move the links.
        /// </summary>
        private const string DesktopActiveClass = "border-indigo-500 text-gray-900 inline-flex items-center px-1 pt-1 border-b-2 text-sm font-medium";
        private const string DesktopInactiveClass = "border-transparent text-gray-500 hover:border-gray-300 hover:text-gray-700 inline-flex items-center px-1 pt-1 border-b-2 text-sm font-medium";
        private const string MobileActiveClass = "bg-indigo-50 border-indigo-500 text-indigo-700 block pl-3 pr-4 py-2 border-l-4 text-base font-medium";
        private const string MobileInactiveClass = "border-transparent text-gray-600 hover:bg-gray-50 hover:border-gray-300 hover:text-gray-800 block pl-3 pr-4 py-2 border-l-4 text-base font-medium";

        /// <summary>
        /// Shared by both notification buttons, whose wrappers differ only in classes; the mobile
        /// one adds ml-auto and flex-shrink-0 to sit at the right of the login display.
        /// </summary>
        private const string BellIconMarkup =
            "<svg class=\"h-6 w-6\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\" aria-hidden=\"true\">" +
            "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M15 17h5l-1.405-1.405A2.032 2.032 0 0118 14.158V11a6.002 6.002 0 00-4-5.659V5a2 2 0 10-4 0v.341C7.67 6.165 6 8.388 6 11v3.159c0 .538-.214 1.055-.595 1.436L4 17h5m6 0v1a3 3 0 11-6 0v-1m6 0H9\"></path></svg>";

        private const string LogoMarkup =
            "<img class=\"block lg:hidden h-8 w-auto\" src=\"/img/ZenleRenLogo.png\" alt=\"Workflow\">\n" +
            "<img class=\"hidden lg:block h-8 w-auto\" src=\"/img/ZenleRenLogo.png\" alt=\"Workflow\">\n&nbsp; ";

        private const string NotificationsButtonMarkup =
            "<button type=\"button\" class=\"bg-white p-1 rounded-full text-gray-400 hover:text-gray-500 focus:outline-none focus:ring-2 focus:ring-offset-2 focus:ring-indigo-500\">" +
            "<span class=\"sr-only\">View notifications</span>" + BellIconMarkup + "</button>";

        private const string MobileNotificationsButtonMarkup =
            "<button type=\"button\" class=\"ml-auto bg-white flex-shrink-0 p-1 rounded-full text-gray-400 hover:text-gray-500 focus:outline-none focus:ring-2 focus:ring-offset-2 focus:ring-indigo-500\">" +
            "<span class=\"sr-only\">View notifications</span>" + BellIconMarkup + "</button>";

        /// <summary>
        /// Inserted as raw markup, so these anchors have no Blazor click handlers and simply point
        /// to "#".
        /// </summary>
        private const string UserMenuMarkup =
            "<div class=\"origin-top-right absolute right-0 mt-2 w-48 rounded-md shadow-lg py-1 bg-white ring-1 ring-black ring-opacity-5 focus:outline-none\" role=\"menu\" aria-orientation=\"vertical\" aria-labelledby=\"user-menu-button\" tabindex=\"-1\">" +
            "<a href=\"#\" class=\"block px-4 py-2 text-sm text-gray-700\" role=\"menuitem\" tabindex=\"-1\" id=\"user-menu-item-0\"> Your Profile </a>\n" +
            "<a href=\"#\" class=\"block px-4 py-2 text-sm text-gray-700\" role=\"menuitem\" tabindex=\"-1\" id=\"user-menu-item-1\"> Settings </a>\n" +
            "<a href=\"#\" class=\"block px-4 py-2 text-sm text-gray-700\" role=\"menuitem\" tabindex=\"-1\" id=\"user-menu-item-2\"> Sign out </a></div>";

        private const string MobileUserMenuMarkup =
            "<div class=\"mt-3 space-y-1\">" +
            "<a href=\"#\" class=\"block px-4 py-2 text-base font-medium text-gray-500 hover:text-gray-800 hover:bg-gray-100\"> Your Profile </a>\n" +
            "<a href=\"#\" class=\"block px-4 py-2 text-base font-medium text-gray-500 hover:text-gray-800 hover:bg-gray-100\"> Settings </a>\n" +
            "<a href=\"#\" class=\"block px-4 py-2 text-base font-medium text-gray-500 hover:text-gray-800 hover:bg-gray-100\"> Sign out </a></div>";

        /// <summary>
        /// Holds both the bars icon, shown through the block class, and the cross icon, which
        /// carries the hidden class.
        /// </summary>
        private const string MobileMenuIconsMarkup =
            "<span class=\"sr-only\">Open main menu</span>\n" +
            "<svg class=\"block h-6 w-6\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\" aria-hidden=\"true\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4 6h16M4 12h16M4 18h16\"></path></svg>\n" +
            "<svg class=\"hidden h-6 w-6\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\" aria-hidden=\"true\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M6 18L18 6M6 6l12 12\"></path></svg>";

        /// <summary>
        /// Each call site uses its own fixed sequence number so the renderer can match frames
        /// between renders. The conditional blocks keep their own numbers (25, and 35 to 54), so
        /// they can appear or vanish without renumbering their siblings. Every OpenElement must
        /// pair with a CloseElement in order, or later content nests inside the wrong element.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "bg-white border-b border-gray-200 shadow");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "max-w-7xl mx-auto px-4 sm:px-6 lg:px-8");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex justify-between h-16");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "flex-shrink-0 flex items-center");
            builder.AddMarkupContent(10, LogoMarkup);
            // The product name comes from the localizer. A missing key returns the key itself, so
            // an absent resource shows "zenleRen365" rather than failing.
            builder.AddContent(11, Loc["zenleRen365"].Value);
            builder.AddMarkupContent(12, "&reg;");
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "hidden sm:-my-px sm:ml-6 sm:flex sm:space-x-8");
            // The sequence passed here becomes the region number in RenderNavLink, so each link
            // needs a distinct value in this builder.
            RenderNavLink(builder, 15, "dashboard", "/", "Dashboard", false);

            // The context argument is unused. linksBuilder is a separate builder for the child
            // content, so sequences restart at 0 there. With no NotAuthorized content set,
            // AuthorizeView renders nothing for anonymous users, and it needs a cascading
            // authentication state from an ancestor.
            RenderFragment<AuthenticationState> authorizedLinks = context => linksBuilder =>
            {
                RenderNavLink(linksBuilder, 0, "scheduler", "/Scheduler", "Meetings", false);
                RenderNavLink(linksBuilder, 1, "actionitems", "/ActionItems", "ActionItems", false);
                RenderNavLink(linksBuilder, 2, "projects", "/Projects", "Projects", false);
                RenderNavLink(linksBuilder, 3, "settings", "/Settings", "Settings", false);
                RenderNavLink(linksBuilder, 4, "agendas", "/Agendas", "Agendas", false);
                RenderNavLink(linksBuilder, 5, "meetingrecordings", "/MeetingRecordings", "Recordings", false);
            };
            builder.OpenComponent<AuthorizeView>(16);
            builder.AddAttribute(17, "Authorized", authorizedLinks);
            builder.CloseComponent();

            RenderNavLink(builder, 18, "about", "/About", "About", false);
            // These two closes end the link row opened at sequence 13 and the left flex group
            // opened at 6, so the right-hand group that follows is their sibling inside the flex
            // row.
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "hidden sm:ml-6 sm:flex sm:items-center");
            builder.AddMarkupContent(21, NotificationsButtonMarkup);
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "ml-3 relative");
            // ZenleRenLoginDisplay appears here and again in the mobile panel, so two instances
            // exist while the mobile menu is open.
            builder.OpenComponent<ZenleRenLoginDisplay>(24);
            builder.CloseComponent();
            // Placed after the login display inside the relative wrapper, which lets the absolute,
            // right-aligned menu position itself under it.
            if (dropdownextended)
            {
                builder.AddMarkupContent(25, UserMenuMarkup);
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "-mr-2 flex items-center sm:hidden");
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            // An EventCallback bound to this component already re-renders it after the handler
            // runs; StateHasChanged requests a render too.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                showMobile = !showMobile;
                StateHasChanged();
            }));
            builder.AddAttribute(31, "class", "bg-white inline-flex items-center justify-center p-2 rounded-md text-gray-400 hover:text-gray-500 hover:bg-gray-100 focus:outline-none focus:ring-2 focus:ring-offset-2 focus:ring-indigo-500");
            builder.AddAttribute(32, "aria-controls", "mobile-menu");
            builder.AddAttribute(33, "aria-expanded", "false");
            builder.AddMarkupContent(34, MobileMenuIconsMarkup);
            builder.CloseElement();
            builder.CloseElement();

            // These close the flex row (sequence 4) and the centered container (2). The mobile
            // panel therefore sits directly under nav, spanning its full width.
            builder.CloseElement();
            builder.CloseElement();

            if (showMobile)
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "sm:hidden");
                builder.AddAttribute(37, "id", "mobile-menu");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "pt-2 pb-3 space-y-1");
                // The mobile list repeats the desktop links with mobile set to true. Dashboard is
                // sequence 40 and About is 47, so adding a link here means choosing numbers that
                // don't collide.
                RenderNavLink(builder, 40, "dashboard", "/", "Dashboard", true);
                RenderNavLink(builder, 41, "scheduler", "/Scheduler", "Meetings", true);
                RenderNavLink(builder, 42, "actionitems", "/ActionItems", "ActionItems", true);
                RenderNavLink(builder, 43, "projects", "/Projects", "Projects", true);
                RenderNavLink(builder, 44, "settings", "/Settings", "Settings", true);
                RenderNavLink(builder, 45, "agendas", "/Agendas", "Agendas", true);
                RenderNavLink(builder, 46, "meetingrecordings", "/MeetingRecordings", "Recordings", true);
                RenderNavLink(builder, 47, "about", "/About", "About", true);
                builder.CloseElement();

                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "pt-4 pb-3 border-t border-gray-200");
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "flex items-center px-4");
                builder.OpenComponent<ZenleRenLoginDisplay>(52);
                builder.CloseComponent();
                builder.AddMarkupContent(53, MobileNotificationsButtonMarkup);
                builder.CloseElement();
                if (dropdownextended)
                {
                    builder.AddMarkupContent(54, MobileUserMenuMarkup);
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the nav opened at sequence 0.
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one anchor inside a region keyed by the caller's sequence, so its inner numbers 0
        /// to 5 cannot clash with the caller's. For example, with currentPage "projects", a call
        /// with page "projects" and mobile false gets DesktopActiveClass and aria-current="page",
        /// and every other link gets the inactive class. The click handler captures page and mobile
        /// for this call. It sets currentPage and, on mobile, hides the panel, while the href still
        /// performs the navigation.
        /// </summary>
        private void RenderNavLink(RenderTreeBuilder builder, int sequence, string page, string href, string textKey, bool mobile)
        {
            bool active = currentPage == page;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", href);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                currentPage = page;
                if (mobile)
                {
                    showMobile = false;
                }
            }));
            if (mobile)
            {
                builder.AddAttribute(3, "class", active ? MobileActiveClass : MobileInactiveClass);
            }
            else
            {
                builder.AddAttribute(3, "class", active ? DesktopActiveClass : DesktopInactiveClass);
            }
            if (active)
            {
                // Only the active link carries aria-current; the others omit it, leaving attribute
                // sequence 4 unused.
                builder.AddAttribute(4, "aria-current", "page");
            }
            // The label is looked up on every render, so it follows the localizer's current
            // culture.
            builder.AddContent(5, Loc[textKey].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
