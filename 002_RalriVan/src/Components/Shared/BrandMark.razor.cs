using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RalriVan.Components.Shared;

/// <summary>
/// Selo visual da marca: texto dentro de um <c>span</c> cujas cores vêm da classe
/// CSS indicada em <see cref="Brand"/>.
/// </summary>
public class BrandMark : ComponentBase
{
    /// <summary>Classe CSS da marca, que define as cores do selo.</summary>
    [Parameter, EditorRequired]
    public string Brand { get; set; } = string.Empty;

    /// <summary>Texto exibido no selo.</summary>
    [Parameter, EditorRequired]
    public string Text { get; set; } = string.Empty;

    /// <summary>Versão maior do selo (classe <c>lg</c>).</summary>
    [Parameter]
    public bool Large { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        // Brand goes into the class list unescaped; with Large false a trailing space remains,
        // which is harmless.
        __builder.AddAttribute(1, "class", "brand-mark " + Brand + " " + (Large ? "lg" : null));
        // Hidden from screen readers since the badge is decorative.
        __builder.AddAttribute(2, "aria-hidden", "true");
        __builder.AddContent(4, Text);
        __builder.CloseElement();
    }
}
