// Stand-in for the backend API, written for RalriVan: sending an order out — to one of the store's
// couriers (/api/v1/courier/assign, /api/v1/courier/order/{orderId}/cancel) or to a delivery
// partner (/api/v1/delivery/..., Uber's tip, notes and refund under /api/v1/uber/order) — and what the courier app and the partner answer
// (POST /stub/courier/{orderId}/{status}, /stub/delivery/{orderId}, /stub/delivery/{orderId}/address-change,
// /stub/delivery/{orderId}/cancel-reasons).
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Courier;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.Uber;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// A ready delivery order goes out with one courier or one partner at a time. The partners are the
/// ones the store set up (Uber with its account saved, iFood when linked); the partner is never
/// called, so a quote is worked out from the store's own data — the order's freight and the
/// store's estimated delivery time — and lasts 15 minutes. The courier's and the partner's progress
/// arrive by the /stub calls and reach the app as CourierUpdated.
/// </summary>
public static class DeliveryEndpoints
{
    private static readonly TimeSpan QuoteLifetime = TimeSpan.FromMinutes(15);

    public static IEndpointRouteBuilder MapDeliveryEndpoints(this IEndpointRouteBuilder app)
    {
        var courier = app.MapGroup("/api/v1/courier");

        courier.MapPost("/assign", (AssignCourierRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(request.OrderId, store, clock, hub, (s, o, now) =>
            {
                var c = s.Couriers.FirstOrDefault(c => c.Id == request.CourierId) ?? throw CourierException.ThrowNotFound();
                if (!c.Active)
                    CourierException.ThrowInactive();
                if (!o.IsDelivery || o.TableId is not null)
                    CourierException.ThrowNotDelivery();
                if (o.Status is OrderStatus.Cancelled or OrderStatus.Finished or OrderStatus.Delivered)
                    CourierException.ThrowOrderClosed();
                if (o.Status != OrderStatus.ReadyForDelivery)
                    CourierException.ThrowInvalidOrderStatus();
                if (CourierRules.IsActive(o.CourierStatus) || PartnerDeliveryRules.IsActive(o.Partner?.Status))
                    CourierException.ThrowAlreadyAssigned();
                o.CourierId = c.Id;
                o.CourierName = c.Name;
                o.CourierStatus = CourierAssignmentStatus.Sent;
                o.CourierAssignedAt = now;
                return null;
            }));

        courier.MapPost("/order/{orderId:guid}/cancel", (Guid orderId, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (_, o, _) =>
            {
                if (!CourierRules.IsActive(o.CourierStatus))
                    CourierException.ThrowNotAssigned();
                o.CourierStatus = CourierAssignmentStatus.Cancelled;
                return null;
            }));

        var delivery = app.MapGroup("/api/v1/delivery");

        delivery.MapGet("/partners", (DataStore store) => store.Read(Partners));

        delivery.MapPost("/order/{orderId:guid}/quotes", (Guid orderId, PartnerQuoteRequest request, DataStore store, TimeProvider clock) =>
        {
            var now = clock.GetUtcNow();
            return Results.Ok(store.Write(s =>
            {
                var o = s.Order(orderId);
                var partners = Partners(s);
                if (partners.Count == 0)
                    DeliveryException.ThrowPartnerUnavailable();
                EnsureDispatchable(o);
                var readyAt = now.AddMinutes(Math.Max(request.ReadyInMinutes ?? 0, 0));
                o.PartnerQuotes = [.. partners.Select(p => new PartnerQuoteResponse(
                    p, Guid.NewGuid().ToString("N"), o.Freight ?? s.Company.DeliveryFee,
                    (int)(readyAt - now).TotalMinutes + s.Company.EstimatedDeliveryTimeMinutes, now + QuoteLifetime))];
                return o.PartnerQuotes;
            }));
        });

        delivery.MapPost("/order/{orderId:guid}/request", (Guid orderId, RequestPartnerDeliveryRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (_, o, now) =>
            {
                EnsureDispatchable(o);
                var quote = o.PartnerQuotes.FirstOrDefault(q => q.Partner == request.Partner && q.QuoteId == request.QuoteId);
                if (quote is null || quote.ExpiresAt < now)
                    DeliveryException.ThrowQuoteExpired();
                o.Partner = new PartnerDeliveryRecord { Partner = quote.Partner, QuoteId = quote.QuoteId, Fee = quote.Fee };
                o.PartnerQuotes = [];
                return null;
            }));

        delivery.MapGet("/order/{orderId:guid}", (Guid orderId, DataStore store) => store.Read(s =>
            s.Order(orderId).Partner?.ToResponse() ?? throw DeliveryException.ThrowNotRequested()));

        // With no reasons from the partner the app cancels after a plain confirmation.
        delivery.MapGet("/order/{orderId:guid}/cancel-reasons", (Guid orderId, DataStore store) => store.Read(s =>
            s.Order(orderId).Partner?.CancelReasons ?? []));

        delivery.MapPost("/order/{orderId:guid}/cancel", (Guid orderId, CancelPartnerDeliveryRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (_, o, _) =>
            {
                if (o.Partner is not { } partner || !PartnerDeliveryRules.IsActive(partner.Status))
                    throw DeliveryException.ThrowNotRequested();
                partner.CheckCancelReason(request.ReasonCode);
                partner.Status = PartnerDeliveryStatus.Cancelled;
                partner.CancelRequested = true;
                return null;
            }));

        delivery.MapPost("/order/{orderId:guid}/address-change/{answer}", (Guid orderId, string answer, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (_, o, now) =>
            {
                if (o.Partner?.AddressChange is not { } change)
                    throw DeliveryException.ThrowNoAddressChange();
                if (change.AnswerUntil < now)
                    DeliveryException.ThrowAddressChangeExpired();
                // The partner sends one whole address line: it stands alone once accepted.
                if (answer == "accept")
                    (o.DeliveryAddress, o.DeliveryNumber, o.DeliveryAddressComplement) = (change.Address, null, null);
                o.Partner.AddressChange = null;
                return null;
            }));

        var uber = app.MapGroup("/api/v1/uber/order");

        uber.MapPatch("/{orderId:guid}", (Guid orderId, UberDeliveryEditRequest request, DataStore store) => store.Write(s =>
        {
            if (s.Order(orderId).Partner is not { CanEdit: true } partner)
                throw DeliveryException.ThrowInvalidStatus();
            if (request.Tip is < 0)
                PaymentException.ThrowInvalidAmount();
            partner.Tip = request.Tip ?? partner.Tip;
            partner.CourierNotes = request.Notes?.Trim() ?? partner.CourierNotes;
            return partner.ToResponse();
        }));

        uber.MapPost("/{orderId:guid}/refund", (Guid orderId, UberRefundRequest request, DataStore store) => store.Write(s =>
        {
            if (s.Order(orderId).Partner is not { CanRequestRefund: true } partner)
                throw DeliveryException.ThrowInvalidStatus();
            if (request.Amount <= 0)
                PaymentException.ThrowInvalidAmount();
            partner.RefundSubmitted = true;
            return partner.ToResponse();
        }));

        var stub = app.MapGroup("/stub").AllowAnonymous();

        // The courier app: Accepted, Rejected, PickedUp (the order goes out) or Delivered (the order is delivered).
        stub.MapPost("/courier/{orderId:guid}/{status}", (Guid orderId, CourierAssignmentStatus status, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (_, o, _) =>
            {
                if (!CourierRules.IsActive(o.CourierStatus) || status is CourierAssignmentStatus.Sent or CourierAssignmentStatus.Cancelled)
                    CourierException.ThrowInvalidStep();
                o.CourierStatus = status;
                if (status == CourierAssignmentStatus.PickedUp && o.Status == OrderStatus.ReadyForDelivery)
                    o.Status = OrderStatus.OutForDelivery;
                if (status == CourierAssignmentStatus.Delivered && o.Status is OrderStatus.ReadyForDelivery or OrderStatus.OutForDelivery)
                    o.Status = OrderStatus.Delivered;
                return new CourierUpdatedNotification(o.Id, o.OrderNumber, o.CourierName ?? "", status.ToString());
            }));

        // The partner's progress, in the form the backend keeps its webhooks (PartnerDeliveryUpdate).
        stub.MapPost("/delivery/{orderId:guid}", (Guid orderId, PartnerDeliveryUpdate update, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (_, o, _) =>
            {
                if (o.Partner is not { } partner)
                    throw DeliveryException.ThrowNotRequested();
                var newDropCode = update.Details?.DropCode is { } code && code != partner.DropCode;
                partner.Status = update.Status;
                partner.TrackingUrl = update.TrackingUrl ?? partner.TrackingUrl;
                partner.Fee = update.Fee ?? partner.Fee;
                partner.Details = update.Details ?? partner.Details;
                if (update.Status is PartnerDeliveryStatus.PickedUp or PartnerDeliveryStatus.InTransit && o.Status == OrderStatus.ReadyForDelivery)
                    o.Status = OrderStatus.OutForDelivery;
                if (update.Status == PartnerDeliveryStatus.Delivered && o.Status is OrderStatus.ReadyForDelivery or OrderStatus.OutForDelivery)
                    o.Status = OrderStatus.Delivered;
                var name = partner.CourierName ?? PartnerDeliveryRules.Name(partner.Partner);
                var step = newDropCode ? "PartnerDropCode" : update.Status switch
                {
                    PartnerDeliveryStatus.GoingToPickup => "Accepted",
                    PartnerDeliveryStatus.PickedUp or PartnerDeliveryStatus.InTransit => "PickedUp",
                    PartnerDeliveryStatus.Delivered => "Delivered",
                    PartnerDeliveryStatus.Failed => "PartnerFailed",
                    PartnerDeliveryStatus.Cancelled or PartnerDeliveryStatus.Returned => "PartnerCancelled",
                    _ => null,
                };
                return step is null ? null : new CourierUpdatedNotification(o.Id, o.OrderNumber, name, step, newDropCode ? partner.DropCode : update.ProviderStatus);
            }));

        // The reasons the partner takes to cancel this delivery.
        stub.MapPost("/delivery/{orderId:guid}/cancel-reasons", (Guid orderId, List<DeliveryCancelReasonResponse> reasons, DataStore store) => store.Write(s =>
        {
            var partner = s.Order(orderId).Partner ?? throw DeliveryException.ThrowNotRequested();
            partner.CancelReasons = reasons;
            return reasons;
        }));

        // The customer asked the partner for another address; the store answers until AnswerUntil.
        stub.MapPost("/delivery/{orderId:guid}/address-change", (Guid orderId, DeliveryAddressChangeResponse change, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (_, o, _) =>
            {
                if (o.Partner is not { } partner || !PartnerDeliveryRules.IsActive(partner.Status))
                    throw DeliveryException.ThrowNotRequested();
                partner.AddressChange = change;
                return new CourierUpdatedNotification(o.Id, o.OrderNumber, PartnerDeliveryRules.Name(partner.Partner), "PartnerAddressChange", change.Address);
            }));

        return app;
    }

    /// <summary>Uber once its account is saved; iFood once the store is linked.</summary>
    private static List<DeliveryPartner> Partners(DataStore s) =>
    [
        .. s.Uber.Configured ? [DeliveryPartner.Uber] : Array.Empty<DeliveryPartner>(),
        .. s.IFood.Status == IFoodConnectionStatus.Connected ? [DeliveryPartner.IFood] : Array.Empty<DeliveryPartner>(),
    ];

    private static void EnsureDispatchable(OrderRecord o)
    {
        if (!o.IsDelivery || o.TableId is not null)
            DeliveryException.ThrowNotDelivery();
        if (o.Status is not (OrderStatus.ReadyForDelivery or OrderStatus.InPreparation or OrderStatus.Pending))
            DeliveryException.ThrowInvalidStatus();
        if (PartnerDeliveryRules.IsActive(o.Partner?.Status) || CourierRules.IsActive(o.CourierStatus))
            DeliveryException.ThrowAlreadyRequested();
    }

    /// <summary>
    /// Changes the order and answers it; the app's lists reload (OrderChanged, or OrderStatusChanged
    /// when the step moved the order), and a courier's or partner's step reaches it as CourierUpdated.
    /// </summary>
    private static async Task<IResult> ChangeAsync(Guid orderId, DataStore store, TimeProvider clock, HubNotifier hub,
        Func<DataStore, OrderRecord, DateTimeOffset, CourierUpdatedNotification?> change)
    {
        var now = clock.GetUtcNow();
        var (order, before, courier) = store.Write(s =>
        {
            var o = s.Order(orderId);
            var before = o.Status;
            var courier = change(s, o, now);
            o.UpdatedAt = now;
            return (o.ToResponse(s), before, courier);
        });
        if (order.Status != before)
            await OrderEndpoints.StatusChangedAsync(hub, order, now);
        else
            await hub.OrderChangedAsync(new OrderChangedNotification(order.OrderNumber, order.Table?.Number, order.Source.ToString(), now.UtcDateTime));
        if (courier is not null)
            await hub.CourierUpdatedAsync(courier);
        return Results.Ok(order);
    }
}
