using RalriVan.Shared.Enums;
using RalriVan.Shared.Rules;

namespace RalriVan.Utilities;

/// <summary>Um alvo de margem no app: um produto ou categoria (nunca "todos"), com a margem herdada
/// que ele usa quando não tem margem própria.</summary>
public sealed record AppMarginTarget(
    SaleChannel Channel,
    string Name,
    Guid? ProductId,
    Guid? CategoryId,
    decimal? BasePrice,
    decimal? OwnMargin,
    decimal InheritedMargin,
    bool InheritedFromCategory,
    PriceRounding Rounding)
{
    public string ChannelName => SaleChannelRules.Name(Channel);
    /// <summary>
    /// 99Food takes the feminine preposition ("na"/"da"); every other channel takes the masculine
    /// ("no"/"do"). OfChannel follows the same rule.
    /// </summary>
    public string InChannel => (Channel == SaleChannel.Food99 ? "na" : "no") + " " + ChannelName;
    public string OfChannel => (Channel == SaleChannel.Food99 ? "da" : "do") + " " + ChannelName;
    /// <summary>
    /// Names the source of the inherited margin for InheritedNote.
    /// </summary>
    public string InheritedLabel => InheritedFromCategory ? "margem da categoria" : "margem geral";

    /// <summary>A margem mostrada no campo de edição: a própria ou, se for herdar, a margem atual.</summary>
    public decimal StartMargin => OwnMargin ?? InheritedMargin;

    /// <summary>
    /// Returns null when there is no base price, so the caller shows no preview; the price is
    /// formatted as Brazilian currency with two decimals.
    /// </summary>
    public string? PreviewFor(decimal margin) =>
        BasePrice is { } baseValue
            ? "Preço " + InChannel + ": " +
              MarketplacePriceRules.Price(baseValue, margin, Rounding).ToString("C2", BrazilCulture.Value)
            : null;

    /// <summary>Null quando tem margem própria: nesse caso não há herança a explicar.</summary>
    public string? InheritedNote => OwnMargin is { } ? null : $"Usando a {InheritedLabel} ({InheritedMargin:0.##}%).";

    /// <summary>
    /// A category target never has a product or base price, so PreviewFor always returns null for
    /// it; the inherited margin is the general one, looked up with a null category, hence
    /// InheritedFromCategory is false.
    /// </summary>
    public static AppMarginTarget ForCategory(SaleChannel channel, IMarketplacePriceTable table, Guid categoryId, string name) =>
        new(channel, name, null, categoryId, null, table.CategoryMargin(categoryId), table.InheritedMargin(null),
            InheritedFromCategory: false, table.Rounding);

    /// <summary>
    /// A product target inherits its category's margin, and the general one when the category has
    /// no margin of its own.
    /// </summary>
    public static AppMarginTarget ForProduct(SaleChannel channel, IMarketplacePriceTable table, Guid productId, Guid? categoryId, string name, decimal basePrice) =>
        new(channel, name, productId, categoryId, basePrice, table.ProductMargin(productId), table.InheritedMargin(categoryId),
            InheritedFromCategory: categoryId is { } category && table.CategoryMargin(category) is not null, table.Rounding);
}

/// <summary>Uma alteração de margem de um alvo. Margem nula volta a herdar.</summary>
public sealed record AppMarginChange(AppMarginTarget Target, decimal? Margin);
