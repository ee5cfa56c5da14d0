/*
 * Immutable record for one history row: order number, fee, cash collected and settled flag, with
 * neighborhood and delivery time allowed to be null.
 */
using System;

namespace RalriVan.Shared.Models.Courier;

public record CourierHistoryItemResponse(
    Guid Id,
    int OrderNumber,
    string? Neighborhood,
    DateTimeOffset? DeliveredAt,
    decimal Fee,
    decimal CashCollected,
    bool Settled
);
