// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): SfSpinner, a CSS
// ring shown while Visible.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

#nullable disable
namespace Syncfusion.Blazor.Spinner;

public class SfSpinner : ComponentBase
{
    [Parameter] public bool Visible { get; set; }
    /// <summary>Diameter in px, as a string ("24").</summary>
    [Parameter] public string Size { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!Visible) return;
        var size = Sf.Size(Size) ?? "36px";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-spinner-pane e-spin-show");
        b.AddAttribute(2, "role", "status");
        b.AddAttribute(3, "aria-label", "Carregando");
        b.OpenElement(4, "span");
        b.AddAttribute(5, "class", "e-spinner-inner");
        b.AddAttribute(6, "style", $"width:{size};height:{size}");
        b.CloseElement();
        b.CloseElement();
    }
}
