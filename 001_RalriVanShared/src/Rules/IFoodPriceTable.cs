namespace RalriVan.Shared.Rules;

using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.IFood;

/// <summary>Tabela pronta para cálculo, montada a partir da política do iFood.</summary>
public sealed partial class IFoodPriceTable : IMarketplacePriceTable
{
    private readonly IFoodPricingResponse _pricing;
    private readonly IReadOnlyDictionary<Guid, decimal> _byProduct;
    private readonly IReadOnlyDictionary<Guid, decimal> _byCategory;

    public IFoodPriceTable(IFoodPricingResponse pricing)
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
    /// Skips the product rule and always falls back to the Delivery store margin, which gives the
    /// margin a product would inherit without its own rule.
    /// </summary>
    public decimal InheritedMargin(Guid? categoryId)
        => (categoryId is { } id ? CategoryMargin(id) : null) ?? StoreMargin(IFoodSalesChannel.Delivery);

    /// <summary>
    /// Lists only the channels whose margin is set, so channels without their own policy are not
    /// offered.
    /// </summary>
    public IReadOnlyList<IFoodSalesChannel> ExtraChannels =>
        new[]
        {
            IFoodSalesChannel.DigitalMenu,
            IFoodSalesChannel.DineIn
        }.Where(HasOwnMargin).ToList();

    /// <summary>
    /// Precedence is product, then category, then the channel's store margin; a product rule wins
    /// on every channel.
    /// </summary>
    public decimal MarginFor(Guid productId, Guid? categoryId, IFoodSalesChannel channel = IFoodSalesChannel.Delivery)
    {
        if (_byProduct.TryGetValue(productId, out var product)) return product;
        if (categoryId is { } catId && _byCategory.TryGetValue(catId, out var category)) return category;
        return StoreMargin(channel);
    }

    /// <summary>
    /// Preço de venda do produto: remarca o base na margem do produto, da categoria
    /// ou da loja do canal, e arredonda conforme a configuração.
    /// </summary>
    public decimal ProductPrice(decimal price, Guid productId, Guid? categoryId, IFoodSalesChannel channel = IFoodSalesChannel.Delivery)
        => MarketplacePriceRules.Price(price, MarginFor(productId, categoryId, channel), _pricing.Rounding);

    /// <summary>Adicional de opção, remarcado na margem da loja, sem arredondar.</summary>
    public decimal OptionPrice(decimal price, IFoodSalesChannel channel = IFoodSalesChannel.Delivery)
        => MarketplacePriceRules.WithMargin(price, StoreMargin(channel));

    /// <summary>Whether the channel has a store margin of its own.</summary>
    public bool HasOwnMargin(IFoodSalesChannel channel) => ChannelMargin(channel) is not null;

    /// <summary>
    /// A channel with no margin of its own falls back to the general store margin.
    /// </summary>
    private decimal StoreMargin(IFoodSalesChannel channel) => ChannelMargin(channel) ?? _pricing.MarginPercent;

    /// <summary>Canais com política própria (Cardápio digital e No local).</summary>
    private decimal? ChannelMargin(IFoodSalesChannel channel) => channel switch
    {
        IFoodSalesChannel.DigitalMenu => _pricing.DigitalMenuMarginPercent,
        IFoodSalesChannel.DineIn => _pricing.DineInMarginPercent,
        _ => null
    };
}
