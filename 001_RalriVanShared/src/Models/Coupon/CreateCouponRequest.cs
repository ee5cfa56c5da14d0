/*
 * Carries the fields for creating a coupon; minimum order, start and end dates and use limit may
 * be null.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Coupon;

public record CreateCouponRequest(
    string Code,
    CouponKind Kind,
    decimal Value,
    decimal? MinimumOrderValue,
    DateOnly? StartDate,
    DateOnly? EndDate,
    int? MaxUses,
    bool OncePerCustomer,
    bool FirstOrderOnly) : ICouponRequest;
