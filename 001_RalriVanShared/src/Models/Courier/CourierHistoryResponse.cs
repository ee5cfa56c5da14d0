/*
 * Immutable record pairing a From–To date range and delivery count with fee, cash and pending-fee
 * totals beside the item rows; nothing here computes those totals from Items.
 */
using System;
using System.Collections.Generic;

namespace RalriVan.Shared.Models.Courier;

public record CourierHistoryResponse(
    DateOnly From,
    DateOnly To,
    int Deliveries,
    decimal FeeTotal,
    decimal CashTotal,
    decimal PendingFee,
    List<CourierHistoryItemResponse> Items
);
