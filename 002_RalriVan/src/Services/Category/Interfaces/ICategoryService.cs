/*
 * Declares category listing and upkeep. The read returns a plain list, and each write returns its
 * outcome inside an ApiResult wrapper.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.Category;

namespace RalriVan.Services.Category.Interfaces;

public interface ICategoryService
{
    Task<List<CategoryResponse>> GetAllAsync(bool includeInactive = false);
    /// <summary>
    /// Takes the category ids as an ordered list and returns a list of categories inside an
    /// ApiResult.
    /// </summary>
    Task<ApiResult<List<CategoryResponse>>> UpdateOrderAsync(List<System.Guid> categoryIds);
    Task<ApiResult<CategoryResponse>> CreateAsync(CreateCategoryRequest request);
    Task<ApiResult<CategoryResponse>> UpdateAsync(System.Guid id, UpdateCategoryRequest request);
    Task<ApiResult<bool>> DeleteAsync(System.Guid id);
}
