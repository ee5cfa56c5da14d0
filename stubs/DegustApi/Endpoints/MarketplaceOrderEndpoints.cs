// Stand-in for the backend API, written for RalriVan: the orders iFood and 99Food bring in and the
// store's answers on them — /api/v1/ifood/orders/{id}/..., /api/v1/ifood/disputes/...,
// /api/v1/food99/orders/{id}/... — and the platforms' side, played by POST /stub/ifood/orders,
// /stub/ifood/orders/{id}/cancellation-request, /stub/ifood/disputes, /stub/food99/orders,
// /stub/food99/orders/{id}/cancellation-request and /stub/food99/orders/{id}/refund-request.
using DegustApi.Hubs;
using DegustApi.Security;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Food99;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.Payment;

namespace DegustApi.Endpoints;

/// <summary>
/// The platforms are not called: what they send comes only from the /stub calls (an order with its
/// codes and the reasons it may be cancelled for, a customer's cancellation or refund request, a
/// dispute), and the store's answers are kept on the order. The order itself is taken like any
/// other (OrderEndpoints.Take), with the platform as its source.
/// </summary>
public static class MarketplaceOrderEndpoints
{
    public static IEndpointRouteBuilder MapMarketplaceOrderEndpoints(this IEndpointRouteBuilder app)
    {
        var ifood = app.MapGroup("/api/v1/ifood");

        ifood.MapGet("/orders/{orderId:guid}/cancellation-reasons", (Guid orderId, DataStore store) => store.Read(s =>
            s.Order(orderId).Marketplace?.IFoodCancellationReasons ?? []));

        ifood.MapPost("/orders/{orderId:guid}/pickup-code", (Guid orderId, ValidatePickupCodeRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (_, o, now) =>
            {
                if (o.Marketplace?.IFoodPickupCode is not { } code)
                    throw IFoodException.ThrowNotAvailable();
                if (request.Code?.Trim() != code)
                    IFoodException.ThrowRejected("Código de coleta incorreto. Confira o código com o entregador.");
                o.Marketplace.IFoodPickupConfirmedAt = now;
                return true;
            }));

        ifood.MapGet("/orders/{orderId:guid}/tracking", (Guid orderId, DataStore store) => store.Read(s =>
            s.Order(orderId).Marketplace?.IFoodTracking ?? throw IFoodException.ThrowTrackingUnavailable()));

        ifood.MapGet("/disputes", (DataStore store) => store.Read(s => s.IFoodDisputes.Select(d => d.Dispute).ToList()));

        ifood.MapGet("/disputes/{disputeId}/evidences/{evidenceId}", (string disputeId, string evidenceId, DataStore store) => store.Read(s =>
        {
            var dispute = Dispute(s, disputeId);
            var evidence = dispute.Dispute.Evidences?.FirstOrDefault(e => e.Id == evidenceId);
            return evidence is not null && dispute.Evidences.TryGetValue(evidenceId, out var bytes)
                ? Results.File(bytes, evidence.ContentType)
                : throw IFoodException.ThrowDisputeEvidenceNotFound();
        }));

        // Accepting a cancellation dispute cancels the order (its payments refunded); any answer closes the dispute.
        ifood.MapPost("/disputes/{disputeId}/accept", (string disputeId, AcceptIFoodDisputeRequest request, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
            AnswerAsync(disputeId, request.Reason, accepted: true, http, store, clock, hub));

        ifood.MapPost("/disputes/{disputeId}/reject", (string disputeId, RejectIFoodDisputeRequest request, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
            AnswerAsync(disputeId, request.Reason, accepted: false, http, store, clock, hub));

        ifood.MapPost("/disputes/{disputeId}/alternative", (string disputeId, IFoodDisputeAlternativeRequest request, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
            AnswerAsync(disputeId, null, accepted: false, http, store, clock, hub));

        var food99 = app.MapGroup("/api/v1/food99/orders");

        food99.MapPost("/{orderId:guid}/cancellation-request", (Guid orderId, Food99CancellationAnswerRequest request, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (s, o, now) =>
            {
                if (o.Marketplace is not { Food99CancelApplyAt: not null } m)
                    throw Food99Exception.ThrowNoCancellationRequest();
                var returned = request.Agree == true
                    ? OrderEndpoints.Move(s, o, OrderStatus.Cancelled, new UpdateOrderRequest(CancellationReason: m.Food99CancelApplyReason),
                        CurrentUser.Of(http.User, s).UserName, now)
                    : [];
                m.Food99CancelApplyAt = null;
                return returned;
            }));

        food99.MapPost("/{orderId:guid}/refund-request", (Guid orderId, Food99RefundAnswerRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (_, o, _) =>
            {
                if (o.Marketplace is not { Food99RefundApplyAt: not null } m)
                    throw Food99Exception.ThrowNoRefundRequest();
                if (request.Agree != true && string.IsNullOrWhiteSpace(request.ReasonId))
                    Food99Exception.ThrowRefundReasonRequired();
                m.Food99RefundApplyAt = null;
                return true;
            }));

        // The 99Food courier handed the customer's cash to the store: it goes into the open register.
        food99.MapPost("/{orderId:guid}/cash-received", (Guid orderId, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(orderId, store, clock, hub, (s, o, now) =>
            {
                if (o.Marketplace is not { Food99DeliveryType: Food99DeliveryType.Platform, Food99ShopPaidMoney: > 0, Food99CashConfirmedAt: null } m)
                    throw Food99Exception.ThrowCashNotApplicable();
                var register = s.OpenCashRegister(now) ?? throw Food99Exception.ThrowCourierCashNeedsOpenRegister();
                var user = CurrentUser.Of(http.User, s);
                var id = Guid.NewGuid();
                var payment = new PaymentRecord
                {
                    Id = id, ExternalReference = id.ToString("N"), Number = s.NextPaymentNumber(), OrderId = o.Id,
                    Method = PaymentMethod.Cash, Amount = m.Food99ShopPaidMoney.Value, Status = PaymentStatus.Approved,
                    OperatorName = user.Name, CreatedAt = now, UpdatedAt = now,
                };
                s.Payments.Add(payment);
                register.AddSale(payment.Id, payment.Method, payment.Amount, o.OrderNumber.ToString(), now, user.Name);
                m.Food99CashConfirmedAt = now;
                return new List<PaymentRecord> { payment };
            }));

        var stub = app.MapGroup("/stub").AllowAnonymous();

        stub.MapPost("/ifood/orders", (IFoodOrderStub stub, DataStore store, TimeProvider clock, HubNotifier hub) =>
            TakeAsync(stub.Order with { Source = OrderSource.IFood }, new MarketplaceRecord
            {
                IFoodDisplayId = stub.DisplayId, IFoodOrderType = stub.OrderType, IFoodDeliveredBy = stub.DeliveredBy,
                IFoodPickupCode = stub.PickupCode, IFoodCancellationReasons = stub.CancellationReasons ?? [], IFoodTracking = stub.Tracking,
            }, "iFood", store, clock, hub));

        stub.MapPost("/food99/orders", (Food99OrderStub stub, DataStore store, TimeProvider clock, HubNotifier hub) =>
            TakeAsync(stub.Order with { Source = OrderSource.Food99 }, new MarketplaceRecord
            {
                Food99OrderIndex = stub.OrderIndex, Food99DeliveryType = stub.DeliveryType, Food99HandoverCode = stub.HandoverCode,
                Food99ShopPaidMoney = stub.ShopPaidMoney,
            }, "99Food", store, clock, hub));

        // The customer asked the platform to cancel (iFood, 99Food) or refund (99Food): the store answers on the order.
        stub.MapPost("/ifood/orders/{orderId:guid}/cancellation-request", (Guid orderId, CustomerRequestStub request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            CustomerRequestAsync(orderId, "IFoodCancellationRequested", request.Reason, store, clock, hub, (m, now) => m.IFoodCancellationRequestedAt = now));

        stub.MapPost("/food99/orders/{orderId:guid}/cancellation-request", (Guid orderId, CustomerRequestStub request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            CustomerRequestAsync(orderId, "Food99CancellationRequested", request.Reason, store, clock, hub, (m, now) =>
            {
                m.Food99CancelApplyReason = request.Reason;
                m.Food99CancelApplyAt = now;
            }));

        stub.MapPost("/food99/orders/{orderId:guid}/refund-request", (Guid orderId, CustomerRequestStub request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            CustomerRequestAsync(orderId, "Food99RefundRequested", request.Reason, store, clock, hub, (m, now) =>
            {
                m.Food99RefundApplyReason = request.Reason;
                m.Food99RefundApplyAt = now;
            }));

        // A dispute opened by the customer on iFood; evidence files as base64 by evidence id.
        stub.MapPost("/ifood/disputes", async (IFoodDisputeStub stub, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var order = store.Write(s =>
            {
                var o = stub.Dispute.OrderExternalId is { } id ? s.Order(id) : null;
                s.IFoodDisputes.Add(new IFoodDisputeRecord(stub.Dispute with { OrderNumber = o?.OrderNumber },
                    (stub.Evidences ?? []).ToDictionary(e => e.Key, e => Convert.FromBase64String(e.Value))));
                return o?.ToResponse(s);
            });
            await hub.OrderStatusChangedAsync(new OrderStatusChangedNotification(order?.OrderNumber ?? 0, order?.Table?.Number,
                "DISPUTE", OrderSource.IFood.ToString(), clock.GetUtcNow().UtcDateTime));
            return Results.NoContent();
        });

        return app;
    }

    private static async Task<IResult> TakeAsync(CreateOrderRequest request, MarketplaceRecord platform, string platformName,
        DataStore store, TimeProvider clock, HubNotifier hub)
    {
        var now = clock.GetUtcNow();
        var order = store.Write(s =>
        {
            var (taken, isNew) = OrderEndpoints.Take(s, request, new UserRecord { UserName = platformName, Name = platformName, PasswordHash = "" }, now);
            var o = s.Order(taken.Id);
            if (isNew)
                o.Marketplace = platform;
            return o.ToResponse(s);
        });
        await hub.NewOrderAsync(new NewOrderNotification(order.OrderNumber, order.Table?.Number, order.Source.ToString(), now.UtcDateTime));
        return Results.Ok(order);
    }

    private static async Task<IResult> CustomerRequestAsync(Guid orderId, string alert, string? reason, DataStore store, TimeProvider clock,
        HubNotifier hub, Action<MarketplaceRecord, DateTimeOffset> request)
    {
        var now = clock.GetUtcNow();
        var order = store.Write(s =>
        {
            var o = s.Order(orderId);
            request(o.Marketplace ?? throw OrderException.ThrowOrderNotFound(), now);
            o.UpdatedAt = now;
            return o.ToResponse(s);
        });
        await hub.OrderChangedAsync(new OrderChangedNotification(order.OrderNumber, order.Table?.Number, order.Source.ToString(), now.UtcDateTime));
        await hub.PlatformAlertAsync(new PlatformAlertNotification(order.Id, order.OrderNumber, alert, reason));
        return Results.Ok(order);
    }

    private static async Task<IResult> AnswerAsync(string disputeId, string? reason, bool accepted, HttpContext http, DataStore store,
        TimeProvider clock, HubNotifier hub)
    {
        var now = clock.GetUtcNow();
        var (order, moved, returned) = store.Write(s =>
        {
            var dispute = Dispute(s, disputeId);
            if (accepted && string.IsNullOrWhiteSpace(reason))
                IFoodException.ThrowInvalidDisputeAnswer("Informe o motivo.");
            s.IFoodDisputes.Remove(dispute);
            var o = dispute.Dispute.OrderExternalId is { } id ? s.Order(id) : null;
            List<PaymentRecord> refunded = [];
            var cancel = accepted && o is not null && o.Status != OrderStatus.Cancelled
                && string.Equals(dispute.Dispute.Action, "CANCELLATION", StringComparison.OrdinalIgnoreCase);
            if (cancel)
                refunded = OrderEndpoints.Move(s, o!, OrderStatus.Cancelled, new UpdateOrderRequest(CancellationReason: reason),
                    CurrentUser.Of(http.User, s).UserName, now);
            return (o?.ToResponse(s), cancel, o is null ? [] : OrderEndpoints.PaymentChanges(refunded, o));
        });
        if (order is not null && moved)
            await OrderEndpoints.StatusChangedAsync(hub, order, now);
        await hub.OrderStatusChangedAsync(new OrderStatusChangedNotification(order?.OrderNumber ?? 0, order?.Table?.Number,
            "DISPUTE", OrderSource.IFood.ToString(), now.UtcDateTime));
        await OrderEndpoints.PaymentEvents(hub, returned, now);
        return Results.Ok(true);
    }

    private static IFoodDisputeRecord Dispute(DataStore s, string disputeId) =>
        s.IFoodDisputes.FirstOrDefault(d => d.Dispute.DisputeId == disputeId) ?? throw IFoodException.ThrowDisputeNotFound();

    /// <summary>Answers true (the app reads a JSON boolean); the lists reload, and the payments the change moved are told.</summary>
    private static async Task<IResult> ChangeAsync(Guid orderId, DataStore store, TimeProvider clock, HubNotifier hub,
        Func<DataStore, OrderRecord, DateTimeOffset, object> change)
    {
        var now = clock.GetUtcNow();
        var (order, before, payments) = store.Write(s =>
        {
            var o = s.Order(orderId);
            var before = o.Status;
            var moved = change(s, o, now) as List<PaymentRecord> ?? [];
            o.UpdatedAt = now;
            return (o.ToResponse(s), before, OrderEndpoints.PaymentChanges(moved, o));
        });
        if (order.Status != before)
            await OrderEndpoints.StatusChangedAsync(hub, order, now);
        else
            await hub.OrderChangedAsync(new OrderChangedNotification(order.OrderNumber, order.Table?.Number, order.Source.ToString(), now.UtcDateTime));
        await OrderEndpoints.PaymentEvents(hub, payments, now);
        return Results.Ok(true);
    }
}

/// <summary>An iFood order as the platform sends it: the order, its display id, type and who delivers, the pickup code, the reasons it may be cancelled for and the tracking.</summary>
public record IFoodOrderStub(CreateOrderRequest Order, string DisplayId, string OrderType = "DELIVERY", string DeliveredBy = "MERCHANT",
    string? PickupCode = null, List<DeliveryCancelReasonResponse>? CancellationReasons = null, IFoodTrackingResponse? Tracking = null);

/// <summary>A 99Food order: its index, who delivers, the handover code and the cash the 99Food courier owes the store.</summary>
public record Food99OrderStub(CreateOrderRequest Order, int OrderIndex, Food99DeliveryType DeliveryType = Food99DeliveryType.Store,
    string? HandoverCode = null, decimal? ShopPaidMoney = null);

public record CustomerRequestStub(string? Reason);

public record IFoodDisputeStub(IFoodDisputeResponse Dispute, Dictionary<string, string>? Evidences = null);
