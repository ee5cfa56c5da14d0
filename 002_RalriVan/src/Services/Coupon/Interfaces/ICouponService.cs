/*
 * Declares coupon search by filter, which returns a page, plus create, update and delete, whose
 * outcomes come wrapped in ApiResult.
 */
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.Coupon;

namespace RalriVan.Services.Coupon.Interfaces;

public interface ICouponService
{
    Task<PaginationResult<CouponResponse>> SearchAsync(CouponFilterRequest filter);
    Task<ApiResult<CouponResponse>> CreateAsync(CreateCouponRequest request);
    Task<ApiResult<CouponResponse>> UpdateAsync(System.Guid id, UpdateCouponRequest request);
    Task<ApiResult<bool>> DeleteAsync(System.Guid id);
}
