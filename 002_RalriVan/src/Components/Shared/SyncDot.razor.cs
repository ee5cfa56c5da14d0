using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;

namespace RalriVan.Components.Shared;

/// <summary>
/// Bolinha de "qual canal sincronizou isto", na cor do canal de venda
/// (<see cref="SaleChannelDisplay"/>).
/// </summary>
public class SyncDot : ComponentBase
{
    /// <summary>
    /// Canal com o qual o lançamento foi sincronizado.
    /// </summary>
    [Parameter, EditorRequired]
    public SaleChannel Channel { get; set; }

    /// <summary>
    /// Renders only a titled span with no content; its color comes from the channel CSS class, and
    /// the tooltip names the channel.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "sd " + SaleChannelDisplay.Css(Channel));
        __builder.AddAttribute(2, "title", "Sincronizado com " + SaleChannelRules.Name(Channel));
        __builder.CloseElement();
    }
}
