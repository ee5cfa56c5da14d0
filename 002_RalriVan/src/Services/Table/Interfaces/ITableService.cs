/*
 * Contract for tables: a paged search, an unpaged list of all tables, create, update by Guid, and
 * regeneration of a table's QR token by Guid.
 */
using RalriVan.Models;
using RalriVan.Shared.Models.Table;

namespace RalriVan.Services.Table.Interfaces;

public interface ITableService
{
    Task<PaginationResult<TableResponse>> SearchAsync(TableFilterRequest filter);

    /// <summary>Todas as mesas, sem paginar.</summary>
    Task<List<TableResponse>> ListAllAsync();
    Task<ApiResult<TableResponse>> CreateAsync(CreateTableRequest request);
    Task<ApiResult<TableResponse>> UpdateAsync(Guid id, UpdateTableRequest request);
    Task<ApiResult<TableResponse>> RegenerateQrTokenAsync(Guid id);
}
