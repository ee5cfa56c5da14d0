/*
 * Contract for side dishes: an unpaged list of all of them, plus create, update and delete, where
 * update and delete are keyed by Guid.
 */
using RalriVan.Models;
using RalriVan.Shared.Models.SideDish;

namespace RalriVan.Services.SideDish.Interfaces;

public interface ISideDishService
{
    Task<List<SideDishResponse>> GetAllAsync();
    Task<ApiResult<SideDishResponse>> CreateAsync(CreateSideDishRequest request);
    Task<ApiResult<SideDishResponse>> UpdateAsync(Guid id, UpdateSideDishRequest request);
    Task<ApiResult<bool>> DeleteAsync(Guid id);
}
