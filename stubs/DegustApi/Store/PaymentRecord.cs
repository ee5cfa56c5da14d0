// Stand-in for the backend API, written for RalriVan: a payment of an order.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Rules;

namespace DegustApi.Store;

/// <summary>
/// Id is PaymentProviderResponse.paymentId and the {externalId} of confirm/cancel/refund (the
/// client's ClientRequestId when it sent one, so a resend finds the same payment). Number stands
/// for the real backend's numeric id in the hub's PaymentStatusChanged. A payment taken through a
/// gateway keeps its id; one taken in person has none.
/// </summary>
public sealed class PaymentRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public long Number { get; init; }
    public Guid OrderId { get; init; }
    public PaymentMethod Method { get; init; }
    public decimal Amount { get; set; }
    public PaymentStatus Status { get; set; } = PaymentStatus.Pending;
    public Guid? GatewayId { get; init; }
    public string ExternalReference { get; init; } = "";
    public decimal? ChangeFor { get; init; }
    public string? QrCodeText { get; init; }
    public string? OperatorName { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    public PaymentResponse ToResponse(DataStore s) => new(
        Id, Method, Amount, Status, ExternalReference,
        s.Gateways.FirstOrDefault(g => g.Id == GatewayId) is { } gateway
            ? gateway.ToResponse(Endpoints.GatewayEndpoints.DescriptorOf(gateway.Type))
            : null!,
        CreatedAt, UpdatedAt, ChangeFor: ChangeFor);
}

/// <summary>
/// What a payment does to the money of the store, inside DataStore.Write: an approval is a sale of
/// the cash register (in person it needs the open register, or one opened by itself when the
/// company says so: else 409 caixa_fechado), a refund goes out of it (cash only with the register
/// open).
/// </summary>
public static class PaymentBook
{
    public static PaymentRecord Payment(this DataStore s, Guid id) =>
        s.Payments.FirstOrDefault(p => p.Id == id) ?? throw PaymentException.ThrowPaymentNotFound();

    public static long NextPaymentNumber(this DataStore s) => s.Payments.Count == 0 ? 1 : s.Payments.Max(p => p.Number) + 1;

    public static void Approve(this DataStore s, PaymentRecord p, OrderRecord o, string? operatorName, DateTimeOffset now)
    {
        var register = PaymentMethodRules.IsInPerson(p.Method) ? s.CashRegisterForPayment(operatorName, now) : s.OpenCashRegister(now);
        p.Status = PaymentStatus.Approved;
        p.UpdatedAt = now;
        register?.AddSale(p.Id, p.Method, p.Amount, o.OrderNumber.ToString(), now, operatorName);
    }

    public static void Refund(this DataStore s, PaymentRecord p, OrderRecord o, DateTimeOffset now)
    {
        if (p.Status != PaymentStatus.Approved)
            PaymentException.ThrowOnlyApprovedCanBeRefunded(p.Status);
        var register = OpenForRefund(s, p.Method, now);
        p.Status = PaymentStatus.Refunded;
        p.UpdatedAt = now;
        register?.AddRefund(p.Id, p.Method, p.Amount, o.OrderNumber.ToString(), now);
    }

    /// <summary>
    /// When the approved payments pass the order's total (items taken out of a paid order), the
    /// difference is given back from the latest payments: a whole one is refunded, a part becomes
    /// a refunded payment of its own. Returns the payments that changed.
    /// </summary>
    public static List<PaymentRecord> ReturnOverpaid(this DataStore s, OrderRecord o, DateTimeOffset now)
    {
        var changed = new List<PaymentRecord>();
        var excess = o.Paid(s) - Math.Max(o.TotalAmount, 0m);
        foreach (var p in s.Payments.Where(p => p.OrderId == o.Id && p.Status == PaymentStatus.Approved)
                     .OrderByDescending(p => p.CreatedAt).ToList())
        {
            if (excess <= 0)
                break;
            var part = Math.Min(excess, p.Amount);
            excess -= part;
            if (part == p.Amount)
            {
                s.Refund(p, o, now);
                changed.Add(p);
                continue;
            }
            var register = OpenForRefund(s, p.Method, now);
            p.Amount -= part;
            p.UpdatedAt = now;
            var returned = new PaymentRecord
            {
                Number = s.NextPaymentNumber(), OrderId = o.Id, Method = p.Method, Amount = part,
                Status = PaymentStatus.Refunded, GatewayId = p.GatewayId, ExternalReference = p.ExternalReference,
                OperatorName = p.OperatorName, CreatedAt = now, UpdatedAt = now,
            };
            s.Payments.Add(returned);
            register?.AddRefund(returned.Id, returned.Method, part, o.OrderNumber.ToString(), now);
            changed.Add(returned);
        }
        return changed;
    }

    private static CashRegisterRecord? OpenForRefund(DataStore s, PaymentMethod method, DateTimeOffset now) =>
        s.OpenCashRegister(now) ?? (method == PaymentMethod.Cash ? throw PaymentException.ThrowCashRefundNeedsOpenRegister() : null);
}
