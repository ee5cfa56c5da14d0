/*
 * Carries the fields for updating a coupon: the same fields as the create request, plus an Active
 * flag.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Coupon;

public record UpdateCouponRequest(
    string Code,
    CouponKind Kind,
    decimal Value,
    decimal? MinimumOrderValue,
    DateOnly? StartDate,
    DateOnly? EndDate,
    int? MaxUses,
    bool OncePerCustomer,
    bool FirstOrderOnly,
    bool Active) : ICouponRequest;
