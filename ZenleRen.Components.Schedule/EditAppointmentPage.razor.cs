/*
 * Renders a dialog form for entering an appointment's title, start, end, location and details, and
 * hands the result back through the DialogService parameter. OnParametersSet copies the Start and
 * End parameters into a single model instance. The form fields then edit that instance in place
 * through their ValueChanged and DateChanged callbacks. The Radzen template form raises Submit
 * after its validators pass, and OnSubmit closes the dialog with the model; Cancel closes it with
 * null, so the opener can tell a save from a cancel.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Radzen;
using Radzen.Blazor;
using Microsoft.AspNetCore.Components.Forms;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule;

public class EditAppointmentPage : ComponentBase{

    [Inject]
    ZenleRenUser thisUser{get;set;}

    [Inject]
    DialogService _dialogService{get;set;}

    [Inject]
    IStringLocalizer<zenleRen365Strings> Loc{get;set;}



    [Parameter]
    public DateTime Start{get;set;}

    [Parameter]
    public DateTime End{get;set;}

    [Parameter]
    public DialogService? DialogService{get;set;}

    /// <summary>
    /// One model instance lives as long as the component. It is given to the form as Data and every
    /// field callback writes into it, so the object passed to Close is this same instance holding
    /// the edited values.
    /// </summary>
    ZenleRenAppointment model = new ZenleRenAppointment();
 

    /// <summary>
    /// Runs each time the parent supplies parameters. Start and End on the model are overwritten
    /// with the parameter values on every such pass, while Title, Location and Details keep
    /// whatever the user has typed.
    /// </summary>
    protected override void OnParametersSet()
    {
        model.Start = Start;
        model.End = End;
    }
 
    /// <summary>
    /// The parameter hides the field, but the form passes back its Data, which is the field
    /// instance. Closing goes through the DialogService parameter rather than the injected
    /// _dialogService, so the opener has to pass that parameter in.
    /// </summary>
    void OnSubmit(ZenleRenAppointment model)
    {
        DialogService.Close(model);
    }
 
 
    /// <summary>
    /// A null dialog result lets an awaiting caller tell cancel apart from save.
    /// </summary>
    void Cancel()
    {
        DialogService.Close(null);
    }

    /// <summary>
    /// Builds the form directly with RenderTreeBuilder. Each sequence number is a constant tied to
    /// its call site so the renderer can match frames between renders. Keep them unique and
    /// unchanged within a builder when editing the markup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTemplateForm<ZenleRenAppointment>>(0);
        builder.AddAttribute(1, "Data", model);
        builder.AddAttribute(2, "Submit", EventCallback.Factory.Create<ZenleRenAppointment>(this, OnSubmit));
        // ChildContent is a RenderFragment<EditContext>; the context argument is not used, and the
        // inner builder writes the layout rows.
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
            // The Name "Title" is what the RadzenRequiredValidator's Component attribute refers
            // to; renaming one without the other detaches the validator from this box.
            form.OpenComponent<RadzenTextBox>(12);
            form.AddAttribute(13, "Name", "Title");
            form.AddAttribute(14, "Style", "width:100%;");
            form.AddAttribute(15, "Value", model.Title);
            form.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Title = value));
            // ValueExpression tells the EditContext which field this input edits, which validation
            // needs to attach its state to the Title field.
            form.AddAttribute(17, "ValueExpression", (Expression<Func<string>>)(() => model.Title));
            form.CloseComponent();
            form.OpenComponent<RadzenRequiredValidator>(19);
            form.AddAttribute(20, "Text", (string)Loc["MeetingTitleRequired"]);
            form.AddAttribute(21, "Component", "Title");
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();

            form.OpenElement(23, "div");
            form.AddAttribute(24, "class", "row");
            form.AddAttribute(25, "style", "margin-bottom: 16px");
            form.OpenElement(26, "div");
            form.AddAttribute(27, "class", "col-md-6");
            form.OpenComponent<RadzenLabel>(28);
            form.AddAttribute(29, "Text", (string)Loc["Start"]);
            form.CloseComponent();
            // DateTime input mode lets the user pick both a date and a time. DateChanged writes
            // the choice straight into model.Start, and the End picker below works the same way
            // for model.End.
            form.OpenComponent<Blazorise.DateEdit<DateTime>>(31);
            form.AddAttribute(32, "InputMode", Blazorise.DateInputMode.DateTime);
            form.AddAttribute(33, "Date", model.Start);
            form.AddAttribute(34, "DateChanged", EventCallback.Factory.Create<DateTime>(this, value => model.Start = value));
            form.AddAttribute(35, "DateExpression", (Expression<Func<DateTime>>)(() => model.Start));
            form.CloseComponent();
            form.CloseElement();
            form.OpenElement(37, "div");
            form.AddAttribute(38, "class", "col-md-6");
            form.OpenComponent<RadzenLabel>(39);
            form.AddAttribute(40, "Text", (string)Loc["End"]);
            form.CloseComponent();
            form.OpenComponent<Blazorise.DateEdit<DateTime>>(42);
            form.AddAttribute(43, "InputMode", Blazorise.DateInputMode.DateTime);
            form.AddAttribute(44, "Date", model.End);
            form.AddAttribute(45, "DateChanged", EventCallback.Factory.Create<DateTime>(this, value => model.End = value));
            form.AddAttribute(46, "DateExpression", (Expression<Func<DateTime>>)(() => model.End));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();

            form.OpenElement(48, "div");
            form.AddAttribute(49, "class", "row");
            form.AddAttribute(50, "style", "margin-bottom: 16px");
            form.OpenElement(51, "div");
            form.AddAttribute(52, "class", "col-md-12");
            form.OpenComponent<RadzenLabel>(53);
            form.AddAttribute(54, "Text", (string)Loc["Location"]);
            form.CloseComponent();
            form.OpenComponent<RadzenTextBox>(56);
            form.AddAttribute(57, "Name", "Location");
            form.AddAttribute(58, "Style", "width:100%;");
            form.AddAttribute(59, "Value", model.Location);
            form.AddAttribute(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Location = value));
            form.AddAttribute(61, "ValueExpression", (Expression<Func<string>>)(() => model.Location));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();

            form.OpenElement(63, "div");
            form.AddAttribute(64, "class", "row");
            form.AddAttribute(65, "style", "margin-bottom: 16px");
            form.OpenElement(66, "div");
            form.AddAttribute(67, "class", "col-md-12");
            form.OpenComponent<RadzenLabel>(68);
            form.AddAttribute(69, "Text", (string)Loc["Details"]);
            form.CloseComponent();
            form.OpenComponent<RadzenTextArea>(71);
            form.AddAttribute(72, "Name", "Details");
            form.AddAttribute(73, "Style", "width:100%;");
            form.AddAttribute(74, "Value", model.Details);
            form.AddAttribute(75, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Details = value));
            form.AddAttribute(76, "ValueExpression", (Expression<Func<string>>)(() => model.Details));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();

            // Cancel is a plain button that calls Cancel without submitting, so no validation
            // runs. Save is a submit button, which goes through the form's Submit callback to
            // OnSubmit.
            form.OpenElement(78, "div");
            form.AddAttribute(79, "class", "row");
            form.OpenElement(80, "div");
            form.AddAttribute(81, "class", "col-md-3");
            form.OpenComponent<RadzenButton>(82);
            form.AddAttribute(83, "Text", (string)Loc["Cancel"]);
            form.AddAttribute(84, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => Cancel()));
            form.CloseComponent();
            form.CloseElement();
            form.OpenElement(86, "div");
            form.AddAttribute(87, "class", "col");
            form.OpenComponent<RadzenButton>(88);
            form.AddAttribute(89, "ButtonType", ButtonType.Submit);
            form.AddAttribute(90, "Text", (string)Loc["Save"]);
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
        }));
        builder.CloseComponent();
    }

}
