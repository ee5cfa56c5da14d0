// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): text, numeric,
// masked and colour inputs as native <input>/<textarea>. Input fires on every keystroke;
// ValueChanged and then ValueChange fire when the value is committed (change: blur or Enter).
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

#nullable disable
namespace Syncfusion.Blazor.Inputs;

public enum InputType { Text, Password }

public enum FloatLabelType { Never, Auto, Always }

public class InputEventArgs
{
    public string Value { get; set; }
}

public class ChangedEventArgs
{
    public string Value { get; set; }
}

public class ChangeEventArgs<T>
{
    public T Value { get; set; }
}

public class ColorPickerValue
{
    public string Hex { get; set; }
}

public class ColorPickerEventArgs
{
    public ColorPickerValue CurrentValue { get; set; }
}

internal static class Field
{
    /// <summary>Opens the wrapper span that real inputs have, with a label above it when the placeholder floats.</summary>
    internal static void Open(RenderTreeBuilder b, string kind, string cssClass, bool enabled, FloatLabelType floatLabel, string placeholder)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", Sf.Css("e-input-group e-control-wrapper", kind, cssClass, enabled ? null : "e-disabled"));
        if (floatLabel != FloatLabelType.Never && !string.IsNullOrEmpty(placeholder))
        {
            b.OpenElement(2, "label");
            b.AddAttribute(3, "class", "e-float-text");
            b.AddContent(4, placeholder);
            b.CloseElement();
        }
    }

    internal static string Placeholder(FloatLabelType floatLabel, string placeholder) =>
        floatLabel == FloatLabelType.Never ? placeholder : null;
}

public class SfTextBox : ComponentBase
{
    [Parameter] public string Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public Expression<Func<string>> ValueExpression { get; set; }
    [Parameter] public EventCallback<InputEventArgs> Input { get; set; }
    [Parameter] public EventCallback<ChangedEventArgs> ValueChange { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public FloatLabelType FloatLabelType { get; set; }
    [Parameter] public bool Multiline { get; set; }
    [Parameter] public InputType Type { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool Readonly { get; set; }
    [Parameter] public bool ShowClearButton { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public string ID { get; set; }
    /// <summary>Any other attribute (maxlength, rows…) goes onto the input.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Field.Open(b, "e-textbox-wrapper", CssClass, Enabled, FloatLabelType, Placeholder);
        b.OpenElement(10, Multiline ? "textarea" : "input");
        b.AddMultipleAttributes(11, HtmlAttributes);
        b.AddAttribute(12, "class", "e-control e-textbox e-input");
        b.AddAttribute(13, "id", ID);
        if (!Multiline) b.AddAttribute(14, "type", Type == InputType.Password ? "password" : "text");
        b.AddAttribute(15, "placeholder", Field.Placeholder(FloatLabelType, Placeholder));
        b.AddAttribute(16, "value", Value);
        b.AddAttribute(17, "disabled", !Enabled);
        b.AddAttribute(18, "readonly", Readonly);
        b.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Commit(e.Value?.ToString() ?? "")));
        if (Input.HasDelegate)
            b.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Input.InvokeAsync(new InputEventArgs { Value = e.Value?.ToString() ?? "" })));
        b.CloseElement();
        if (ShowClearButton && Enabled && !Readonly && !string.IsNullOrEmpty(Value))
        {
            b.OpenElement(21, "span");
            b.AddAttribute(22, "class", "e-clear-icon e-icons e-close");
            b.AddAttribute(23, "title", "Limpar");
            b.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                await Input.InvokeAsync(new InputEventArgs { Value = "" });
                await Commit("");
            }));
            b.CloseElement();
        }
        b.CloseElement();
    }

    private async Task Commit(string value)
    {
        await ValueChanged.InvokeAsync(value);
        await ValueChange.InvokeAsync(new ChangedEventArgs { Value = value });
    }
}

public class SfNumericTextBox<TValue> : ComponentBase
{
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter] public TValue Min { get; set; }
    [Parameter] public TValue Max { get; set; }
    [Parameter] public string Format { get; set; }
    [Parameter] public int? Decimals { get; set; }
    [Parameter] public string Currency { get; set; }
    [Parameter] public bool ShowSpinButton { get; set; } = true;
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public FloatLabelType FloatLabelType { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    internal NumericTextBoxEvents<TValue> Events { get; set; }
    private bool _hasMin, _hasMax;
    private int _generation; // bumped to redraw the input when what was typed is not what is kept

    private static readonly Type Target = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
    private static bool IsWhole => Target == typeof(int) || Target == typeof(long) || Target == typeof(short);

    public override Task SetParametersAsync(ParameterView parameters)
    {
        _hasMin |= parameters.TryGetValue<TValue>(nameof(Min), out _);
        _hasMax |= parameters.TryGetValue<TValue>(nameof(Max), out _);
        return base.SetParametersAsync(parameters);
    }

    private static decimal? Number(TValue value) => value is null ? null : Convert.ToDecimal(value, CultureInfo.InvariantCulture);

    /// <summary>
    /// The text is always formatted with the fixed pt-BR culture and Format (n2 when unset), and
    /// Currency is ignored. Syncfusion formats with the component's locale or the current culture
    /// and applies Currency to currency formats such as c2.
    /// </summary>
    private string Display() => Number(Value)?.ToString(Format ?? "n2", Sf.PtBr) ?? "";

    /// <summary>
    /// Reads what is shown or typed: "R$ 1.234,50", "1234,5", "15.75". A ',' is the decimal
    /// separator (pt-BR) and '.' groups thousands; without a ',' a '.' is a decimal point unless
    /// every group after it has three digits ("1.234").
    /// </summary>
    private static decimal? Parse(string text)
    {
        // The pt-BR separators are assumed whatever the culture, whereas Syncfusion parses typed
        // text by the culture it formats with.
        var s = new string((text ?? "").Where(c => char.IsDigit(c) || c is ',' or '.' or '-').ToArray());
        var parts = s.Split('.');
        var grouping = s.Contains(',') || (parts.Length > 1 && parts.Skip(1).All(p => p.Length == 3));
        s = grouping ? s.Replace(".", "").Replace(',', '.') : s;
        return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : null;
    }

    /// <summary>Clamps to Min/Max, rounds, then ValueChanged before ValueChange. Text that is no number is undone; an empty box is null.</summary>
    private async Task Commit(string text, decimal? number)
    {
        TValue value;
        if (number is null)
        {
            if (!string.IsNullOrWhiteSpace(text) || (Nullable.GetUnderlyingType(typeof(TValue)) is null && typeof(TValue).IsValueType)) { _generation++; return; }
            value = default;
        }
        else
        {
            var d = number.Value;
            if (_hasMin && Number(Min) is { } min && d < min) d = min;
            if (_hasMax && Number(Max) is { } max && d > max) d = max;
            if (IsWhole) d = Math.Round(d);
            else if (Decimals is { } places) d = Math.Round(d, places);
            value = Sf.To<TValue>(d);
        }
        if (EqualityComparer<TValue>.Default.Equals(value, Value)) { _generation++; return; }
        await ValueChanged.InvokeAsync(value);
        if (Events is not null) await Events.ValueChange.InvokeAsync(new ChangeEventArgs<TValue> { Value = value });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Sf.Cascade(b, 0, this, ChildContent);
        b.OpenRegion(5);
        Field.Open(b, "e-numeric", CssClass, Enabled, FloatLabelType, Placeholder);
        b.OpenElement(10, "input");
        b.SetKey(_generation);
        b.AddAttribute(11, "type", "text");
        b.AddAttribute(12, "inputmode", "decimal");
        b.AddAttribute(13, "class", "e-control e-numerictextbox e-input");
        b.AddAttribute(14, "placeholder", Field.Placeholder(FloatLabelType, Placeholder));
        b.AddAttribute(15, "value", Display());
        b.AddAttribute(16, "disabled", !Enabled);
        b.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Commit(e.Value?.ToString(), Parse(e.Value?.ToString()))));
        b.CloseElement();
        if (ShowSpinButton && Enabled)
        {
            Spin(b, 20, "e-spin-down", "Diminuir", "−", -1);
            Spin(b, 21, "e-spin-up", "Aumentar", "+", 1);
        }
        b.CloseElement();
        b.CloseRegion();
    }

    private void Spin(RenderTreeBuilder b, int seq, string css, string title, string text, int step)
    {
#pragma warning disable ASP0006 // a region at the caller's sequence number
        b.OpenRegion(seq);
#pragma warning restore ASP0006
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", Sf.Css("e-input-group-icon", css));
        b.AddAttribute(2, "title", title);
        // Each spin click moves the value by exactly 1, and an empty box counts as 0. This stub
        // has no Step parameter, unlike Syncfusion's numeric box, where Step sets the amount.
        b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Commit(null, (Number(Value) ?? 0) + step)));
        b.AddContent(4, text);
        b.CloseElement();
        b.CloseRegion();
    }
}

public class NumericTextBoxEvents<TValue> : ComponentBase
{
    [Parameter] public EventCallback<ChangeEventArgs<TValue>> ValueChange { get; set; }
    [CascadingParameter] internal SfNumericTextBox<TValue> Parent { get; set; }

    protected override void OnParametersSet()
    {
        if (Parent is not null) Parent.Events = this;
    }
}

/// <summary>Shows the value laid out by Mask ('0' a digit, other mask letters any letter or digit); ValueChanged gets the raw characters.</summary>
public class SfMaskedTextBox : ComponentBase
{
    [Parameter] public string Mask { get; set; }
    [Parameter] public string Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public Expression<Func<string>> ValueExpression { get; set; }
    [Parameter] public string CssClass { get; set; }

    private int _generation;

    private static bool IsSlot(char c) => c is '0' or '9' or '#' or 'L' or 'A' or 'a' or '&' or 'C' or '?';

    private string Raw(string text)
    {
        var slots = (Mask ?? "").Count(IsSlot);
        // Every slot takes any letter or digit here, so '0' is not held to digits nor 'L' to
        // letters as in Syncfusion's mask. All other typed characters are dropped, and extra
        // characters beyond the slot count are cut off.
        var raw = new string((text ?? "").Where(char.IsLetterOrDigit).ToArray());
        return slots > 0 && raw.Length > slots ? raw[..slots] : raw;
    }

    private string Masked(string raw)
    {
        if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(raw)) return raw ?? "";
        var sb = new System.Text.StringBuilder();
        var i = 0;
        foreach (var c in Mask)
        {
            if (i >= raw.Length) break;
            sb.Append(IsSlot(c) ? raw[i++] : c);
        }
        return sb.ToString();
    }

    private async Task Commit(string typed)
    {
        var raw = Raw(typed);
        if (raw == Raw(Value)) { _generation++; return; } // same value: redraw with the mask
        await ValueChanged.InvokeAsync(raw);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        Field.Open(b, "e-mask", CssClass, true, FloatLabelType.Never, null);
        b.OpenElement(10, "input");
        b.SetKey(_generation);
        b.AddAttribute(11, "type", "text");
        b.AddAttribute(12, "class", "e-control e-maskedtextbox e-input");
        b.AddAttribute(13, "placeholder", new string((Mask ?? "").Select(c => IsSlot(c) ? '_' : c).ToArray()));
        b.AddAttribute(14, "value", Masked(Raw(Value)));
        b.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Commit(e.Value?.ToString())));
        b.CloseElement();
        b.CloseElement();
    }
}

public class SfColorPicker : ComponentBase
{
    [Parameter] public string Value { get; set; }
    [Parameter] public EventCallback<ColorPickerEventArgs> ValueChange { get; set; }
    /// <summary>
    /// EnableOpacity is ignored because the native colour input has no alpha, so Value is cut to
    /// #rrggbb. Syncfusion's picker shows an opacity slider when it is set.
    /// </summary>
    [Parameter] public bool EnableOpacity { get; set; }
    [Parameter] public bool Disabled { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "input");
        b.AddAttribute(1, "type", "color");
        b.AddAttribute(2, "class", "e-control e-colorpicker");
        // <input type=color> takes #rrggbb only.
        b.AddAttribute(3, "value", Value is { Length: >= 7 } ? Value[..7] : Value);
        b.AddAttribute(4, "disabled", Disabled);
        b.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            ValueChange.InvokeAsync(new ColorPickerEventArgs { CurrentValue = new ColorPickerValue { Hex = e.Value?.ToString() } })));
        b.CloseElement();
    }
}
