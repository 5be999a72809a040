// Stand-in for Blazorise's DateEdit, a paid-licence package that is not served here: only the
// members this project uses. It edits the bound value with the browser's own date input.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise
{
    public enum DateInputMode
    {
        Date,
        DateTime,
    }

    public class DateEdit<TValue> : ComponentBase
    {
        [Parameter] public DateInputMode InputMode { get; set; }
        [Parameter] public TValue Date { get; set; }
        [Parameter] public EventCallback<TValue> DateChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> DateExpression { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        private string Format => InputMode == DateInputMode.Date ? "yyyy-MM-dd" : "yyyy-MM-ddTHH:mm";

        private async Task OnChange(ChangeEventArgs args)
        {
            if (BindConverter.TryConvertTo<TValue>(args.Value?.ToString(), CultureInfo.InvariantCulture, out var value))
            {
                Date = value;
                await DateChanged.InvokeAsync(value);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddMultipleAttributes(1, Attributes);
            builder.AddAttribute(2, "type", InputMode == DateInputMode.Date ? "date" : "datetime-local");
            builder.AddAttribute(3, "class", "form-control");
            // Only a DateTime value is shown. Unlike Blazorise, a DateTimeOffset or DateOnly
            // renders an empty field.
            builder.AddAttribute(4, "value", Date is DateTime date ? date.ToString(Format, CultureInfo.InvariantCulture) : "");
            builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.CloseElement();
        }
    }
}
