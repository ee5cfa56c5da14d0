/*
 * Pins the order money rules: line totals with unit discounts rounded to cents away from zero,
 * order totals with freight and order discount, limits on both kinds of discount, cash change, and
 * freight chosen from neighbourhood and company fees and free-delivery thresholds.
 */
using RalriVan.Shared.Rules;

namespace RalriVan.Tests;

public class OrderMoneyTests
{
    [Theory]
    // (10.50 - 0.25) × 0.5 = 5.125: away from zero gives 5.13 (banker's would give 5.12).
    [InlineData(10.50, 0.25, 0.5, 5.13)]
    [InlineData(7.345, 0, 5, 36.73)]
    [InlineData(12.90, 2.90, 3, 30.00)]
    public void Line_subtracts_the_unit_discount_and_rounds_away_from_zero(
        decimal unitPrice, decimal unitDiscount, decimal quantity, decimal expected)
    {
        Assert.Equal(expected, OrderTotals.Line(unitPrice, unitDiscount, quantity));
    }

    [Fact]
    public void Order_of_two_lines_adds_up_with_freight_and_order_discount()
    {
        // (49.90 − 5) × 2 = 89.80 and 7.50 × 3 = 22.50 make the 112.30 subtotal; with 8 freight
        // and a 10 discount the total is 112.30 + 8 − 10 = 110.30.
        var pizza = OrderTotals.Line(49.90m, 5m, 2);
        var soda = OrderTotals.Line(7.50m, 0m, 3);
        var subTotal = pizza + soda;

        Assert.Equal(44.90m, OrderTotals.UnitNet(49.90m, 5m));
        Assert.Equal(10m, OrderTotals.LineDiscount(5m, 2));
        Assert.Equal(112.30m, subTotal);
        Assert.Equal(110.30m, OrderTotals.Total(subTotal, 8m, 10m));
        // Null freight and null discount leave the total equal to the subtotal.
        Assert.Equal(112.30m, OrderTotals.Total(subTotal, null, null));
    }

    [Theory]
    [InlineData(-1, 10, 0)]
    [InlineData(3, 10, 3)]
    [InlineData(15, 10, 10)]
    [InlineData(5, -2, 0)]
    public void ClampUnitDiscount_keeps_the_discount_between_zero_and_the_price(
        decimal discount, decimal unitPrice, decimal expected)
    {
        Assert.Equal(expected, OrderTotals.ClampUnitDiscount(discount, unitPrice));
    }

    [Theory]
    [InlineData(null, 50, 10d, 0)]
    [InlineData(-5d, 50, null, 0)]
    [InlineData(20d, 50, null, 20)]
    // The ceiling includes the freight: 50 + 10.
    [InlineData(70d, 50, 10d, 60)]
    [InlineData(70d, 50, null, 50)]
    public void ClampDiscount_caps_the_order_discount_at_subtotal_plus_freight(
        double? discount, decimal subTotal, double? freight, decimal expected)
    {
        Assert.Equal(expected, OrderTotals.ClampDiscount((decimal?)discount, subTotal, (decimal?)freight));
    }

    [Theory]
    [InlineData(100d, 73.50, 26.50)]
    [InlineData(73.50, 73.50, null)]
    [InlineData(50d, 73.50, null)]
    [InlineData(null, 73.50, null)]
    public void CashChange_is_given_only_when_more_than_the_total_was_handed_over(
        double? changeFor, decimal amount, double? expected)
    {
        Assert.Equal((decimal?)expected, CashChange.Of((decimal?)changeFor, amount));
    }

    [Theory]
    // Neighbourhood threshold reached (inclusive).
    [InlineData(100, 8d, 100d, 5d, false, 0, 0)]
    // Just under it: the neighbourhood fee wins over the company fee.
    [InlineData(99.99, 8d, 100d, 5d, false, 0, 8)]
    // Company threshold applies even when the neighbourhood has its own fee.
    [InlineData(60, 8d, null, 5d, true, 50, 0)]
    // Company threshold off, or at zero, is ignored.
    [InlineData(80, null, null, 6d, false, 50, 6)]
    [InlineData(80, null, null, 6d, true, 0, 6)]
    [InlineData(49.99, null, null, 6d, true, 50, 6)]
    [InlineData(10, null, null, null, false, 0, 0)]
    public void CalculateFreight_checks_free_thresholds_then_falls_back_from_neighbourhood_to_company_fee(
        decimal subTotal, double? neighborhoodFee, double? neighborhoodFreeAbove, double? companyFee,
        bool companyFreeEnabled, decimal companyFreeMinimum, decimal expected)
    {
        Assert.Equal(expected, StoreRules.CalculateFreight(subTotal, (decimal?)neighborhoodFee,
            (decimal?)neighborhoodFreeAbove, (decimal?)companyFee, companyFreeEnabled, companyFreeMinimum));
    }
}
