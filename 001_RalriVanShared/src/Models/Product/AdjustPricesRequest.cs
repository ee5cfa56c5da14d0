/*
 * Immutable record holding a category id, an optional adjustment kind and a decimal value.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Product;

public record AdjustPricesRequest(
    Guid CategoryId,
    PriceAdjustmentKind? Kind,
    decimal Value);
