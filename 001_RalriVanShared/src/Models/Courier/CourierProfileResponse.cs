/*
 * Immutable records describe courier settlements and courier statements. A statement carries the
 * courier's pay terms and totals together with its per-order line items.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Courier;

public record CourierSettlementResponse(
    Guid Id,
    string CourierName,
    int Deliveries,
    decimal FeeTotal,
    decimal CashTotal,
    decimal Balance,
    DateTimeOffset CreatedAt);

/// <summary>
/// DeliveredAt is nullable, so consumers must handle items that have no delivery time.
/// </summary>
public record CourierStatementItemResponse(
    int OrderNumber,
    DateTimeOffset? DeliveredAt,
    decimal Fee,
    decimal CashCollected);

public record CourierStatementResponse(
    Guid CourierId,
    string CourierName,
    CourierPayMode PayMode,
    decimal PayAmount,
    int Deliveries,
    decimal FeeTotal,
    decimal CashTotal,
    decimal Balance,
    List<CourierStatementItemResponse> Items);
