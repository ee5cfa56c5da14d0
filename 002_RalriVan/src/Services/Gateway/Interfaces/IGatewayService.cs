/*
 * Declares gateway configuration. It lists the gateway descriptors on offer, pages the configured
 * gateways, supports create, update and delete by Guid, and reads the Mercado Pago connection
 * state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.Gateway;

namespace RalriVan.Services.Gateway.Interfaces;

public interface IGatewayService
{
    Task<List<GatewayDescriptorResponse>> GetAvailableAsync();
    /// <summary>
    /// Defaults to page index 1 and page size 100.
    /// </summary>
    Task<PaginationResult<GatewayResponse>> GetAllAsync(int pageIndex = 1, int pageSize = 100);
    Task<ApiResult<GatewayResponse>> CreateAsync(CreateGatewayRequest request);
    Task<ApiResult<GatewayResponse>> UpdateAsync(System.Guid id, UpdateGatewayRequest request);
    Task<ApiResult<bool>> DeleteAsync(System.Guid id);

    /// <summary>Estado da conexão com o Mercado Pago, para o painel de Gateways.</summary>
    Task<MercadoPagoConnectionResponse> GetMercadoPagoConnectionAsync();
}
