using System;
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.CashRegister;

namespace RalriVan.Services.CashRegister.Interfaces;

/// <summary>
/// Cash register session operations; every write returns an ApiResult instead of throwing on a
/// refusal.
/// </summary>
public interface ICashRegisterService
{
    /// <summary>
    /// Returns a lookup wrapper, not an ApiResult, so the caller reads the current register from
    /// it.
    /// </summary>
    Task<CashRegisterLookup> GetCurrentAsync();
    Task<ApiResult<CashRegisterResponse>> OpenAsync(OpenCashRegisterRequest request);
    Task<ApiResult<CashRegisterResponse>> CloseAsync(CloseCashRegisterRequest request);
    /// <summary>
    /// Counting reuses the close request shape but targets a register by id.
    /// </summary>
    Task<ApiResult<CashRegisterResponse>> CountAsync(Guid id, CloseCashRegisterRequest request);
    Task<ApiResult<CashMovementResponse>> AddMovementAsync(CashMovementRequest request);
    Task<PaginationResult<CashRegisterResponse>> SearchAsync(CashRegisterFilterRequest filter);
}
