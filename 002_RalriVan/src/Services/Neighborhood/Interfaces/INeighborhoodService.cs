/*
 * Declares neighborhood access in two read forms, an unfiltered full list and a filtered page. It
 * also declares create, update and delete, which return ApiResult wrappers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.Neighborhood;

namespace RalriVan.Services.Neighborhood.Interfaces;

public interface INeighborhoodService
{
    Task<List<NeighborhoodResponse>> GetAllAsync();
    Task<PaginationResult<NeighborhoodResponse>> SearchAsync(NeighborhoodFilterRequest filter);
    Task<ApiResult<NeighborhoodResponse>> CreateAsync(CreateNeighborhoodRequest request);
    Task<ApiResult<NeighborhoodResponse>> UpdateAsync(System.Guid id, UpdateNeighborhoodRequest request);
    Task<ApiResult<bool>> DeleteAsync(System.Guid id);
}
