/*
 * Contract for the Uber integration: read the status, save or remove credentials, and save
 * settings. It also covers delivery edits and refund requests for an order, both keyed by the
 * order's Guid and returning the partner delivery.
 */
using RalriVan.Models;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Uber;

namespace RalriVan.Services.Uber.Interfaces;

public interface IUberApiService
{
    Task<ApiResult<UberStatusResponse>> GetStatusAsync();

    Task<ApiResult<UberStatusResponse>> SaveCredentialsAsync(UberCredentialsRequest request);

    Task<ApiResult<bool>> RemoveCredentialsAsync();

    Task<ApiResult<UberStatusResponse>> SaveSettingsAsync(UberSettingsRequest request);

    Task<ApiResult<PartnerDeliveryResponse>> EditDeliveryAsync(Guid orderId, UberDeliveryEditRequest request);

    Task<ApiResult<PartnerDeliveryResponse>> RequestRefundAsync(Guid orderId, UberRefundRequest request);
}
