/*
 * An immutable record with a coupon code; Phone is optional and defaults to null.
 */
namespace RalriVan.Shared.Models.Menu;

public record MenuCouponRequest(string Code, string? Phone = null);
