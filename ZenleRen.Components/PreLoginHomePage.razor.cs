/*
 * Renders the landing page shown before sign-in by building the render tree in code rather than
 * from markup. BuildRenderTree lays out a first row of two button cards and a second row of three
 * columns of text cards. It delegates to AddLoginCard, AddCard, AddHeading and AddParagraph, and
 * each of these takes a base sequence number and uses fixed offsets from it. All card text is
 * looked up by key through the injected localizer, so the page holds keys rather than display
 * strings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen.Blazor;
using ZenleRen365.Shared;

namespace ZenleRen.Components

{


    public class PreLoginHomePage : ComponentBase
    {
        [Inject]
        NavigationManager _navman { get; set; }

        [Inject]
        ZenleRenUser thisUser { get; set; }

        [Inject]
        ActivityLogService _logger { get; set; }

        [Inject]
        Microsoft.Extensions.Localization.IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed constants chosen so that no two frames in this builder
            // share one. After each helper call, numbering resumes just past the block that helper
            // reserves: the login card at 2 takes 2 to 16, so the markup after it starts at 17.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            AddLoginCard(builder, 2, "green", "Login", "ForExisting");
            builder.AddMarkupContent(17, "\n    ");
            // The second login card starts at 18 and takes 18 to 32, which is why the next number
            // used below is 33.
            AddLoginCard(builder, 18, "indigo", "SignUp", "ForNew");
            builder.CloseElement();

            builder.AddMarkupContent(33, "\n");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "row");

            // This first column stacks two full-width cards in separate rows, while the other two
            // columns of the row each hold a single card directly.
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "col-xl-4");

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "row");
            // AddCard takes 40 to 43 for its wrapper, so the card body starts at 44; the heading
            // then takes 46 to 51 and the paragraph takes 53 and 54.
            AddCard(builder, 40, "col-12 py-2", card =>
            {
                card.OpenElement(44, "div");
                card.AddAttribute(45, "align", "center");
                AddHeading(card, 46, "translate", "InMultiple");
                card.AddMarkupContent(52, "\n                        ");
                AddParagraph(card, 53, "AllDocuments");
                card.CloseElement();
            });
            builder.CloseElement();

            builder.AddMarkupContent(55, "\n        ");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "row");
            AddCard(builder, 58, "col-12 py-2", card =>
            {
                card.OpenElement(62, "div");
                card.AddAttribute(63, "align", "center");
                AddHeading(card, 64, "system_update", "LatestTech");
                card.AddMarkupContent(70, "\n                ");
                AddParagraph(card, 71, "DevelopedUsing");
                card.CloseElement();
            });
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(73, "\n  \n    ");
            AddCard(builder, 74, "col-xl-4 py-2", card =>
            {
                card.OpenElement(78, "div");
                card.AddAttribute(79, "align", "center");
                AddHeading(card, 80, "vpn_key", "DataSov");
                card.AddMarkupContent(86, "\n                ");
                AddParagraph(card, 87, "YourData");
                card.AddMarkupContent(89, "\n                ");
                card.OpenElement(90, "p");
                card.AddContent(91, Loc["zenleRen365"]);
                // The registered mark is added as text content, not markup, so it is HTML-encoded
                // rather than parsed.
                card.AddContent(92, "® ");
                card.AddContent(93, Loc["MeetingBinder"]);
                card.CloseElement();
                card.CloseElement();
            });

            builder.AddMarkupContent(94, "\n      ");
            AddCard(builder, 95, "col-xl-4 py-2", card =>
            {
                card.OpenElement(99, "div");
                card.AddAttribute(100, "align", "center");
                AddHeading(card, 101, "new_releases", "ComingSoon");
                card.AddMarkupContent(107, "\n                ");
                card.OpenElement(108, "p");
                card.AddContent(109, Loc["zenleren365"]);
                card.AddContent(110, "® ");
                card.AddContent(111, Loc["CS1"]);
                card.CloseElement();
                // Paragraphs CS2 to CS8 are emitted in a loop, and each pass needs three numbers:
                // one for the whitespace markup and two for AddParagraph. The base therefore moves
                // by three per item, so item 2 gets 112 to 114 and item 8 gets 130 to 132. Because
                // the numbers depend only on item, each paragraph keeps the same sequence on every
                // render.
                for (int item = 2; item <= 8; item++)
                {
                    int seq = 112 + (item - 2) * 3;
                    card.AddMarkupContent(seq, "\n                ");
                    AddParagraph(card, seq + 1, "CS" + item);
                }
                card.CloseElement();
            });

            builder.CloseElement();
        }

        /// <summary>
        /// Emits a column div wrapping a ZenleRenCard. Uses seq..seq+3, so callers must leave at
        /// least four numbers free.
        /// </summary>
        private void AddCard(RenderTreeBuilder builder, int seq, string columnClass, RenderFragment contents)
        {
            builder.OpenElement(seq, "div");
            builder.AddAttribute(seq + 1, "class", columnClass);
            builder.OpenComponent<ZenleRenCard>(seq + 2);
            // The contents fragment is not rendered here; it is handed to the card component as
            // its CardContents parameter.
            builder.AddAttribute(seq + 3, "CardContents", contents);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds one of the top call-to-action cards: a centred button with a lock icon and a
        /// localized caption, followed by a localized paragraph. It uses seq to seq+14: four
        /// numbers for AddCard, seq+4 to seq+12 for the button block, and seq+13 and seq+14 for
        /// AddParagraph.
        /// </summary>
        private void AddLoginCard(RenderTreeBuilder builder, int seq, string colour, string buttonKey, string textKey)
        {
            AddCard(builder, seq, "col-xl-6 col-l5-6 col-12 py-2", card =>
            {
                card.OpenElement(seq + 4, "div");
                card.AddAttribute(seq + 5, "align", "center");
                card.OpenElement(seq + 6, "button");
                card.AddAttribute(seq + 7, "type", "submit");
                // Creating the callback with this as its receiver routes the click through this
                // component, and the click navigates to the authentication/login route.
                card.AddAttribute(seq + 8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navman.NavigateTo("authentication/login")));
                // The colour name is spliced into the utility class names; for green this yields
                // bg-green-600, hover:bg-green-700 and focus:ring-green-500.
                card.AddAttribute(seq + 9, "class", $"group relative w-full flex justify-center py-2 px-4 border border-transparent text-sm font-medium rounded-md text-white bg-{colour}-600 hover:bg-{colour}-700 focus:outline-none focus:ring-2 focus:ring-offset-2 focus:ring-{colour}-500");
                // This string is inserted as raw markup without encoding, so colour reaches it
                // unescaped; the only values passed in are the literals green and indigo from
                // BuildRenderTree.
                card.AddMarkupContent(seq + 10, $"<span class=\"absolute left-0 inset-y-0 flex items-center pl-3\"><svg class=\"h-5 w-5 text-{colour}-500 group-hover:text-{colour}-400\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" aria-hidden=\"true\"><path fill-rule=\"evenodd\" d=\"M5 9V7a5 5 0 0110 0v2a2 2 0 012 2v5a2 2 0 01-2 2H5a2 2 0 01-2-2v-5a2 2 0 012-2zm8-2v2H7V7a3 3 0 016 0z\" clip-rule=\"evenodd\"></path></svg></span>\n          ");
                card.AddContent(seq + 11, Loc[buttonKey]);
                card.CloseElement();
                card.AddMarkupContent(seq + 12, "\n                ");
                AddParagraph(card, seq + 13, textKey);
                card.CloseElement();
            });
        }

        /// <summary>
        /// Writes an h3 holding a span with a RadzenIcon named by icon, a space and the localized
        /// title. It uses seq to seq+5, so callers must leave six numbers free.
        /// </summary>
        private void AddHeading(RenderTreeBuilder card, int seq, string icon, string titleKey)
        {
            card.OpenElement(seq, "h3");
            card.OpenElement(seq + 1, "span");
            card.OpenComponent<RadzenIcon>(seq + 2);
            card.AddAttribute(seq + 3, "Icon", icon);
            card.CloseComponent();
            card.AddContent(seq + 4, " ");
            card.AddContent(seq + 5, Loc[titleKey]);
            card.CloseElement();
            card.CloseElement();
        }

        /// <summary>
        /// Writes one paragraph with the text looked up by textKey, using seq and seq+1.
        /// </summary>
        private void AddParagraph(RenderTreeBuilder card, int seq, string textKey)
        {
            card.OpenElement(seq, "p");
            card.AddContent(seq + 1, Loc[textKey]);
            card.CloseElement();
        }

    }
}
