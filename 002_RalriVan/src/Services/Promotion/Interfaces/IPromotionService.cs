/*
 * Contract for promotions: a paged search, a list of the active ones, and create, update and
 * delete, where update and delete identify the promotion by Guid.
 */
using RalriVan.Models;
using RalriVan.Shared.Models.Promotion;

namespace RalriVan.Services.Promotion.Interfaces;

public interface IPromotionService
{
    Task<PaginationResult<PromotionResponse>> SearchAsync(PromotionFilterRequest filter);
    Task<List<PromotionResponse>> GetActiveAsync();
    Task<ApiResult<PromotionResponse>> CreateAsync(CreatePromotionRequest request);
    Task<ApiResult<PromotionResponse>> UpdateAsync(Guid id, UpdatePromotionRequest request);
    Task<ApiResult<bool>> DeleteAsync(Guid id);
}
