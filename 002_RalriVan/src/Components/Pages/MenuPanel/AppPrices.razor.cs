namespace RalriVan.Components.Pages.MenuPanel;

using System.Collections.Generic;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;

/// <summary>
/// Exibe os preços nativos já derivados das plataformas sincronizadas
/// (iFood, 99Food) em um botão por canal, que só ativa o ponteiro de margem
/// do canal (<see cref="OnEdit"/>). Plataformas sem sincronização ativa não
/// participam.
/// </summary>
public class AppPrices : ComponentBase
{
    /// <summary>Produto cujos preços são exibidos.</summary>
    [Parameter, EditorRequired] public ProductResponse Product { get; set; } = null!;

    /// <summary>Mapa de preços do iFood em runtime (null = sem derivação nativa).</summary>
    [Parameter] public IFoodPriceTable? IFood { get; set; }

    /// <summary>Mapa de preços do 99Food em runtime (null = sem derivação nativa).</summary>
    [Parameter] public Food99PriceTable? Food99 { get; set; }

    /// <summary>Desabilita os botões (sessão do mapa encerrada).</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>Ativa o ponteiro de margem do canal selecionado.</summary>
    [Parameter, EditorRequired] public EventCallback<SaleChannel> OnEdit { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every button reuses the same sequence numbers; with at most two fixed-order channels,
        // diffing by position is enough.
        foreach (var (channel, price) in Prices())
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "ap-price " + SaleChannelDisplay.Css(channel));
            builder.AddAttribute(3, "title", "Margem");
            // Disabled is a boolean attribute, so false removes it from the markup.
            builder.AddAttribute(4, "disabled", Disabled);
            builder.AddAttribute(5, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit.InvokeAsync(channel)));
            builder.AddContent(7, SaleChannelRules.Name(channel));
            builder.AddContent(8, " ");
            builder.OpenElement(9, "strong");
            // C2 uses the current culture, so the currency symbol and separators follow the app's
            // culture.
            builder.AddContent(11, price.ToString("C2"));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>Pares canal→preço, em ordem fixa, dos canais que o produto vende.</summary>
    private IEnumerable<(SaleChannel Channel, decimal Price)> Prices()
    {
        // A product with no category passes null, and the table then falls back to its
        // product-level or general rules.
        var categoryId = Product.Category?.Id;

        // All three conditions must hold: the table has been loaded, sync is enabled for the
        // product, and the product sells on the channel; if any fails, the button is left out.
        if (IFood is not null && Product.IFoodSynced
            && SaleChannelRules.Sells(Product.SaleChannels, SaleChannel.IFood))
        {
            // iFood is always listed before 99Food, so the order of the buttons stays fixed.
            yield return
            (
                SaleChannel.IFood,
                IFood.ProductPrice(
                    Product.Price,
                    Product.Id,
                    categoryId,
                    RalriVan.Shared.Enums.IFoodSalesChannel.Delivery)
            );
        }

        if (Food99 is not null && Product.Food99Synced
            && SaleChannelRules.Sells(Product.SaleChannels, SaleChannel.Food99))
        {
            yield return
            (
                SaleChannel.Food99,
                Food99.ProductPrice(Product.Id, categoryId, Product.Price)
            );
        }
    }
}
