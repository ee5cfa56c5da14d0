/*
 * Describes a coupon's discount kind and value, optional order minimum, date window and use cap,
 * customer restrictions, current use count and timestamps.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Coupon;

public record CouponResponse(
    Guid Id,
    string Code,
    CouponKind Kind,
    decimal Value,
    decimal? MinimumOrderValue,
    DateOnly? StartDate,
    DateOnly? EndDate,
    int? MaxUses,
    bool OncePerCustomer,
    bool FirstOrderOnly,
    bool Active,
    int Uses,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt
);
