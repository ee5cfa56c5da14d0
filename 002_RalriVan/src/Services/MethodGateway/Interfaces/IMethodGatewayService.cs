/*
 * Declares paging plus create, update and delete for method-gateway records keyed by Guid. The
 * writes return ApiResult wrappers.
 */
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.MethodGateway;

namespace RalriVan.Services.MethodGateway.Interfaces;

public interface IMethodGatewayService
{
    /// <summary>
    /// Defaults to page index 1 and page size 100.
    /// </summary>
    Task<PaginationResult<MethodGatewayResponse>> GetAllAsync(int pageIndex = 1, int pageSize = 100);
    Task<ApiResult<MethodGatewayResponse>> CreateAsync(CreateMethodGatewayRequest request);
    Task<ApiResult<MethodGatewayResponse>> UpdateAsync(System.Guid id, UpdateMethodGatewayRequest request);
    Task<ApiResult<bool>> DeleteAsync(System.Guid id);
}
