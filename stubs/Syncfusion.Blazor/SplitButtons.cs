// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): SfDropDownButton,
// a button that opens a list of DropDownMenuItem; choosing one raises ItemSelected.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

#nullable disable
namespace Syncfusion.Blazor.SplitButtons;

public class MenuEventArgs
{
    public DropDownMenuItem Item { get; set; }
}

public class SfDropDownButton : ComponentBase
{
    [Parameter] public string CssClass { get; set; }
    [Parameter] public string IconCss { get; set; }
    [Parameter] public string Content { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    internal DropDownButtonEvents Events { get; set; }
    private bool _open;

    internal async Task Select(DropDownMenuItem item)
    {
        _open = false;
        StateHasChanged();
        if (Events is not null) await Events.ItemSelected.InvokeAsync(new MenuEventArgs { Item = item });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", _open ? "e-dropdown-wrapper e-popup-open" : "e-dropdown-wrapper");
        b.OpenElement(2, "button");
        b.AddAttribute(3, "type", "button");
        b.AddAttribute(4, "class", Sf.Css("e-control e-btn e-dropdown-btn", CssClass));
        b.AddAttribute(5, "aria-haspopup", "true");
        b.AddAttribute(6, "aria-expanded", _open ? "true" : "false");
        // Only clicks open and close the list in this stub; Syncfusion's dropdown button also
        // answers the keyboard, such as arrows to move between items and Escape to close, which
        // this stub ignores.
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _open = !_open));
        if (!string.IsNullOrEmpty(IconCss))
        {
            b.OpenElement(8, "span");
            b.AddAttribute(9, "class", Sf.Css("e-btn-icon", IconCss));
            b.CloseElement();
        }
        b.AddContent(10, Content);
        b.AddMarkupContent(11, "<span class=\"e-caret e-icons e-chevron-down\"></span>");
        b.CloseElement();
        if (_open)
        {
            b.OpenElement(12, "div");
            b.AddAttribute(13, "class", "e-popup-backdrop");
            b.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _open = false));
            b.CloseElement();
        }
        // Always rendered (hidden by CSS while closed), so the events child stays registered.
        b.OpenElement(15, "ul");
        b.AddAttribute(16, "class", "e-dropdown-popup e-ul");
        b.AddAttribute(17, "role", "menu");
        Sf.Cascade(b, 18, this, ChildContent);
        b.CloseElement();
        b.CloseElement();
    }
}

public class DropDownButtonEvents : ComponentBase
{
    [Parameter] public EventCallback<MenuEventArgs> ItemSelected { get; set; }
    [CascadingParameter] internal SfDropDownButton Button { get; set; }

    protected override void OnParametersSet()
    {
        if (Button is not null) Button.Events = this;
    }
}

public class DropDownMenuItems : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class DropDownMenuItem : ComponentBase
{
    [Parameter] public string Id { get; set; }
    [Parameter] public string Text { get; set; }
    [Parameter] public string IconCss { get; set; }
    [CascadingParameter] internal SfDropDownButton Button { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "li");
        b.AddAttribute(1, "class", "e-item");
        b.AddAttribute(2, "role", "menuitem");
        b.AddAttribute(3, "id", Id);
        b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Button?.Select(this) ?? Task.CompletedTask));
        if (!string.IsNullOrEmpty(IconCss))
        {
            b.OpenElement(5, "span");
            b.AddAttribute(6, "class", Sf.Css("e-menu-icon", IconCss));
            b.CloseElement();
        }
        b.AddContent(7, Text);
        b.CloseElement();
    }
}
