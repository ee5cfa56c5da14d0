using RalriVan.Models;
using RalriVan.Shared.Models.CashRegister;

namespace RalriVan.Services.CashRegister.Interfaces;

/// <summary>
/// Resultado de consultar o caixa atual. <see cref="Reachable"/> diferencia a resposta
/// do servidor (com um caixa aberto ou nenhum) de uma falha ao consultá-lo.
/// </summary>
public record CashRegisterLookup(bool Reachable, CashRegisterResponse? Current);

/// <summary>
/// Write operations return ApiResult, GetCurrentAsync returns a lookup that separates an
/// unreachable server from no open register, and SearchAsync returns null on failure.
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

    Task<PaginationResult<CashRegisterResponse>?> SearchAsync(CashRegisterFilterRequest filter);
}
