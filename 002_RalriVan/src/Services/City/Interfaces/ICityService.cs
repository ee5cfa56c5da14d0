/*
 * Declares city paging, filtered search, and create, update and delete by Guid id. Both reads
 * return pages, and the writes return ApiResult wrappers.
 */
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.City;

namespace RalriVan.Services.City.Interfaces;

public interface ICityService
{
    /// <summary>
    /// If callers leave the arguments out, the page index is 1 and the page size is 100.
    /// </summary>
    Task<PaginationResult<CityResponse>> GetAllAsync(int pageIndex = 1, int pageSize = 100);
    Task<PaginationResult<CityResponse>> SearchAsync(CityFilterRequest filter);
    Task<ApiResult<CityResponse>> CreateAsync(CreateCityRequest request);
    Task<ApiResult<CityResponse>> UpdateAsync(System.Guid id, UpdateCityRequest request);
    Task<ApiResult<bool>> DeleteAsync(System.Guid id);
}
