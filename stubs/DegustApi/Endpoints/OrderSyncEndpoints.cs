// Stand-in for the backend API, written for RalriVan: POST /api/v1/order/sync (orders the app took
// or edited while it was offline).
using DegustApi.Hubs;
using DegustApi.Security;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// The app's outbox sends each offline order here, keyed by the id the app gave it: the first time
/// it is taken as POST /order takes one (OrderEndpoints.Take), with that id and the time it was
/// taken, so payments queued for it find it; a resend answers it as it is. An order edited offline
/// comes with the updatedAt and line ids the app last saw: if the order changed since, 409; if it
/// was finished or cancelled meanwhile, it is answered unchanged; else its lines become the ones
/// sent (OrderEndpoints.Edit).
/// </summary>
public static class OrderSyncEndpoints
{
    private const string ChangedMessage =
        "O pedido foi alterado em outro aparelho enquanto este estava offline. Confira o pedido e refaça a alteração.";

    public static IEndpointRouteBuilder MapOrderSyncEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapPost("/api/v1/order/sync", async (OrderSyncRequest request, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var now = clock.GetUtcNow();
            var sync = store.Write(s =>
            {
                var user = CurrentUser.Of(http.User, s);
                if (s.Orders.FirstOrDefault(o => o.Id == request.ExternalId) is not { } o)
                {
                    var (created, isNew) = OrderEndpoints.Take(s, ToCreate(request), user, now, request.ExternalId, request.CreatedAt);
                    return new Synced(created, isNew, false, [], []);
                }
                // A resend of the order as taken (no base), or of lines it already has.
                if (o.Status is OrderStatus.Finished or OrderStatus.Cancelled
                    || request.BaseUpdatedAt is null && request.BaseProductIds is null || Unchanged(o, request))
                    return new Synced(o.ToResponse(s), false, false, [], []);
                if (request.BaseUpdatedAt is { } seen && seen != (o.UpdatedAt ?? o.CreatedAt)
                    || request.BaseProductIds is { } ids && !ids.ToHashSet().SetEquals(o.Lines.Select(l => l.Id)))
                    throw new UserFriendlyException(ErrorCode.VersionConflict, ChangedMessage, ChangedMessage);

                var products = request.Products.Select(p => new UpdateOrderProductRequest(p.ProductId, p.Quantity, p.Items, p.Observation, p.ExternalId)).ToList();
                var (kitchen, warnings, returned) = OrderEndpoints.Edit(s, o, new UpdateOrderRequest(Products: products), user.UserName, now);
                o.UpdatedAt = now;
                return new Synced(o.ToResponse(s, warnings), false, true, o.TableId is null ? [] : kitchen, returned);
            });

            var order = sync.Order;
            if (sync.New)
                await hub.NewOrderAsync(new NewOrderNotification(order.OrderNumber, order.Table?.Number, order.Source.ToString(), now.UtcDateTime));
            if (sync.Edited)
                await hub.OrderChangedAsync(new OrderChangedNotification(order.OrderNumber, order.Table?.Number, order.Source.ToString(), now.UtcDateTime));
            if (sync.Kitchen.Count > 0)
                await hub.KitchenItemsAddedAsync(new KitchenItemsAddedNotification(order.Id, order.Table!.Number, now, sync.Kitchen));
            await OrderEndpoints.PaymentEvents(hub, [.. sync.Returned.Select(p => (p.Number, p.Id, order.OrderNumber, p.Status))], now);
            return Results.Ok(order);
        });

        return app;
    }

    /// <summary>What one sync did, for the hub events sent after the store is let go.</summary>
    private sealed record Synced(OrderResponse Order, bool New, bool Edited, List<string> Kitchen, List<PaymentRecord> Returned);

    private static CreateOrderRequest ToCreate(OrderSyncRequest r) => new(
        r.CustomerName, r.CustomerPhone, r.TableId, r.DeliveryAddress, r.NeighborhoodId, r.Discount, r.Observation, r.Source,
        [.. r.Products.Select(p => new CreateOrderProductRequest(p.ProductId, p.Quantity, p.Items, p.Observation, p.ExternalId))],
        DeliveryAddressComplement: r.DeliveryAddressComplement,
        DiscountReason: r.DiscountReason,
        DeliveryNumber: r.DeliveryNumber);

    /// <summary>The same lines (ids, products, quantities, notes, options) as the order has: a resend.</summary>
    private static bool Unchanged(OrderRecord o, OrderSyncRequest r) =>
        r.Products.Count == o.Lines.Count && r.Products.All(p =>
            o.Lines.FirstOrDefault(l => l.Id == p.ExternalId) is { } l
            && l.Product.Id == p.ProductId && l.Quantity == p.Quantity
            && l.Observation == (string.IsNullOrWhiteSpace(p.Observation) ? null : p.Observation.Trim())
            && (OptionDisplay.Choices(l.Items) ?? []).SequenceEqual(p.Items ?? []));
}
