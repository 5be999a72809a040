/*
 * Shows a dialog form for creating or editing one MeetingDecision, with a required title, a
 * description and a four-way status choice. Text fields write straight into the model through
 * their ValueChanged callbacks. Status is kept twice: as the model's enum and as an int from 1 to
 * 4 that drives the radio list. OnParametersSet maps the enum to the int, and RBChanged maps the
 * int back to the enum. Saving closes the injected dialog service with the edited model as its
 * result, and cancelling closes it with null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace ZenleRen.Components
{
    public class AddDecision : ComponentBase
    {
        /// <summary>
        /// Injected services; of these, only the localizer and the injected dialog service are used
        /// by the shown code.
        /// </summary>
        [Inject] ZenleRenUser thisUser { get; set; }
        [Inject] ActivityLogService _logger { get; set; }
        [Inject] IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        [Inject] DialogService _dialogService { get; set; }
        /// <summary>
        /// Closing goes through the injected _dialogService rather than this parameter.
        /// </summary>
        [Parameter] public DialogService DialogService { get; set; }
        /// <summary>
        /// Edits are applied to this instance in place. A caller that passes its own decision sees
        /// the changes even when the dialog is cancelled.
        /// </summary>
        [Parameter] public MeetingDecision model { get; set; } = new();
        [Parameter] public IMeeting runningMeeting { get; set; }
        /// <summary>
        /// Radio-list value, where 1 means Agreed, 2 Pending, 3 Rejected and 4 New. It starts at 4
        /// so a fresh model opens with New selected.
        /// </summary>
        int DecisionStatus { get; set; } = 4;
        /// <summary>
        /// Runs each time the parent supplies parameters, so the radio selection follows the
        /// current model. A status outside the four cases leaves DecisionStatus at its previous
        /// value, which is 4 on first use.
        /// </summary>
        protected override void OnParametersSet()
        {
            switch (model.Status)
            {
                case MeetingDecisionStatus.Agreed:
                    DecisionStatus = 1;
                    break;
                case MeetingDecisionStatus.Pending:
                    DecisionStatus = 2;
                    break;
                case MeetingDecisionStatus.Rejected:
                    DecisionStatus = 3;
                    break;
                case MeetingDecisionStatus.New:
                    DecisionStatus = 4;
                    break;
            }
            base.OnParametersSet();
        }
        /// <summary>
        /// Wired to the form's Submit, which RadzenTemplateForm raises only once validation passes,
        /// so a blank title never reaches here.
        /// </summary>
        void OnSubmit()
        {
            _dialogService.Close(model);
        }
        /// <summary>
        /// Keeps the int and the enum in step. For example, choosing Rejected passes 3, which sets
        /// DecisionStatus to 3 and model.Status to Rejected. A value outside 1 to 4 updates
        /// DecisionStatus but leaves model.Status unchanged. StateHasChanged only queues a render,
        /// so the model is already updated by the time that render runs.
        /// </summary>
        void RBChanged(int? value)
        {
            // The radio list reports a plain int that converts to int?, so the null guard is not
            // reached from this form.
            if (value is not null)
            {
                DecisionStatus = (int)value;
                StateHasChanged();
                switch (value)
                {
                    case 1:
                        model.Status = MeetingDecisionStatus.Agreed;
                        break;
                    case 2:
                        model.Status = MeetingDecisionStatus.Pending;
                        break;
                    case 3:
                        model.Status = MeetingDecisionStatus.Rejected;
                        break;
                    case 4:
                        model.Status = MeetingDecisionStatus.New;
                        break;
                }
            }
        }
        /// <summary>
        /// A null result lets the opener of the dialog tell a cancel apart from a save.
        /// </summary>
        void Cancel()
        {
            _dialogService.Close(null);
        }

        /// <summary>
        /// Builds the markup by hand. The sequence numbers must stay fixed literals in source
        /// order, because Blazor's diff matches frames by them across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTemplateForm<MeetingDecision>>(0);
            builder.AddAttribute(1, "Data", model);
            builder.AddAttribute(2, "Submit", EventCallback.Factory.Create<MeetingDecision>(this, OnSubmit));
            // The form hands its EditContext to this fragment, but the fields below read and write
            // the model directly.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenElement(4, "div");
                form.AddAttribute(5, "class", "row");
                form.AddAttribute(6, "style", "margin-bottom: 16px");
                form.OpenElement(7, "div");
                form.AddAttribute(8, "class", "col-md-12");
                form.OpenComponent<RadzenLabel>(9);
                form.AddAttribute(10, "Text", (string)Loc["Title"]);
                form.CloseComponent();
                form.AddMarkupContent(11, "\n            ");
                form.OpenComponent<RadzenTextBox>(12);
                form.AddAttribute(13, "Name", "Title");
                form.AddAttribute(14, "Style", "width:100%;");
                form.AddAttribute(15, "Value", model.Title);
                form.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Title = value));
                // ValueExpression tells the form which model property this input is bound to for
                // validation.
                form.AddAttribute(17, "ValueExpression", (Expression<Func<string>>)(() => model.Title));
                form.CloseComponent();
                form.AddMarkupContent(18, "\n            ");
                form.OpenComponent<RadzenRequiredValidator>(19);
                form.AddAttribute(20, "Text", (string)Loc["DecistionTitleValidator"]);
                // This must match the text box Name "Title", or the required check has nothing to
                // attach to.
                form.AddAttribute(21, "Component", "Title");
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(22, "\n    ");

                form.OpenElement(23, "div");
                form.AddAttribute(24, "class", "row");
                form.AddAttribute(25, "style", "margin-bottom: 16px");
                form.OpenElement(26, "div");
                form.AddAttribute(27, "class", "col-md-12");
                form.OpenComponent<RadzenLabel>(28);
                form.AddAttribute(29, "Text", (string)Loc["Description"]);
                form.CloseComponent();
                form.AddMarkupContent(30, "\n            ");
                form.OpenComponent<RadzenTextArea>(31);
                form.AddAttribute(32, "Name", "Description");
                form.AddAttribute(33, "Style", "width:100%;");
                form.AddAttribute(34, "Value", model.Description);
                form.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Description = value));
                form.AddAttribute(36, "ValueExpression", (Expression<Func<string>>)(() => model.Description));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(37, "\n    ");

                form.OpenElement(38, "div");
                form.AddAttribute(39, "class", "row");
                form.AddAttribute(40, "style", "margin-bottom: 16px");
                form.OpenElement(41, "div");
                form.AddAttribute(42, "class", "col-12");
                form.OpenComponent<RadzenLabel>(43);
                form.AddAttribute(44, "Text", "Status");
                form.CloseComponent();
                form.AddMarkupContent(45, "\n            ");
                form.OpenComponent<RadzenRadioButtonList<int>>(46);
                // Rendering from DecisionStatus means the selection reflects the latest RBChanged
                // or OnParametersSet mapping.
                form.AddAttribute(47, "Value", DecisionStatus);
                form.AddAttribute(48, "Change", EventCallback.Factory.Create<int>(this, (int args) => RBChanged(args)));
                form.AddAttribute(49, "Items", (RenderFragment)(items =>
                {
                    items.OpenComponent<RadzenRadioButtonListItem<int>>(50);
                    items.AddAttribute(51, "Text", (string)Loc["Agreed"]);
                    items.AddAttribute(52, "Value", 1);
                    items.CloseComponent();
                    items.AddMarkupContent(53, "\n                    ");
                    items.OpenComponent<RadzenRadioButtonListItem<int>>(54);
                    items.AddAttribute(55, "Text", (string)Loc["Pending"]);
                    items.AddAttribute(56, "Value", 2);
                    items.CloseComponent();
                    items.AddMarkupContent(57, "\n                    ");
                    items.OpenComponent<RadzenRadioButtonListItem<int>>(58);
                    items.AddAttribute(59, "Text", (string)Loc["Rejected"]);
                    items.AddAttribute(60, "Value", 3);
                    items.CloseComponent();
                    items.AddMarkupContent(61, "\n                    ");
                    items.OpenComponent<RadzenRadioButtonListItem<int>>(62);
                    items.AddAttribute(63, "Text", (string)Loc["New"]);
                    // Item values 1 to 4 must match the cases in OnParametersSet and RBChanged.
                    items.AddAttribute(64, "Value", 4);
                    items.CloseComponent();
                }));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(65, "\n    ");

                form.OpenElement(66, "div");
                form.AddAttribute(67, "class", "row");
                form.OpenElement(68, "div");
                form.AddAttribute(69, "class", "col-3");
                form.AddAttribute(70, "style", "float:left;");
                form.OpenComponent<RadzenButton>(71);
                // Cancel is a plain click handler, so it closes the dialog without running form
                // validation.
                form.AddAttribute(72, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => Cancel()));
                form.AddAttribute(73, "Text", (string)Loc["Cancel"]);
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(74, "\n        ");
                form.OpenElement(75, "div");
                form.AddAttribute(76, "class", "col-9");
                form.OpenComponent<RadzenButton>(77);
                // A submit-type button submits the enclosing form, which validates and then calls
                // OnSubmit.
                form.AddAttribute(78, "ButtonType", ButtonType.Submit);
                form.AddAttribute(79, "Text", (string)Loc["Save"]);
                form.AddAttribute(80, "style", "float:right;");
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
