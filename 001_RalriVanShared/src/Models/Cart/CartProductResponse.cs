/*
 * Mutable class describing one product line of a cart, with quantity, unit price, per-unit
 * discount, an optional product and optional nested items.
 */
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Product;

namespace RalriVan.Shared.Models.Cart;

public class CartProductResponse
{
    public Guid Id { get; set; }
    /// <summary>
    /// Decimal rather than integer, so fractional quantities such as 1.5 can be held.
    /// </summary>
    public decimal Quantity { get; set; }
    public decimal Price { get; set; }
    public decimal UnitDiscount { get; set; }
    public string? Observation { get; set; }
    public ProductResponse? Product { get; set; }
    public List<ItemResponse>? Items { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
