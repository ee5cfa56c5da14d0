/*
 * Immutable read model for one order line: product, chosen items, quantity, price and status
 * flags.
 */
using System;
using System.Collections.Generic;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Product;

namespace RalriVan.Shared.Models.OrderProduct;

/// <summary>
/// If omitted, the trailing values default to confirmed, not prepared, and a zero unit discount.
/// </summary>
public record OrderProductResponse(
    Guid Id,
    decimal Quantity,
    decimal Price,
    List<ItemResponse> Items,
    ProductResponse Product,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    string? Observation = null,
    bool Confirmed = true,
    bool Prepared = false,
    decimal UnitDiscount = 0m,
    string? PromotionName = null,
    string? Food99LineId = null);
