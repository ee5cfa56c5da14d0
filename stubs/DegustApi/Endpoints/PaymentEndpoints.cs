// Stand-in for the backend API, written for RalriVan: /api/v1/payment (take, confirm, cancel,
// refund, search) and POST /stub/pix/{paymentId}/paid (the customer paid a Pix).
using DegustApi.Hubs;
using DegustApi.Security;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// A payment taken in person (PaymentMethodRules.IsInPerson) is approved at once and is a sale of
/// the open cash register (409 caixa_fechado without one, unless the company opens it by itself);
/// a Pix through a gateway waits, with its copy-and-paste code, until the Pix is paid (played by
/// the /stub call). Amounts never pass what is left of the order. Every change raises
/// PaymentStatusChanged with paymentExternalId = the payment's id.
/// </summary>
public static class PaymentEndpoints
{
    public static IEndpointRouteBuilder MapPaymentEndpoints(this IEndpointRouteBuilder app)
    {
        var payment = app.MapGroup("/api/v1/payment");

        // Term: the reference or the order number. Newest first.
        payment.MapPost("/search", (PaymentFilterRequest filter, DataStore store) => store.Read(s =>
        {
            var term = filter.SearchTerm?.Trim();
            return Paging.Page(s.Payments
                .Where(p => filter.Status is null || p.Status == filter.Status)
                .Where(p => filter.Method is null || p.Method == filter.Method)
                .Where(p => filter.OrderId is null || p.OrderId == filter.OrderId)
                .Where(p => filter.DateFrom is null || p.CreatedAt >= filter.DateFrom)
                .Where(p => filter.DateTo is null || p.CreatedAt <= filter.DateTo)
                .Where(p => string.IsNullOrEmpty(term)
                    || p.ExternalReference.Contains(term, StringComparison.OrdinalIgnoreCase)
                    || s.Orders.Any(o => o.Id == p.OrderId && o.OrderNumber.ToString() == term.TrimStart('#')))
                .OrderByDescending(p => p.CreatedAt)
                .Select(p => p.ToResponse(s)), filter.PageIndex, filter.PageSize);
        }));

        // ClientRequestId (the offline outbox's) is the payment's id: a resend answers the first one.
        payment.MapPost("", async (CreatePaymentRequest request, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var now = clock.GetUtcNow();
            var (p, orderNumber, isNew) = store.Write(s =>
            {
                if (request.ClientRequestId is { } key && s.Payments.FirstOrDefault(p => p.Id == key) is { } sent)
                    return (sent, s.Order(sent.OrderId).OrderNumber, false);
                var o = s.Order(request.OrderId);
                if (o.Status == OrderStatus.Cancelled)
                    OrderException.ThrowCannotModifyCancelledOrder();
                if (request.Amount <= 0)
                    PaymentException.ThrowInvalidAmount();
                var remaining = o.TotalAmount - o.Paid(s);
                if (request.Amount > remaining)
                    PaymentException.ThrowAmountExceedsRemaining(request.Amount, Math.Max(remaining, 0m));

                var user = CurrentUser.Of(http.User, s);
                var inPerson = PaymentMethodRules.IsInPerson(request.Method);
                var gateway = inPerson ? null : s.Gateways.FirstOrDefault(g => g.Id == request.GatewayId && g.Active);
                if (!inPerson && (request.Method != PaymentMethod.Pix || gateway is null))
                    PaymentException.ThrowNoGatewayForMethod(request.Method);

                var id = request.ClientRequestId ?? Guid.NewGuid();
                var company = s.Company;
                var p = new PaymentRecord
                {
                    Id = id,
                    Number = s.NextPaymentNumber(),
                    OrderId = o.Id,
                    Method = request.Method,
                    Amount = request.Amount,
                    GatewayId = gateway?.Id,
                    ExternalReference = request.ExternalReference ?? id.ToString("N"),
                    ChangeFor = request.Method == PaymentMethod.Cash ? request.ChangeFor : null,
                    // The gateway's Pix: a copy-and-paste code of this amount to a random key.
                    QrCodeText = inPerson ? null : PixBrCode.ForOrder(id.ToString(),
                        string.IsNullOrWhiteSpace(company.TradeName) ? company.Name : company.TradeName,
                        s.Cities.FirstOrDefault(c => c.Id == company.CityId)?.Name, request.Amount, o.OrderNumber),
                    OperatorName = user.Name,
                    CreatedAt = now,
                };
                if (inPerson)
                    s.Approve(p, o, user.Name, now);
                s.Payments.Add(p);
                o.UpdatedAt = now;
                return (p, o.OrderNumber, true);
            });
            if (isNew)
                await Changed(hub, p, orderNumber, now);
            return Results.Ok(new PaymentProviderResponse
            {
                PaymentId = p.Id,
                Outcome = p.Status,
                OrderId = p.OrderId,
                Amount = p.Amount,
                QrCodeText = p.QrCodeText,
                ExternalReference = p.ExternalReference,
                Status = p.Status.ToString(),
                UserFriendlyStatus = PaymentStatusNames.Of(p.Status),
            });
        });

        // Received in hand: a pending payment (paid on delivery) becomes approved, as a sale of the register.
        payment.MapPost("/{externalId:guid}/confirm", (Guid externalId, HttpContext http, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(externalId, store, clock, hub, (s, p, o, now) =>
            {
                if (p.Status != PaymentStatus.Pending)
                    PaymentException.ThrowOnlyPendingCanBeConfirmed(p.Status);
                var remaining = o.TotalAmount - o.Paid(s);
                if (p.Amount > remaining)
                    PaymentException.ThrowAmountExceedsRemaining(p.Amount, Math.Max(remaining, 0m));
                s.Approve(p, o, CurrentUser.Of(http.User, s).Name, now);
            }));

        payment.MapDelete("/{externalId:guid}", (Guid externalId, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(externalId, store, clock, hub, (_, p, _, now) =>
            {
                if (p.Status != PaymentStatus.Pending)
                    PaymentException.ThrowOnlyPendingCanBeCancelled(p.Status);
                p.Status = PaymentStatus.Cancelled;
                p.UpdatedAt = now;
            }));

        payment.MapPost("/{externalId:guid}/refund", (Guid externalId, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(externalId, store, clock, hub, (s, p, o, now) => s.Refund(p, o, now)));

        // The customer paid the Pix of a pending payment: it is approved, a sale of the open register if any.
        app.MapGroup("/stub").AllowAnonymous().MapPost("/pix/{paymentId:guid}/paid", (Guid paymentId, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(paymentId, store, clock, hub, (s, p, o, now) =>
            {
                if (p.Status != PaymentStatus.Pending)
                    PaymentException.ThrowOnlyPendingCanBeConfirmed(p.Status);
                s.Approve(p, o, p.OperatorName, now);
            }));

        return app;
    }

    private static async Task<IResult> ChangeAsync(Guid id, DataStore store, TimeProvider clock, HubNotifier hub,
        Action<DataStore, PaymentRecord, OrderRecord, DateTimeOffset> change)
    {
        var now = clock.GetUtcNow();
        var (p, orderNumber) = store.Write(s =>
        {
            var p = s.Payment(id);
            var o = s.Order(p.OrderId);
            change(s, p, o, now);
            o.UpdatedAt = now;
            return (p, o.OrderNumber);
        });
        await Changed(hub, p, orderNumber, now);
        return Results.NoContent();
    }

    private static Task Changed(HubNotifier hub, PaymentRecord p, int orderNumber, DateTimeOffset now) =>
        hub.PaymentStatusChangedAsync(new PaymentStatusChangedNotification(p.Number, p.Id, orderNumber, p.Status.ToString(), now.UtcDateTime));
}
