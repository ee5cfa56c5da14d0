// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): SfAccordion whose
// items open and close on a click on their header.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

#nullable disable
namespace Syncfusion.Blazor.Navigations;

public class SfAccordion : ComponentBase
{
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", Sf.Css("e-control e-accordion", CssClass));
        b.AddContent(2, ChildContent);
        b.CloseElement();
    }
}

public class AccordionItems : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class AccordionItem : ComponentBase
{
    [Parameter] public bool Expanded { get; set; }
    [Parameter] public RenderFragment HeaderTemplate { get; set; }
    [Parameter] public RenderFragment ContentTemplate { get; set; }

    private bool _open;
    private bool? _lastExpanded;

    protected override void OnParametersSet()
    {
        // Follows Expanded when the parent changes it; a click toggles in between.
        if (_lastExpanded != Expanded) _open = Expanded;
        _lastExpanded = Expanded;
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", _open ? "e-acrdn-item e-expand-state e-selected" : "e-acrdn-item");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "e-acrdn-header");
        b.AddAttribute(4, "role", "button");
        b.AddAttribute(5, "tabindex", "0");
        b.AddAttribute(6, "aria-expanded", _open ? "true" : "false");
        // Only a click toggles the item in this stub; Syncfusion's accordion also expands and
        // collapses a focused header with Enter or Space, which this stub ignores.
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _open = !_open));
        b.OpenElement(8, "div");
        b.AddAttribute(9, "class", "e-acrdn-header-content");
        b.AddContent(10, HeaderTemplate);
        b.CloseElement();
        b.AddMarkupContent(11, "<span class=\"e-toggle-icon e-icons e-chevron-down\"></span>");
        b.CloseElement();
        if (_open)
        {
            b.OpenElement(12, "div");
            b.AddAttribute(13, "class", "e-acrdn-panel");
            b.OpenElement(14, "div");
            b.AddAttribute(15, "class", "e-acrdn-content");
            b.AddContent(16, ContentTemplate);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }
}
