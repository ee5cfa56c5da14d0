/*
 * Paging and optional code and active-state filters for coupon queries; defaults to page one of
 * ten.
 */
namespace RalriVan.Shared.Models.Coupon;

public record CouponFilterRequest(
    int PageIndex = 1,
    int PageSize = 10,
    string? Code = null,
    bool? Active = null
);
