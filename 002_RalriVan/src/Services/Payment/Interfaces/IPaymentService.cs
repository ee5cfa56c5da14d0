/*
 * Contract for payments: a paged search, creation that returns the provider's response, and
 * cancel, refund and confirm actions that each take the payment's external Guid.
 */
using RalriVan.Models;
using RalriVan.Shared.Models.Payment;

namespace RalriVan.Services.Payment.Interfaces;

public interface IPaymentService
{
    Task<PaginationResult<PaymentResponse>> SearchAsync(PaymentFilterRequest filter);
    Task<ApiResult<PaymentProviderResponse>> CreateAsync(CreatePaymentRequest request);
    Task<ApiResult<bool>> CancelAsync(Guid externalId);

    /// <summary>Reembolsa um pagamento.</summary>
    Task<ApiResult<bool>> RefundAsync(Guid externalId);
    Task<ApiResult<bool>> ConfirmAsync(Guid externalId);
}
