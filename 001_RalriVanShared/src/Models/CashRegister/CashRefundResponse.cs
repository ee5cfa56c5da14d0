/*
 * Positional record for one cash refund entry, where OrderCode may be null.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.CashRegister;

public record CashRefundResponse(
    Guid PaymentId,
    PaymentMethod Method,
    decimal Amount,
    string? OrderCode,
    DateTimeOffset At);
