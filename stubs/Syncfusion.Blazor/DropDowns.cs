// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): drop-down list,
// multi-select and combo box. The list shows DataSource through the field settings (Text/Value
// are property names of the item); choosing an item raises ValueChanged, then ValueChange with
// ItemData and PreviousItemData.
using System.Collections;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Inputs;

#nullable disable
namespace Syncfusion.Blazor.DropDowns;

public enum FilterType { Contains }

public enum VisualMode { Box }

public class ChangeEventArgs<TValue, TItem>
{
    public TValue Value { get; set; }
    public TItem ItemData { get; set; }
    public TItem PreviousItemData { get; set; }
}

public class DropDownListFieldSettings : ComponentBase
{
    [Parameter] public string Text { get; set; }
    [Parameter] public string Value { get; set; }
    [CascadingParameter] internal IParent Parent { get; set; }

    protected override void OnParametersSet() => Parent?.Register(this);
}

public class MultiSelectFieldSettings : ComponentBase
{
    [Parameter] public string Text { get; set; }
    [Parameter] public string Value { get; set; }
    [CascadingParameter] internal IParent Parent { get; set; }

    protected override void OnParametersSet() => Parent?.Register(this);
}

public class DropDownListEvents<TValue, TItem> : ComponentBase
{
    [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }
    [CascadingParameter] internal IParent Parent { get; set; }

    protected override void OnParametersSet() => Parent?.Register(this);
}

public class DropDownListTemplates<TItem> : ComponentBase
{
    [Parameter] public RenderFragment<TItem> ItemTemplate { get; set; }
    [Parameter] public RenderFragment<TItem> ValueTemplate { get; set; }
    [CascadingParameter] internal IParent Parent { get; set; }

    protected override void OnParametersSet() => Parent?.Register(this);
}

/// <summary>What the list components share: the field names, the open popup and its filter box.</summary>
internal sealed class ListState<TItem>
{
    public string TextField, ValueField, Filter = "";
    public bool Open;

    public void Take(object child)
    {
        if (child is DropDownListFieldSettings d) (TextField, ValueField) = (d.Text, d.Value);
        if (child is MultiSelectFieldSettings m) (TextField, ValueField) = (m.Text, m.Value);
    }

    public string Text(TItem item) => Sf.Text(Sf.Prop(item, TextField ?? ValueField));

    public T Value<T>(TItem item) => Sf.To<T>(Sf.Prop(item, ValueField));

    /// <summary>Popup: a transparent backdrop that closes it, the filter box, then one li per item.</summary>
    public void RenderPopup(RenderTreeBuilder b, ComponentBase owner, IEnumerable<TItem> source, bool filtering, string filterPlaceholder,
        bool ignoreAccent, Func<TItem, bool> selected, Func<TItem, Task> pick, RenderFragment<TItem> template)
    {
        b.OpenRegion(100);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-popup-backdrop");
        b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(owner, () => { Open = false; Filter = ""; }));
        b.CloseElement();
        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "e-popup e-ddl e-popup-open");
        if (filtering)
        {
            b.OpenElement(5, "input");
            b.AddAttribute(6, "class", "e-input e-input-filter");
            b.AddAttribute(7, "placeholder", filterPlaceholder ?? "Pesquisar");
            b.AddAttribute(8, "value", Filter);
            b.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(owner, e => Filter = e.Value?.ToString() ?? ""));
            b.CloseElement();
        }
        var wanted = Sf.Fold(Filter.Trim(), ignoreAccent);
        var items = (source ?? Enumerable.Empty<TItem>())
            .Where(i => wanted.Length == 0 || Sf.Fold(Text(i), ignoreAccent).Contains(wanted, StringComparison.CurrentCultureIgnoreCase))
            .ToList();
        b.OpenElement(10, "ul");
        b.AddAttribute(11, "class", "e-list-parent e-ul");
        b.AddAttribute(12, "role", "listbox");
        foreach (var item in items)
        {
            var on = selected(item);
            b.OpenElement(13, "li");
            b.AddAttribute(14, "class", on ? "e-list-item e-active" : "e-list-item");
            b.AddAttribute(15, "role", "option");
            b.AddAttribute(16, "aria-selected", on ? "true" : "false");
            b.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(owner, () => pick(item)));
            if (template is not null) b.AddContent(18, template(item));
            else b.AddContent(19, Text(item));
            b.CloseElement();
        }
        if (items.Count == 0) b.AddMarkupContent(20, "<li class=\"e-list-nrt\">Nenhum registro encontrado</li>");
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }
}

public class SfDropDownList<TValue, TItem> : ComponentBase, IParent
{
    [Parameter] public IEnumerable<TItem> DataSource { get; set; }
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public FloatLabelType FloatLabelType { get; set; }
    [Parameter] public bool AllowFiltering { get; set; }
    /// <summary>
    /// Never read: the filter box always keeps items whose text contains the typed words.
    /// Syncfusion's drop-down list filters by the chosen FilterType.
    /// </summary>
    [Parameter] public FilterType FilterType { get; set; }
    [Parameter] public bool IgnoreAccent { get; set; }
    [Parameter] public string FilterBarPlaceholder { get; set; }
    [Parameter] public bool ShowClearButton { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string Width { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    private readonly ListState<TItem> _list = new();
    private DropDownListEvents<TValue, TItem> _events;
    private DropDownListTemplates<TItem> _templates;
    private TValue _value, _lastParam;
    private bool _hasValue, _childRender;

    void IParent.Register(object child)
    {
        _list.Take(child);
        if (child is DropDownListEvents<TValue, TItem> e) _events = e;
        if (child is DropDownListTemplates<TItem> t) _templates = t;
        if (!_childRender) { _childRender = true; StateHasChanged(); }
    }

    protected override void OnParametersSet()
    {
        _childRender = false;
        // The shown value follows Value when the parent changes it, and a choice in between.
        if (!_hasValue || !EqualityComparer<TValue>.Default.Equals(Value, _lastParam)) _value = Value;
        (_lastParam, _hasValue) = (Value, true);
    }

    private TItem Selected => (DataSource ?? Enumerable.Empty<TItem>())
        .FirstOrDefault(i => EqualityComparer<TValue>.Default.Equals(_list.Value<TValue>(i), _value));

    private bool HasSelection => _value is not null && (DataSource ?? Enumerable.Empty<TItem>()).Any(i => EqualityComparer<TValue>.Default.Equals(_list.Value<TValue>(i), _value));

    private async Task Choose(TValue value, TItem item)
    {
        _list.Open = false;
        _list.Filter = "";
        if (EqualityComparer<TValue>.Default.Equals(value, _value)) return;
        var previous = Selected;
        _value = value;
        await ValueChanged.InvokeAsync(value); // before ValueChange: handlers read the bound field
        if (_events is not null)
            await _events.ValueChange.InvokeAsync(new ChangeEventArgs<TValue, TItem> { Value = value, ItemData = item, PreviousItemData = previous });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", Sf.Css("e-input-group e-control-wrapper e-ddl", CssClass, Enabled ? null : "e-disabled", _list.Open ? "e-popup-open" : null));
        b.AddAttribute(2, "style", Width is null ? null : $"width:{Sf.Size(Width)}");
        // Escape closes the list, not the dialog around it.
        b.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => { if (e.Key == "Escape") _list.Open = false; }));
        // Escape is the only key handled. Arrow keys, Enter and typed letters neither open the
        // list nor change the choice, unlike in Syncfusion's drop-down list, which selects with
        // the keyboard.
        b.AddEventStopPropagationAttribute(4, "onkeydown", _list.Open);
        Sf.Cascade<IParent>(b, 5, this, ChildContent);
        if (FloatLabelType != FloatLabelType.Never && !string.IsNullOrEmpty(Placeholder))
            b.AddMarkupContent(9, $"<label class=\"e-float-text\">{System.Net.WebUtility.HtmlEncode(Placeholder)}</label>");

        b.OpenElement(10, "span");
        b.AddAttribute(11, "class", "e-input e-ddl-value");
        b.AddAttribute(12, "role", "combobox");
        b.AddAttribute(13, "tabindex", Enabled ? "0" : "-1");
        b.AddAttribute(14, "aria-expanded", _list.Open ? "true" : "false");
        if (Enabled) b.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _list.Open = !_list.Open));
        if (HasSelection)
        {
            var item = Selected;
            if (_templates?.ValueTemplate is not null) b.AddContent(16, _templates.ValueTemplate(item));
            else b.AddContent(17, _list.Text(item));
        }
        else
        {
            b.OpenElement(18, "span");
            b.AddAttribute(19, "class", "e-placeholder");
            b.AddContent(20, FloatLabelType == FloatLabelType.Never ? Placeholder : null);
            b.CloseElement();
        }
        b.CloseElement();
        if (ShowClearButton && Enabled && HasSelection)
        {
            b.OpenElement(21, "span");
            b.AddAttribute(22, "class", "e-clear-icon e-icons e-close");
            b.AddAttribute(23, "title", "Limpar");
            b.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(default, default)));
            b.CloseElement();
        }
        b.AddMarkupContent(25, "<span class=\"e-input-group-icon e-ddl-icon e-icons e-chevron-down\"></span>");
        if (_list.Open)
            _list.RenderPopup(b, this, DataSource, AllowFiltering, FilterBarPlaceholder, IgnoreAccent,
                i => EqualityComparer<TValue>.Default.Equals(_list.Value<TValue>(i), _value),
                i => Choose(_list.Value<TValue>(i), i), _templates?.ItemTemplate);
        b.CloseElement();
    }
}

/// <summary>Chips for the chosen items; the list toggles an item in or out. ValueChanged always gets a new list.</summary>
public class SfMultiSelect<TValue, TItem> : ComponentBase, IParent
{
    [Parameter] public IEnumerable<TItem> DataSource { get; set; }
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public VisualMode Mode { get; set; }
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    private readonly ListState<TItem> _list = new();
    private static readonly Type Element = typeof(TValue).IsArray ? typeof(TValue).GetElementType() : typeof(TValue).GetGenericArguments().FirstOrDefault() ?? typeof(object);

    void IParent.Register(object child)
    {
        var before = (_list.TextField, _list.ValueField);
        _list.Take(child);
        if (before != (_list.TextField, _list.ValueField)) StateHasChanged();
    }

    private List<object> Chosen => (Value as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

    private bool IsChosen(TItem item) => Chosen.Contains(Sf.To(Sf.Prop(item, _list.ValueField), Element));

    /// <summary>
    /// A pick leaves the popup open here. Syncfusion's multi-select closes it after each choice
    /// unless ClosePopupOnSelect is turned off.
    /// </summary>
    private Task Toggle(TItem item)
    {
        var key = Sf.To(Sf.Prop(item, _list.ValueField), Element);
        var chosen = Chosen;
        if (!chosen.Remove(key)) chosen.Add(key);
        IList result;
        if (typeof(TValue).IsArray)
        {
            result = Array.CreateInstance(Element, chosen.Count);
            for (var i = 0; i < chosen.Count; i++) result[i] = chosen[i];
        }
        else
        {
            result = (IList)Activator.CreateInstance(typeof(TValue));
            foreach (var k in chosen) result.Add(k);
        }
        return ValueChanged.InvokeAsync((TValue)result);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var source = DataSource ?? Enumerable.Empty<TItem>();
        var chosen = source.Where(IsChosen).ToList();
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", _list.Open ? "e-input-group e-control-wrapper e-multiselect e-popup-open" : "e-input-group e-control-wrapper e-multiselect");
        Sf.Cascade<IParent>(b, 2, this, ChildContent);
        b.OpenElement(10, "div");
        b.AddAttribute(11, "class", "e-multi-values e-input");
        b.AddAttribute(12, "tabindex", "0");
        b.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _list.Open = !_list.Open));
        foreach (var item in chosen)
        {
            b.OpenElement(14, "span");
            b.AddAttribute(15, "class", "e-chips");
            b.AddContent(16, _list.Text(item));
            b.OpenElement(17, "span");
            b.AddAttribute(18, "class", "e-chips-close e-icons e-close");
            b.AddAttribute(19, "title", "Remover");
            b.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(item)));
            b.AddEventStopPropagationAttribute(21, "onclick", true);
            b.CloseElement();
            b.CloseElement();
        }
        if (chosen.Count == 0)
        {
            b.OpenElement(22, "span");
            b.AddAttribute(23, "class", "e-placeholder");
            b.AddContent(24, Placeholder);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(25, "<span class=\"e-input-group-icon e-ddl-icon e-icons e-chevron-down\"></span>");
        if (_list.Open)
            _list.RenderPopup(b, this, source, AllowFiltering, null, false, IsChosen, Toggle, null);
        b.CloseElement();
    }
}

/// <summary>A text input with the items as suggestions; with AllowCustom any typed text becomes the value.</summary>
public class SfComboBox<TValue, TItem> : ComponentBase
{
    [Parameter] public IEnumerable<TItem> DataSource { get; set; }
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter] public bool AllowCustom { get; set; }
    /// <summary>
    /// Never read: the browser's datalist suggests matching options whether or not this is set.
    /// Syncfusion's combo box filters its popup only when this is true.
    /// </summary>
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public string Placeholder { get; set; }

    private readonly string _listId = Sf.NewId("sf-combo-");
    private int _generation;

    private Task Commit(string text)
    {
        var match = (DataSource ?? Enumerable.Empty<TItem>()).FirstOrDefault(i => string.Equals(Sf.Text(i), text, StringComparison.CurrentCultureIgnoreCase));
        if (match is not null) return ValueChanged.InvokeAsync(Sf.To<TValue>(match));
        if (AllowCustom || text.Length == 0) return ValueChanged.InvokeAsync(Sf.To<TValue>(text));
        _generation++; // not in the list and not allowed: show the value again
        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "e-input-group e-control-wrapper e-combobox");
        b.OpenElement(2, "input");
        b.SetKey(_generation);
        b.AddAttribute(3, "class", "e-control e-combobox e-input");
        b.AddAttribute(4, "list", _listId);
        b.AddAttribute(5, "placeholder", Placeholder);
        b.AddAttribute(6, "value", Sf.Text(Value));
        b.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Commit(e.Value?.ToString()?.Trim() ?? "")));
        b.CloseElement();
        b.OpenElement(8, "datalist");
        b.AddAttribute(9, "id", _listId);
        foreach (var item in DataSource ?? Enumerable.Empty<TItem>())
        {
            b.OpenElement(10, "option");
            b.AddAttribute(11, "value", Sf.Text(item));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }
}
