/*
 * Builds, in code rather than markup, a dialog body in which the user picks a daily, weekly or
 * absolute monthly recurrence and a range (no end, a number of occurrences, or an end date), then
 * returns the result as a Microsoft Graph pattern and range. BuildRenderTree draws two cards and a
 * button row, and small helpers emit the Radzen and Blazorise inputs. Each input writes straight
 * back into a field of this component, and those fields are the only state. SaveClicked reads the
 * fields only when Save is pressed, so nothing is assembled while the user edits.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;

namespace ZenleRen.Components
{
    public class RecurrencePattern : ComponentBase
    {
        /// <summary>
        /// Supplies every visible label, looked up by key on each render, so a missing key shows
        /// whatever the localizer returns for it.
        /// </summary>
        [Inject] IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        [Inject] ZenleRenUser thisUser { get; set; }
        [Inject] ActivityLogService _logger { get; set; }
        /// <summary>
        /// Closes the dialog that hosts this component: with a result on Save, without one on
        /// Cancel.
        /// </summary>
        [Inject] DialogService _dialogService { get; set; }
        /// <summary>
        /// Only dueDate is read, and only in OnInitialized, where it seeds the range start and end
        /// dates.
        /// </summary>
        [Parameter] public DateTime startDate { get; set; } = DateTime.Now;
        [Parameter] public DateTime dueDate { get; set; } = DateTime.Now;
        /// <summary>
        /// 1 means daily, 2 weekly and 3 monthly, matching the radio button values and the cases in
        /// SaveClicked; the default of 2 makes the weekly editor show first.
        /// </summary>
        public int RecType { get; set; } = 2;
        public int[] Days { get; set; } = new int[] { 1, 2, 3, 4, 5 };
        IEnumerable<string> WhichDay = new string[] { "First", "Second", "Third", "Fourth", "Last" };
        /// <summary>
        /// The numbering here starts at Sunday = 1, unlike the 1-for-Monday values that the weekly
        /// checkbox list and getDaysOfWeek use, so the two numberings cannot be mixed.
        /// </summary>
        Dictionary<string,int> DayTypes = new Dictionary<string, int>
        {
            { "Sunday", 1 },
            { "Monday", 2 },
            { "Tuesday", 3 },
            { "Wednesday", 4 },
            { "Thursday", 5 },
            { "Friday", 6 },
            { "Saturday", 7 }
        };
        Dictionary<string, int> Months = new Dictionary<string, int>
        {
            { "January", 1 },
            { "February", 2 },
            { "March", 3 },
            { "April", 4 },
            { "May", 5 },
            { "June", 6 },
            { "July", 7 },
            { "August", 8 },
            { "September", 9 },
            { "October", 10 },
            { "November", 11 },
            { "December", 12 }
        };
        /// <summary>
        /// DailyDays, NumWeeks and occurances are each bound to a RadzenNumeric through AddNumeric
        /// and copied as they stand into the pattern or range on save.
        /// </summary>
        int DailyDays { get; set; } = 1;
        int NumWeeks { get; set; } = 1;
        /// <summary>
        /// Holds the checked weekday values, where 1 is Monday and 7 is Sunday, so the default of {
        /// 1 } preselects Monday.
        /// </summary>
        IEnumerable<int> DaysOfWeek { get; set; } = new List<int>() { 1 };
        /// <summary>
        /// OnRelativeMonthlyChecked and OnAbsoluteMonthlyChecked keep these two flags opposite to
        /// each other; SaveClicked does not read either one.
        /// </summary>
        bool relativeMonthlyChecked { get; set; } = true;
        bool absoluteMonthlyChecked { get; set; }
        /// <summary>
        /// Set when the component is constructed, so it holds the current day of the month and not
        /// the day of the due date.
        /// </summary>
        int absoluteMonthDay { get; set; } = DateTime.Now.Day;
        int absoluteMonthMonth { get; set; } = 1;
        /// <summary>
        /// The three range flags are meant to have one set at a time; the Change handlers below
        /// clear the other two when one is checked, and the default is no end.
        /// </summary>
        bool RangeEndNever { get; set; } = true;
        bool RangeEndBy { get; set; }
        bool RangeEndAfter { get; set; }
        /// <summary>
        /// These initial values last only until OnInitialized replaces both with values derived
        /// from dueDate.
        /// </summary>
        DateTime RecurrenceStart = DateTime.Now;
        DateTime RecurrenceEnd = DateTime.Now.AddYears(1);
        int occurances { get; set; } = 10;
        /// <summary>
        /// One pattern instance per component; SaveClicked fills in only the members that the
        /// chosen type needs and hands this same object back.
        /// </summary>
        Microsoft.Graph.Models.RecurrencePattern thisPattern { get; set; } = new Microsoft.Graph.Models.RecurrencePattern();
        /// <summary>
        /// Runs once, before the first render, so a later change to the dueDate parameter does not
        /// move dates the user has already seen.
        /// </summary>
        protected override void OnInitialized()
        {
            RecurrenceStart = dueDate;

            // Set a default recurrence end to be in 1-year from the task due date
            RecurrenceEnd = dueDate.AddYears(1);
        }
        /// <summary>
        /// Converts the editor fields into a Graph RecurrencePattern and RecurrenceRange, wraps
        /// both in a ZenleRenRecurrance and closes the dialog with it as the result.
        /// </summary>
        void SaveClicked()
        {
            switch (RecType)
            {
                // With DailyDays = 3, the result is Type Daily with Interval 3, which means every
                // third day.
                case 1: // Daily time period is every [x] days
                    thisPattern.Type = RecurrencePatternType.Daily;
                    thisPattern.Interval = DailyDays;
                    break;
                // With NumWeeks = 2 and DaysOfWeek { 1, 3 }, the result is Weekly, Interval 2, on
                // Monday and Wednesday.
                case 2: // Weekly time period is on the days of week chosen every [x] weeks
                    thisPattern.Type = RecurrencePatternType.Weekly;
                    thisPattern.Interval = NumWeeks;
                    thisPattern.DaysOfWeek = getDaysOfWeek();
                    break;
                // With absoluteMonthDay = 15 and absoluteMonthMonth = 2, the result is day 15 of
                // every second month; the relative and absolute monthly flags play no part here.
                case 3: // Monthly time period is every [x] day, every [y] months
                    thisPattern.Type = RecurrencePatternType.AbsoluteMonthly;
                    thisPattern.DayOfMonth = absoluteMonthDay;
                    thisPattern.Interval = absoluteMonthMonth;
                    break;
                // Any other RecType leaves Type, Interval and the day fields unset on the pattern.
                default:
                    break;
            }
            RecurrenceRange thisRecurrenceRange = new RecurrenceRange();
            // The range start comes from the Start field and keeps only the calendar date.
            // The time of day is discarded.
            thisRecurrenceRange.StartDate = new Microsoft.Kiota.Abstractions.Date(RecurrenceStart.Year, RecurrenceStart.Month, RecurrenceStart.Day);
            // The three checks are not exclusive and run in this order, so if several flags are
            // true the last one wins: EndDate overrides Numbered, which overrides NoEnd. If no
            // flag is true, Type stays unset.
            if(RangeEndNever)
            {
                thisRecurrenceRange.Type = RecurrenceRangeType.NoEnd;
            }
            if(RangeEndAfter)
            {
                thisRecurrenceRange.Type = RecurrenceRangeType.Numbered;
                thisRecurrenceRange.NumberOfOccurrences = occurances;
            }
            if (RangeEndBy)
            {
                thisRecurrenceRange.Type = RecurrenceRangeType.EndDate;
                // The end date is reduced to its calendar date in the same way as the start date.
                thisRecurrenceRange.EndDate = new Microsoft.Kiota.Abstractions.Date(RecurrenceEnd.Year, RecurrenceEnd.Month, RecurrenceEnd.Day);
            }
            // Close(result) returns this object to the code that opened the dialog through the
            // DialogService.
            ZenleRenRecurrance thisRecurrance = new ZenleRenRecurrance();
            thisRecurrance.Recurrance = thisPattern;
            thisRecurrance.RecurrenceRange = thisRecurrenceRange;
            _dialogService.Close(thisRecurrance);
        }
        /// <summary>
        /// Maps the 1-to-7 checkbox values to Graph weekdays, keeping the order of DaysOfWeek; for
        /// example { 1, 3, 7 } gives Monday, Wednesday, Sunday. Values outside 1 to 7 are skipped,
        /// and an empty selection gives an empty list.
        /// </summary>
        List<DayOfWeekObject?> getDaysOfWeek()
        {
            List<DayOfWeekObject?> thisReturn = new List<DayOfWeekObject?>();
            foreach(int dayNum in DaysOfWeek)
            {
                switch (dayNum)
                {
                    case 1:
                        thisReturn.Add(DayOfWeekObject.Monday);
                        break;
                    case 2:
                        thisReturn.Add(DayOfWeekObject.Tuesday);
                        break;
                    case 3:
                        thisReturn.Add(DayOfWeekObject.Wednesday);
                        break;
                    case 4:
                        thisReturn.Add(DayOfWeekObject.Thursday);
                        break;
                    case 5:
                        thisReturn.Add(DayOfWeekObject.Friday);
                        break;
                    case 6:
                        thisReturn.Add(DayOfWeekObject.Saturday);
                        break;
                    case 7:
                        thisReturn.Add(DayOfWeekObject.Sunday);
                        break;
                    default:
                        break;
                }
            }
            return thisReturn;
        }
        /// <summary>
        /// Sets the absolute flag to the opposite of the relative one; OnAbsoluteMonthlyChecked
        /// does the reverse, so the pair always disagree after either handler runs.
        /// </summary>
        void OnRelativeMonthlyChecked(bool value)
        {
            if (value == true)
            {
                absoluteMonthlyChecked = false;
            }
            else
            {
                absoluteMonthlyChecked = true;
            }
        }
        void OnAbsoluteMonthlyChecked(bool value)
        {
            if (value == true)
            {
                relativeMonthlyChecked = false;
            }
            else
            {
                relativeMonthlyChecked = true;
            }
        }
        /// <summary>
        /// Closing without a result lets the opener tell a cancel apart from a save.
        /// </summary>
        void CancelClicked()
        {
            _dialogService.Close();
        }
        void OnChangeDayDropDown(Object e)
        {

        }
        /// <summary>
        /// Clears the other two range flags only when the box becomes checked, then always sets its
        /// own flag to true, so unchecking this box leaves no end selected. The two handlers below
        /// follow the same pattern.
        /// </summary>
        void OnRangeNeverChanged(bool args)
        {
            if (args)
            {
                RangeEndAfter = false;
                RangeEndBy = false;
            }
            RangeEndNever = true;
        }
        void OnRangeEndAfterChanged(bool args)
        {
            if (args)
            {
                RangeEndBy = false;
                RangeEndNever = false;
            }
            RangeEndAfter = true;
        }
        void OnRangeEndByChanged(bool args)
        {
            if (args)
            {
                RangeEndAfter = false;
                RangeEndNever = false;
            }
            RangeEndBy = true;
        }

        /// <summary>
        /// Lays out three rows: the recurrence type card, the range card, and a right-aligned row
        /// with Cancel and Save. Each card's content comes from a separate builder method passed as
        /// the card's ChildContent.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-12");
            builder.OpenComponent<RadzenCard>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildRecurrenceTypeCard);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // The sequence numbers jump past the ranges used inside the card builders, so each
            // literal stays unique and increasing across the file.
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "row");
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "col-12");
            builder.OpenComponent<RadzenCard>(118);
            builder.AddAttribute(119, "ChildContent", (RenderFragment)BuildRecurrenceRangeCard);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(195, "div");
            builder.AddAttribute(196, "class", "row");
            builder.OpenElement(197, "div");
            builder.AddAttribute(198, "class", "col-12 py-2");
            builder.OpenElement(199, "span");
            builder.AddAttribute(200, "style", "float:right;");
            builder.OpenComponent<RadzenButton>(201);
            builder.AddAttribute(202, "Text", Loc["Cancel"].Value);
            // The mouse arguments are ignored; each button only triggers its handler, and because
            // the callback is created with this as receiver, the component re-renders afterwards.
            builder.AddAttribute(203, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => CancelClicked()));
            builder.CloseComponent();
            builder.AddContent(204, "  ");
            builder.OpenComponent<RadzenButton>(205);
            builder.AddAttribute(206, "Text", Loc["Save"].Value);
            builder.AddAttribute(207, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => SaveClicked()));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the type radio list on the left and, on the right, the editor that matches the
        /// current RecType. The method is run again on every render, which is how the editor swaps.
        /// </summary>
        void BuildRecurrenceTypeCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(6, "h4");
            builder.AddContent(7, Loc["RecType"].Value);
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-4");
            builder.OpenComponent<RadzenRadioButtonList<int>>(13);
            builder.AddAttribute(14, "Orientation", Radzen.Orientation.Vertical);
            builder.AddAttribute(15, "Value", RecType);
            // Writing RecType through an EventCallback re-renders the component, so picking
            // another radio button immediately shows that type's editor.
            builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<int>(this, value => RecType = value));
            builder.AddAttribute(17, "ValueExpression", (Expression<Func<int>>)(() => RecType));
            // The item values 1, 2 and 3 must stay equal to the case labels in SaveClicked and in
            // the switch below.
            builder.AddAttribute(18, "Items", (RenderFragment)(items =>
            {
                AddListItem<RadzenRadioButtonListItem<int>>(items, 19, Loc["Daily"].Value, 1);
                AddListItem<RadzenRadioButtonListItem<int>>(items, 23, Loc["Weekly"].Value, 2);
                AddListItem<RadzenRadioButtonListItem<int>>(items, 27, Loc["Monthly"].Value, 3);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col-8");
            // Each case uses its own block of sequence numbers, so the diff treats the editors as
            // different content. Any other RecType leaves the col-8 column empty.
            switch (RecType)
            {
                case 1:
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", "row");
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "col-12");
                    builder.OpenElement(37, "span");
                    builder.AddAttribute(38, "class", "align-bottom");
                    builder.AddContent(39, Loc["Every"].Value);
                    builder.AddContent(40, " ");
                    // AddNumeric uses sequence numbers 41 through 45, which is why the next
                    // literal is 46; the other helper calls leave the same kind of gap.
                    AddNumeric(builder, 41, DailyDays, value => DailyDays = value, () => DailyDays);
                    builder.AddContent(46, " ");
                    builder.AddContent(47, Loc["days"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                case 2:
                    builder.OpenElement(48, "p");
                    builder.AddContent(49, Loc["RecurEvery"].Value);
                    builder.AddContent(50, " ");
                    AddNumeric(builder, 51, NumWeeks, value => NumWeeks = value, () => NumWeeks);
                    builder.AddContent(56, " ");
                    builder.AddContent(57, Loc["weekson"].Value);
                    builder.CloseElement();
                    // The values run from 1 for Monday to 7 for Sunday, matching the switch in
                    // getDaysOfWeek; the Items fragment spaces the items 4 apart because each one
                    // uses three numbers.
                    builder.OpenComponent<RadzenCheckBoxList<int>>(59);
                    builder.AddAttribute(60, "Value", DaysOfWeek);
                    builder.AddAttribute(61, "ValueChanged", EventCallback.Factory.Create<IEnumerable<int>>(this, value => DaysOfWeek = value));
                    builder.AddAttribute(62, "ValueExpression", (Expression<Func<IEnumerable<int>>>)(() => DaysOfWeek));
                    builder.AddAttribute(63, "Items", (RenderFragment)(items =>
                    {
                        AddListItem<RadzenCheckBoxListItem<int>>(items, 64, Loc["Monday"].Value, 1);
                        AddListItem<RadzenCheckBoxListItem<int>>(items, 68, Loc["Tuesday"].Value, 2);
                        AddListItem<RadzenCheckBoxListItem<int>>(items, 72, Loc["Wednesday"].Value, 3);
                        AddListItem<RadzenCheckBoxListItem<int>>(items, 76, Loc["Thursday"].Value, 4);
                        AddListItem<RadzenCheckBoxListItem<int>>(items, 80, Loc["Friday"].Value, 5);
                        AddListItem<RadzenCheckBoxListItem<int>>(items, 84, Loc["Saturday"].Value, 6);
                        AddListItem<RadzenCheckBoxListItem<int>>(items, 88, Loc["Sunday"].Value, 7);
                    }));
                    builder.CloseComponent();
                    break;
                case 3:
                    builder.OpenElement(91, "div");
                    builder.AddAttribute(92, "class", "row d-flex align-bottom");
                    builder.OpenElement(93, "div");
                    builder.AddAttribute(94, "class", "col-12");
                    builder.OpenElement(95, "span");
                    builder.AddContent(96, Loc["day"].Value);
                    builder.AddContent(97, " ");
                    // The day number and the month interval entered here become DayOfMonth and
                    // Interval when the monthly type is saved.
                    AddNumeric(builder, 98, absoluteMonthDay, value => absoluteMonthDay = value, () => absoluteMonthDay);
                    builder.AddContent(103, " ");
                    builder.AddContent(104, Loc["ofevery"].Value);
                    builder.AddContent(105, " ");
                    AddNumeric(builder, 106, absoluteMonthMonth, value => absoluteMonthMonth = value, () => absoluteMonthMonth);
                    builder.AddContent(111, " ");
                    builder.AddContent(112, Loc["months"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the range start date picker on the left and, on the right, three rows that each
        /// pair a checkbox with one way of ending the range.
        /// </summary>
        void BuildRecurrenceRangeCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(120, "h4");
            builder.AddContent(121, Loc["RecRange"].Value);
            builder.CloseElement();
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "row");
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "col-4");
            builder.AddContent(127, Loc["Start"].Value);
            builder.AddContent(128, ": ");
            // Edits the date that SaveClicked turns into the range StartDate.
            AddDateEdit(builder, 129, RecurrenceStart, value => RecurrenceStart = value, () => RecurrenceStart);
            builder.CloseElement();
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "col-8");

            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "row");
            builder.AddAttribute(139, "style", "margin-bottom:8px;");
            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "col-2");
            // Each checkbox both writes its own flag through ValueChanged and runs a handler
            // through Change that clears the other two flags.
            AddRangeCheckBox(builder, 142, RangeEndBy, OnRangeEndByChanged, value => RangeEndBy = value, () => RangeEndBy);
            builder.CloseElement();
            builder.OpenElement(148, "div");
            builder.AddAttribute(149, "class", "col-10");
            builder.AddContent(150, Loc["endby"].Value);
            builder.AddContent(151, ": ");
            AddDateEdit(builder, 152, RecurrenceEnd, value => RecurrenceEnd = value, () => RecurrenceEnd);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "row");
            builder.AddAttribute(160, "style", "margin-bottom:8px;");
            builder.OpenElement(161, "div");
            builder.AddAttribute(162, "class", "col-2");
            AddRangeCheckBox(builder, 163, RangeEndAfter, OnRangeEndAfterChanged, value => RangeEndAfter = value, () => RangeEndAfter);
            builder.CloseElement();
            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "class", "col-10");
            builder.AddContent(171, Loc["endafter"].Value);
            builder.AddContent(172, ": ");
            // Edits the count used only when the end-after flag wins in SaveClicked.
            AddNumeric(builder, 173, occurances, value => occurances = value, () => occurances);
            builder.AddMarkupContent(178, " occurrences");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(180, "div");
            builder.AddAttribute(181, "class", "row");
            builder.AddAttribute(182, "style", "margin-bottom:8px;");
            builder.OpenElement(183, "div");
            builder.AddAttribute(184, "class", "col-2");
            AddRangeCheckBox(builder, 185, RangeEndNever, OnRangeNeverChanged, value => RangeEndNever = value, () => RangeEndNever);
            builder.CloseElement();
            builder.OpenElement(191, "div");
            builder.AddAttribute(192, "class", "col-10");
            builder.AddContent(193, Loc["NoendDate"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one radio or checkbox list item and uses the numbers sequence to sequence + 2, so
        /// callers space their items at least three apart.
        /// </summary>
        static void AddListItem<TItem>(RenderTreeBuilder builder, int sequence, string text, int value) where TItem : IComponent
        {
            builder.OpenComponent<TItem>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "Value", value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits a 50-pixel-wide integer input with two-way binding; it uses the numbers sequence
        /// to sequence + 4, and setValue writes the new value back into the field that
        /// valueExpression names.
        /// </summary>
        void AddNumeric(RenderTreeBuilder builder, int sequence, int value, Action<int> setValue, Expression<Func<int>> valueExpression)
        {
            builder.OpenComponent<RadzenNumeric<int>>(sequence);
            builder.AddAttribute(sequence + 1, "style", "width:50px;");
            builder.AddAttribute(sequence + 2, "Value", value);
            builder.AddAttribute(sequence + 3, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
            builder.AddAttribute(sequence + 4, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits a Blazorise date picker in date-only mode, bound through Date, DateChanged and
        /// DateExpression; it uses five sequence numbers, like AddNumeric.
        /// </summary>
        void AddDateEdit(RenderTreeBuilder builder, int sequence, DateTime date, Action<DateTime> setDate, Expression<Func<DateTime>> dateExpression)
        {
            builder.OpenComponent<Blazorise.DateEdit<DateTime>>(sequence);
            builder.AddAttribute(sequence + 1, "InputMode", Blazorise.DateInputMode.Date);
            builder.AddAttribute(sequence + 2, "Date", date);
            builder.AddAttribute(sequence + 3, "DateChanged", EventCallback.Factory.Create<DateTime>(this, setDate));
            builder.AddAttribute(sequence + 4, "DateExpression", dateExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits a boolean checkbox where Change runs onChange, the handler that keeps the range
        /// options exclusive, and ValueChanged stores the value in the flag; it uses five sequence
        /// numbers.
        /// </summary>
        void AddRangeCheckBox(RenderTreeBuilder builder, int sequence, bool value, Action<bool> onChange, Action<bool> setValue, Expression<Func<bool>> valueExpression)
        {
            builder.OpenComponent<RadzenCheckBox<bool>>(sequence);
            builder.AddAttribute(sequence + 1, "Change", EventCallback.Factory.Create<bool>(this, onChange));
            builder.AddAttribute(sequence + 2, "Value", value);
            builder.AddAttribute(sequence + 3, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddAttribute(sequence + 4, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }
    }
}
