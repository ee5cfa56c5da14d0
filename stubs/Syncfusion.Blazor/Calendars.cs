// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): date and time
// pickers as native <input type="date|time">, for DateTime and DateTime? values. ValueChanged
// fires before the ValueChange event.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

#nullable disable
namespace Syncfusion.Blazor.Calendars;

public class ChangedEventArgs<TValue>
{
    public TValue Value { get; set; }
}

internal static class Picker
{
    internal static DateTime? Date(object value) => value as DateTime?;

    /// <summary>A native date/time input; an empty entry gives null, or keeps the old value for a non-nullable DateTime.</summary>
    internal static void Render(RenderTreeBuilder b, ComponentBase owner, string kind, string cssClass, bool enabled, string placeholder,
        string type, string value, int generation, string step, Func<string, Task> commit)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", Sf.Css("e-input-group e-control-wrapper", kind, cssClass, enabled ? null : "e-disabled"));
        b.OpenElement(2, "input");
        b.SetKey(generation);
        b.AddAttribute(3, "type", type);
        b.AddAttribute(4, "class", "e-control e-input " + kind.Replace("-wrapper", ""));
        b.AddAttribute(5, "value", value);
        b.AddAttribute(6, "placeholder", placeholder);
        b.AddAttribute(7, "step", step);
        b.AddAttribute(8, "disabled", !enabled);
        b.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(owner, e => commit(e.Value?.ToString() ?? "")));
        b.CloseElement();
        b.CloseElement();
    }
}

public class SfDatePicker<TValue> : ComponentBase
{
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    /// <summary>Accepted; the browser's date input shows the date in its own format.</summary>
    [Parameter] public string Format { get; set; }
    /// <summary>
    /// This is passed on as the input's placeholder. A native date input does not display it, so an
    /// empty picker shows the browser's date mask rather than this text, as Syncfusion's picker
    /// would.
    /// </summary>
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    internal DatePickerEvents<TValue> Events { get; set; }
    private int _generation;

    private async Task Commit(string text)
    {
        DateTime? date = DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
        if (date is null && typeof(TValue) == typeof(DateTime)) { _generation++; return; }
        var value = Sf.To<TValue>(date);
        await ValueChanged.InvokeAsync(value);
        if (Events is not null) await Events.ValueChange.InvokeAsync(new ChangedEventArgs<TValue> { Value = value });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Sf.Cascade(b, 0, this, ChildContent);
        b.OpenRegion(5);
        Picker.Render(b, this, "e-date-wrapper", CssClass, true, Placeholder, "date",
            Picker.Date(Value)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), _generation, null, Commit);
        b.CloseRegion();
    }
}

public class DatePickerEvents<TValue> : ComponentBase
{
    [Parameter] public EventCallback<ChangedEventArgs<TValue>> ValueChange { get; set; }
    [CascadingParameter] internal SfDatePicker<TValue> Parent { get; set; }

    protected override void OnParametersSet()
    {
        if (Parent is not null) Parent.Events = this;
    }
}

/// <summary>The value keeps its date (today when empty) and takes the chosen time of day.</summary>
public class SfTimePicker<TValue> : ComponentBase
{
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    /// <summary>Minutes between the offered times.</summary>
    [Parameter] public int Step { get; set; } = 30;
    /// <summary>
    /// Never read here: the browser shows the time in its own format. Syncfusion's SfTimePicker
    /// formats the shown time with this value.
    /// </summary>
    [Parameter] public string Format { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string CssClass { get; set; }

    private int _generation;

    private Task Commit(string text)
    {
        DateTime? time = TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var t) ? (Picker.Date(Value)?.Date ?? DateTime.Today) + t : null;
        if (time is null && typeof(TValue) == typeof(DateTime)) { _generation++; return Task.CompletedTask; }
        return ValueChanged.InvokeAsync(Sf.To<TValue>(time));
    }

    protected override void BuildRenderTree(RenderTreeBuilder b) =>
        Picker.Render(b, this, "e-time-wrapper", CssClass, Enabled, null, "time",
            Picker.Date(Value)?.ToString("HH:mm", CultureInfo.InvariantCulture), _generation, (Step * 60).ToString(), Commit);
}
