/*
 * Checks marketplace price rules: the percentage margin, the cent-rounding modes laid over it, and
 * IFoodPriceTable choosing a margin by product rule, then category rule, then channel margin, then
 * store margin. The table is built from one fixed pricing response, so every expected value can be
 * traced from the margins written above Table.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests;

public class MarketplaceTests
{
    /// <summary>
    /// Prices of zero or below come back unchanged: 0 and −5 with a 15% margin stay 0 and −5.
    /// </summary>
    [Theory]
    // 10.15 × 1.10 = 11.165 → 11.17 (half away from zero).
    [InlineData(10.15, 10, 11.17)]
    [InlineData(10, 15, 11.50)]
    [InlineData(10.37, 0, 10.37)]
    [InlineData(0, 15, 0)]
    [InlineData(-5, 15, -5)]
    public void WithMargin_raises_the_price_by_the_margin(decimal price, decimal margin, decimal expected)
    {
        Assert.Equal(expected, MarketplacePriceRules.WithMargin(price, margin));
    }

    /// <summary>
    /// Rounding is applied after the margin: 10 × 1.15 = 11.50 becomes 11.90, 11.99 or 12 depending
    /// on the mode, while 10 × 1.09 = 10.90 already ends in ,90 and 11 is already a whole real.
    /// </summary>
    [Theory]
    [InlineData(10, 15, PriceRounding.None, 11.50)]
    [InlineData(10, 15, PriceRounding.Cents90, 11.90)]
    // 9.95 × 1.10 = 10.945 → 10.95, past ,90, so the next real's ,90.
    [InlineData(9.95, 10, PriceRounding.Cents90, 11.90)]
    [InlineData(10, 9, PriceRounding.Cents90, 10.90)]
    [InlineData(10, 15, PriceRounding.Cents99, 11.99)]
    [InlineData(10, 15, PriceRounding.WholeUp, 12)]
    [InlineData(10, 10, PriceRounding.WholeUp, 11)]
    // Without a margin the price is left as it is, not rounded.
    [InlineData(10.37, 0, PriceRounding.Cents90, 10.37)]
    [InlineData(0, 15, PriceRounding.WholeUp, 0)]
    public void Price_applies_the_margin_then_the_rounding(decimal price, decimal margin, PriceRounding rounding, decimal expected)
    {
        Assert.Equal(expected, MarketplacePriceRules.Price(price, margin, rounding));
    }

    /// <summary>
    /// The numbers 701, 702, 801 and 802 used in the InlineData below are the same ones passed to G
    /// here, so each case names one of these ids.
    /// </summary>
    static readonly Guid OwnProduct = PizzaOptionTests.G(701), OtherProduct = PizzaOptionTests.G(702);
    static readonly Guid OwnCategory = PizzaOptionTests.G(801), OtherCategory = PizzaOptionTests.G(802);

    // Store 10%, digital menu 5%, dine-in without its own margin; product rule 30%, category rule 20%.
    static IFoodPriceTable Table(decimal? dineIn = null) => new(new IFoodPricingResponse(10m, PriceRounding.Cents90,
        [new(OwnProduct, null, 30m), new(null, OwnCategory, 20m)], DigitalMenuMarginPercent: 5m, DineInMarginPercent: dineIn));

    /// <summary>
    /// Product 701 has its own 30% rule and keeps it on every channel. Product 702 falls to the 20%
    /// rule of category 801, then to the digital menu's 5%, and finally to the store's 10%, since
    /// the table has no dine-in margin of its own.
    /// </summary>
    [Theory]
    [InlineData(701, 801, IFoodSalesChannel.Delivery, 30)]
    [InlineData(701, 801, IFoodSalesChannel.DigitalMenu, 30)]
    [InlineData(702, 801, IFoodSalesChannel.DigitalMenu, 20)]
    [InlineData(702, 802, IFoodSalesChannel.Delivery, 10)]
    [InlineData(702, 0, IFoodSalesChannel.DigitalMenu, 5)]
    [InlineData(702, 0, IFoodSalesChannel.DineIn, 10)]
    public void MarginFor_goes_product_then_category_then_channel_then_store(int product, int category, IFoodSalesChannel channel, decimal expected)
    {
        // A category of 0 in the data stands for a product with no category.
        Guid? categoryId = category == 0 ? null : PizzaOptionTests.G(category);

        Assert.Equal(expected, Table().MarginFor(PizzaOptionTests.G(product), categoryId, channel));
    }

    [Fact]
    public void IFood_table_prices_products_rounded_and_options_unrounded()
    {
        var table = Table();

        // 20 × 1.20 = 24 → 24,90.
        Assert.Equal(24.90m, table.ProductPrice(20m, OtherProduct, OwnCategory));
        // 20 × 1.05 = 21 → 21,90 on the digital menu.
        Assert.Equal(21.90m, table.ProductPrice(20m, OtherProduct, null, IFoodSalesChannel.DigitalMenu));
        // Options take the store margin of the channel, never the product's, and are not rounded: 4.50 × 1.05 = 4.725 → 4.73.
        Assert.Equal(4.73m, table.OptionPrice(4.50m, IFoodSalesChannel.DigitalMenu));
        // With no channel given the option takes the store's 10%: 4.50 × 1.10 = 4.95, left
        // unrounded.
        Assert.Equal(4.95m, table.OptionPrice(4.50m));
    }

    [Fact]
    public void IFood_table_inherited_margin_and_own_channels()
    {
        var table = Table();

        // The inherited margin skips product rules: the category rule if one matches, otherwise
        // the store's 10%, also for a null category.
        Assert.Equal(20m, table.InheritedMargin(OwnCategory));
        Assert.Equal(10m, table.InheritedMargin(OtherCategory));
        Assert.Equal(10m, table.InheritedMargin(null));

        Assert.Equal([IFoodSalesChannel.DigitalMenu], table.ExtraChannels);
        Assert.False(table.HasOwnMargin(IFoodSalesChannel.Delivery));
        // A dine-in margin of zero is still its own margin, and overrides the store's.
        var withDineIn = Table(dineIn: 0m);
        Assert.True(withDineIn.HasOwnMargin(IFoodSalesChannel.DineIn));
        Assert.Equal([IFoodSalesChannel.DigitalMenu, IFoodSalesChannel.DineIn], withDineIn.ExtraChannels);
        // The dine-in margin of 0 means no margin, so 15.37 is returned as is and Cents90 is not
        // applied.
        Assert.Equal(15.37m, withDineIn.ProductPrice(15.37m, OtherProduct, null, IFoodSalesChannel.DineIn));
    }
}
