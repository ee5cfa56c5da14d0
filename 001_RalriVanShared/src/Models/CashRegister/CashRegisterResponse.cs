/*
 * Defines immutable records that carry a cash register session's state, its per-method sales and
 * refund totals, and its lists of movements, sales and refunds.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.CashRegister;

/// <summary>
/// The closing fields, counted amount and difference are nullable, while the opening fields and
/// every total are not.
/// </summary>
public record CashRegisterResponse(
    Guid Id,
    CashRegisterStatus Status,
    decimal InitialAmount,
    string? OpenedByName,
    DateTimeOffset OpenedAt,
    string? OpeningNote,
    string? ClosedByName,
    DateTimeOffset? ClosedAt,
    string? ClosingNote,
    decimal? CountedAmount,
    decimal? Difference,
    bool AutoOpened,
    bool AutoClosed,
    decimal CashSales,
    decimal CardSales,
    decimal PixSales,
    decimal TotalSales,
    decimal CashRefunds,
    decimal CardRefunds,
    decimal PixRefunds,
    decimal TotalRefunds,
    decimal TotalSupplies,
    decimal TotalWithdrawals,
    decimal TotalExpenses,
    decimal ExpectedCash,
    List<CashMovementResponse> Movements,
    List<CashSaleResponse> Sales,
    List<CashRefundResponse> Refunds
);

/// <summary>
/// OperatorName defaults to null, so callers may omit it.
/// </summary>
public record CashSaleResponse(
    Guid PaymentId,
    PaymentMethod Method,
    decimal Amount,
    string OrderCode,
    DateTimeOffset At,
    string? OperatorName = null
);
