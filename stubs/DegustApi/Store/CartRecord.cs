// Stand-in for the backend API, written for RalriVan: a cart of the public web menu.
using RalriVan.Shared.Models.Cart;
using RalriVan.Shared.Models.OrderProduct;

namespace DegustApi.Store;

/// <summary>
/// A web menu visitor's cart, by the CartKey the menu keeps in the browser. Its lines are priced
/// like an order's (OrderBook.PriceLine, online channel) when the menu sends them; it is converted
/// once the menu checks it out into an order. The app only lists carts (the cart report).
/// </summary>
public sealed class CartRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public Guid CartKey { get; init; }
    public Guid? CustomerId { get; set; }
    public bool Converted { get; set; }
    public Guid? OrderId { get; set; }
    public List<OrderProductResponse> Lines { get; set; } = [];
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    public decimal TotalAmount => Lines.Sum(l => RalriVan.Shared.Rules.OrderTotals.Line(l.Price, l.UnitDiscount, l.Quantity));

    public CartResponse ToResponse(DataStore s) => new()
    {
        Id = Id,
        CartKey = CartKey,
        Converted = Converted,
        Customer = s.Customers.FirstOrDefault(c => c.Id == CustomerId)?.ToResponse(),
        CreatedAt = CreatedAt,
        UpdatedAt = UpdatedAt,
        TotalAmount = TotalAmount,
        CartProducts = [.. Lines.Select(l => new CartProductResponse
        {
            Id = l.Id,
            Quantity = l.Quantity,
            Price = l.Price,
            UnitDiscount = l.UnitDiscount,
            Observation = l.Observation,
            Product = l.Product,
            Items = l.Items,
            CreatedAt = l.CreatedAt,
            UpdatedAt = l.UpdatedAt,
        })],
    };
}
