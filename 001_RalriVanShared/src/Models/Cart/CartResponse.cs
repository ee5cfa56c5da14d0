/*
 * Mutable class describing a cart: its id and key, a conversion flag, an optional customer,
 * timestamps, a total and its product lines.
 */
using RalriVan.Shared.Models.Customer;

namespace RalriVan.Shared.Models.Cart;

public class CartResponse
{
    public Guid Id { get; set; }
    public Guid CartKey { get; set; }
    public bool Converted { get; set; }
    public CustomerResponse? Customer { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
    public decimal TotalAmount { get; set; }
    /// <summary>
    /// Starts as an empty list, so it is non-null unless a caller assigns null.
    /// </summary>
    public List<CartProductResponse> CartProducts { get; set; } = [];
}
