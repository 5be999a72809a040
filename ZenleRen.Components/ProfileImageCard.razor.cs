/*
 * Renders a profile summary card for a Microsoft Graph User passed in by the parent: an optional
 * photo, the display name, the job title and a list of labelled values. BuildRenderTree writes the
 * outer markup with fixed sequence numbers and calls AddListItem three times, and each call
 * reserves eight numbers from its base. Labels are localized by key, while the values are the
 * user's office location and the two counters supplied as parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;


namespace ZenleRen.Components

{


    public class ProfileImageCard : ComponentBase
    {

        /// <summary>
        /// Image source for the avatar; when it is null, the img element is left out.
        /// </summary>
        [Parameter]
        public string photo { get; set; }

        [Parameter]
        public User user { get; set; }

        /// <summary>
        /// Shown as-is in the list, and stays 0 when the parent does not set it.
        /// </summary>
        [Parameter]
        public int ActionItems { get; set; } = 0;

        [Parameter]
        public int Activities { get; set; } = 0;

        [Inject]
        Microsoft.Extensions.Localization.IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject]
        ZenleRenUser thisUser { get; set; }

        [Inject]
        ActivityLogService _logger { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card card-primary card-outline");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body box-profile");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "text-center");
            // When the photo is skipped, numbers 6 to 9 go unused, so the frames that follow keep
            // the same sequence whether or not a photo is present.
            if (photo != null)
            {
                builder.OpenElement(6, "img");
                builder.AddAttribute(7, "class", "profile-user-img img-fluid img-circle");
                builder.AddAttribute(8, "src", photo);
                builder.AddAttribute(9, "alt", "User profile picture");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(10, "\n\n        ");
            builder.OpenElement(11, "h3");
            builder.AddAttribute(12, "class", "profile-username text-center");
            // user is dereferenced without a null check, so the parent must supply it before this
            // component renders.
            builder.AddContent(13, user.DisplayName);
            builder.CloseElement();

            builder.AddMarkupContent(14, "\n\n        ");
            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "class", "text-muted text-center");
            builder.AddContent(17, user.JobTitle);
            builder.CloseElement();

            builder.AddMarkupContent(18, "\n\n        ");
            builder.OpenElement(19, "ul");
            builder.AddAttribute(20, "class", "list-group list-group-unbordered mb-3");
            // Each list item uses eight numbers, so the three calls start at 21, 30 and 39, with
            // one number between them for the whitespace markup.
            AddListItem(builder, 21, "Location", user.OfficeLocation);
            builder.AddMarkupContent(29, "\n            ");
            AddListItem(builder, 30, "ActionItems", ActionItems);
            builder.AddMarkupContent(38, "\n            ");
            AddListItem(builder, 39, "Activities", Activities);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes an li with a bold localized label, followed by the value in a right-floated link
        /// element. value is typed as object so that both the string location and the int counters
        /// can pass through AddContent, which renders their text form.
        /// </summary>
        private void AddListItem(RenderTreeBuilder builder, int seq, string labelKey, object value)
        {
            builder.OpenElement(seq, "li");
            builder.AddAttribute(seq + 1, "class", "list-group-item");
            builder.OpenElement(seq + 2, "b");
            builder.AddContent(seq + 3, Loc[labelKey]);
            builder.CloseElement();
            builder.AddContent(seq + 4, " ");
            builder.OpenElement(seq + 5, "a");
            builder.AddAttribute(seq + 6, "class", "float-right");
            builder.AddContent(seq + 7, value);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
