// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): SfButton as a
// <button>, and checkbox, switch and radio as native inputs whose checked state always follows
// the Checked parameter (the click's own toggle is cancelled; CheckedChanged decides).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;

#nullable disable
namespace Syncfusion.Blazor.Buttons;

public class SfButton : ComponentBase
{
    [Parameter] public string CssClass { get; set; }
    [Parameter] public string IconCss { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", Sf.Css("e-control e-btn e-lib", CssClass, ChildContent is null ? "e-icon-btn" : null));
        b.AddAttribute(3, "title", Title);
        b.AddAttribute(4, "disabled", Disabled);
        if (OnClick.HasDelegate) b.AddAttribute(5, "onclick", OnClick);
        if (!string.IsNullOrEmpty(IconCss))
        {
            b.OpenElement(6, "span");
            b.AddAttribute(7, "class", Sf.Css("e-btn-icon", IconCss));
            b.CloseElement();
        }
        b.AddContent(8, ChildContent);
        b.CloseElement();
    }
}

public class ChangeEventArgs<TChecked>
{
    public TChecked Checked { get; set; }
}

internal static class Check
{
    /// <summary>A native checkbox or radio inside a label; its click is prevented so only a re-render changes it.</summary>
    internal static void Render(RenderTreeBuilder b, ComponentBase owner, string wrapperClass, string type, bool on, bool disabled,
        string name, string value, string label, Func<Task> toggle, bool isSwitch = false)
    {
        b.OpenElement(0, "label");
        b.AddAttribute(1, "class", wrapperClass);
        b.OpenElement(2, "input");
        b.AddAttribute(3, "type", type);
        b.AddAttribute(4, "class", isSwitch ? "e-switch" : "e-" + type);
        b.AddAttribute(5, "role", isSwitch ? "switch" : null);
        b.AddAttribute(6, "name", name);
        b.AddAttribute(7, "value", value);
        b.AddAttribute(8, "checked", on);
        b.AddAttribute(9, "disabled", disabled);
        b.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(owner, toggle));
        b.AddEventPreventDefaultAttribute(11, "onclick", true);
        b.CloseElement();
        if (isSwitch) b.AddMarkupContent(12, "<span class=\"e-switch-inner\"></span><span class=\"e-switch-handle\"></span>");
        if (!string.IsNullOrEmpty(label))
        {
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "e-label");
            b.AddContent(15, label);
            b.CloseElement();
        }
        b.CloseElement();
    }
}

/// <summary>
/// The checkbox, switch and radio shown here change only when the parent passes the new value back
/// into Checked. Syncfusion's components flip their own state on a click even when nothing is
/// bound.
/// </summary>
public class SfCheckBox<TChecked> : ComponentBase
{
    [Parameter] public string Label { get; set; }
    [Parameter] public TChecked Checked { get; set; }
    [Parameter] public EventCallback<TChecked> CheckedChanged { get; set; }
    [Parameter] public Expression<Func<TChecked>> CheckedExpression { get; set; }

    private bool On => Checked is true;

    protected override void BuildRenderTree(RenderTreeBuilder b) =>
        Check.Render(b, this, On ? "e-checkbox-wrapper e-check" : "e-checkbox-wrapper", "checkbox", On, false, null, null, Label,
            () => CheckedChanged.InvokeAsync(Sf.To<TChecked>(!On)));
}

public class SfSwitch<TChecked> : ComponentBase
{
    [Parameter] public TChecked Checked { get; set; }
    [Parameter] public EventCallback<TChecked> CheckedChanged { get; set; }
    [Parameter] public Expression<Func<TChecked>> CheckedExpression { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs<TChecked>> ValueChange { get; set; }

    private bool On => Checked is true;

    protected override void BuildRenderTree(RenderTreeBuilder b) =>
        Check.Render(b, this, Sf.Css("e-switch-wrapper", On ? "e-switch-active" : null, Disabled ? "e-switch-disabled" : null),
            "checkbox", On, Disabled, null, null, null, Toggle, isSwitch: true);

    // CheckedChanged first (the parent's field), then ValueChange (its save reads that field).
    private async Task Toggle()
    {
        var value = Sf.To<TChecked>(!On);
        await CheckedChanged.InvokeAsync(value);
        await ValueChange.InvokeAsync(new ChangeEventArgs<TChecked> { Checked = value });
    }
}

public class SfRadioButton<TChecked> : ComponentBase
{
    [Parameter] public string Name { get; set; }
    [Parameter] public string Label { get; set; }
    [Parameter] public string Value { get; set; }
    [Parameter] public TChecked Checked { get; set; }
    [Parameter] public EventCallback<TChecked> CheckedChanged { get; set; }
    [Parameter] public Expression<Func<TChecked>> CheckedExpression { get; set; }

    private bool On => Checked?.ToString() == Value;

    protected override void BuildRenderTree(RenderTreeBuilder b) =>
        Check.Render(b, this, On ? "e-radio-wrapper e-check" : "e-radio-wrapper", "radio", On, false, Name, Value, Label,
            () => On ? Task.CompletedTask : CheckedChanged.InvokeAsync(Sf.To<TChecked>(Value)));
}
