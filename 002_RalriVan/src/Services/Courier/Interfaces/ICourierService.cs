using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.Courier;
using RalriVan.Shared.Models.Order;

namespace RalriVan.Services.Courier.Interfaces;

/// <summary>
/// Courier records, order assignment and statements.
/// </summary>
public interface ICourierService
{
    Task<PaginationResult<CourierResponse>> SearchAsync(CourierFilterRequest filter);
    /// <summary>
    /// Returns a plain list without paging, for assignment pickers.
    /// </summary>
    Task<List<CourierResponse>> GetActiveAsync();
    Task<ApiResult<CourierResponse>> CreateAsync(CreateCourierRequest request);
    Task<ApiResult<CourierResponse>> UpdateAsync(System.Guid id, UpdateCourierRequest request);
    /// <summary>
    /// Returns the updated order so the caller can replace its copy.
    /// </summary>
    Task<ApiResult<OrderResponse>> AssignAsync(System.Guid orderId, System.Guid courierId);
    /// <summary>
    /// Takes an order id and returns the order; it acts on the order's courier run.
    /// </summary>
    Task<ApiResult<OrderResponse>> CancelAsync(System.Guid orderId);

    /// <summary>Fechamento de caixa do entregador (corridas feitas e repasse).</summary>
    Task<CourierStatementResponse> GetStatementAsync(System.Guid courierId);

    /// <summary>
    /// Fecha o caixa pendente. Com <paramref name="paidFromCashRegister"/>, o repasse
    /// sai do caixa da loja.
    /// </summary>
    Task<ApiResult<CourierSettlementResponse>> SettleAsync(System.Guid courierId, bool paidFromCashRegister);
}
