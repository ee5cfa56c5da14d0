namespace RalriVan.Shared.Rules;

using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Food99;

/// <summary>Tabela pronta para cálculo, montada a partir da política da 99Food.</summary>
public sealed class Food99PriceTable : IMarketplacePriceTable
{
    private readonly Food99PricingResponse _pricing;
    private readonly IReadOnlyDictionary<Guid, decimal> _byProduct;
    private readonly IReadOnlyDictionary<Guid, decimal> _byCategory;

    public Food99PriceTable(Food99PricingResponse pricing)
    {
        _pricing = pricing;
        // ToDictionary throws on a duplicate id, so two rules for the same product or category
        // make construction fail.
        _byProduct = pricing.Rules.Where(r => r.ProductId.HasValue).ToDictionary(r => r.ProductId!.Value, r => r.MarginPercent);
        _byCategory = pricing.Rules.Where(r => r.CategoryId.HasValue).ToDictionary(r => r.CategoryId!.Value, r => r.MarginPercent);
    }

    public PriceRounding Rounding => _pricing.Rounding;

    public decimal? ProductMargin(Guid productId) => _byProduct.TryGetValue(productId, out var margin) ? margin : null;

    public decimal? CategoryMargin(Guid categoryId) => _byCategory.TryGetValue(categoryId, out var margin) ? margin : null;

    /// <summary>
    /// Skips the product rule and falls back to the store margin, which gives the margin a product
    /// would inherit without its own rule.
    /// </summary>
    public decimal InheritedMargin(Guid? categoryId)
        => (categoryId is { } id ? CategoryMargin(id) : null) ?? _pricing.MarginPercent;

    /// <summary>Precedence is product, then category, then the store margin.</summary>
    public decimal MarginFor(Guid productId, Guid? categoryId)
        => ProductMargin(productId) ?? InheritedMargin(categoryId);

    /// <summary>
    /// Preço de venda do produto: remarca o base na margem do produto, da categoria
    /// ou da loja, e arredonda conforme a configuração.
    /// </summary>
    public decimal ProductPrice(Guid productId, Guid? categoryId, decimal price)
        => MarketplacePriceRules.Price(price, MarginFor(productId, categoryId), _pricing.Rounding);
}
