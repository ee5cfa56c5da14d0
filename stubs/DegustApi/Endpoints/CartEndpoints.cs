// Stand-in for the backend API, written for RalriVan: /api/v1/cart/search, and the web menu's own
// cart calls played through /stub/cart.
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Cart;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// The app lists the carts (newest first) to compare created with converted. The carts come from
/// the public web menu, which is not rebuilt: a test or a try plays it with PUT /stub/cart/{cartKey}
/// (the cart's lines, priced from the stored menu; the visitor's name and phone when known) and
/// POST /stub/cart/{cartKey}/checkout (CheckoutRequest: the order the cart becomes).
/// </summary>
public static class CartEndpoints
{
    public static IEndpointRouteBuilder MapCartEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapPost("/api/v1/cart/search", (CartFilterRequest filter, DataStore store) =>
            store.Read(s => Paging.Page(Filter(s, filter.Converted, filter.Customer, filter.CreatedFrom, filter.CreatedTo)
                .Select(c => c.ToResponse(s)), filter.PageIndex, filter.PageSize)));

        var stub = app.MapGroup("/stub/cart").AllowAnonymous();

        stub.MapPut("/{cartKey:guid}", (Guid cartKey, UpdateCartRequest request, string? customerName, string? customerPhone,
            DataStore store, TimeProvider clock) =>
            store.Write(s =>
            {
                var now = clock.GetUtcNow();
                var cart = s.Carts.FirstOrDefault(c => c.CartKey == cartKey);
                if (cart is null)
                    s.Carts.Add(cart = new CartRecord { CartKey = cartKey, CreatedAt = now });
                else
                    cart.UpdatedAt = now;
                cart.Lines = [.. request.Products.Select(p => p.Quantity <= 0
                    ? throw CartException.ThrowCartInvalidQuantity()
                    : s.PriceLine(p.ProductId, p.Quantity, p.Items, p.Observation, Guid.NewGuid(), PromotionRules.ChannelOf(OrderSource.App), now))];
                cart.CustomerId = s.CustomerFor(customerName, customerPhone, now) ?? cart.CustomerId;
                return cart.ToResponse(s);
            }));

        // The menu's checkout: the cart becomes a web order (its lines as priced in the cart) and
        // counts as converted; the payment chosen on delivery waits as a pending payment.
        stub.MapPost("/{cartKey:guid}/checkout", async (Guid cartKey, CheckoutRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var now = clock.GetUtcNow();
            var created = store.Write(s =>
            {
                var cart = s.Carts.FirstOrDefault(c => c.CartKey == cartKey) ?? throw CartException.ThrowCartNotFound();
                if (cart.Converted || cart.Lines.Count == 0)
                    OrderException.ThrowOrderNoProducts();
                var o = new OrderRecord
                {
                    OrderNumber = s.NextOrderNumber(),
                    Source = OrderSource.App,
                    Status = s.Company.AutoAcceptOrders ? OrderStatus.InPreparation : OrderStatus.Pending,
                    CustomerName = request.CustomerName?.Trim(),
                    NeighborhoodId = request.NeighborhoodId,
                    DeliveryAddress = request.DeliveryAddress?.Trim(),
                    DeliveryAddressComplement = request.DeliveryAddressComplement?.Trim(),
                    DeliveryNumber = request.DeliveryNumber?.Trim(),
                    Observation = request.Observations?.Trim(),
                    Lines = [.. cart.Lines],
                    CreatedAt = now,
                };
                s.Recompute(o);
                StockLedger.Consume(s, o.Id, o.OrderNumber, o.Lines, "Cardápio", now);
                o.CustomerId = s.CustomerFor(o.CustomerName, request.CustomerPhone, now) ?? cart.CustomerId;
                s.Orders.Add(o);
                if (request.PaymentMethod is { } method and not PaymentMethod.Online)
                    s.Payments.Add(new PaymentRecord
                    {
                        Number = s.NextPaymentNumber(), OrderId = o.Id, Method = method, Amount = o.TotalAmount,
                        ChangeFor = method == PaymentMethod.Cash ? request.ChangeFor : null, CreatedAt = now,
                    });
                cart.Converted = true;
                cart.OrderId = o.Id;
                cart.CustomerId ??= o.CustomerId;
                cart.UpdatedAt = now;
                return o.ToResponse(s);
            });
            await hub.NewOrderAsync(new NewOrderNotification(created.OrderNumber, null, created.Source.ToString(), now.UtcDateTime));
            return created;
        });

        return app;
    }

    /// <summary>Newest first; customer matches the name or the phone's digits; the period is on the creation.</summary>
    public static IEnumerable<CartRecord> Filter(DataStore s, bool? converted, string? customer, DateTimeOffset? from, DateTimeOffset? to)
    {
        var digits = new string((customer ?? "").Where(char.IsDigit).ToArray());
        return s.Carts
            .Where(c => converted is null || c.Converted == converted)
            .Where(c => string.IsNullOrWhiteSpace(customer)
                || s.Customers.FirstOrDefault(x => x.Id == c.CustomerId) is { } who
                    && (who.Name.Contains(customer.Trim(), StringComparison.OrdinalIgnoreCase) || (digits.Length > 0 && who.Phone.Contains(digits))))
            .Where(c => from is null || c.CreatedAt >= from)
            .Where(c => to is null || c.CreatedAt <= to)
            .OrderByDescending(c => c.CreatedAt);
    }
}
