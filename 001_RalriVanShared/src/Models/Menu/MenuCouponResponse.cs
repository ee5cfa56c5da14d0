using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Menu;

/// <summary>
/// Cupom público exposto pelo cardápio: código, tipo, valor e pedido mínimo.
/// </summary>
public record MenuCouponResponse(
    string Code,
    CouponKind Kind,
    decimal Value,
    decimal? MinimumOrderValue
);
