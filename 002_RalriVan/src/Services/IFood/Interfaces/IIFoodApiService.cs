using RalriVan.Models;
using RalriVan.Shared.Models.IFood;

namespace RalriVan.Services.IFood.Interfaces;

/// <summary>
/// iFood integration covering the store, pauses, catalogue, reviews and disputes. Client for the
/// server's marketplace endpoints. Most calls return an ApiResult carrying a
/// user-facing message on failure; the connection, pricing read and list calls return plain values.
/// </summary>
public interface IIFoodApiService
{
    Task<IFoodConnectionResponse> GetConnectionAsync();
    Task<ApiResult<IFoodStoreResponse>> GetStoreAsync();
    Task<ApiResult<IFoodPauseResponse>> PauseAsync(IFoodPauseRequest request);
    /// <summary>
    /// Takes the pause id returned by PauseAsync.
    /// </summary>
    Task<ApiResult<bool>> ResumeAsync(string pauseId);
    Task<IFoodPricingResponse> GetPricingAsync();
    Task<ApiResult<IFoodPricingResponse>> SavePricingAsync(IFoodPricingRequest request);
    Task<ApiResult<IFoodPricingResponse>> SetPriceRuleAsync(IFoodPriceRuleChangeRequest request);
    Task<ApiResult<IFoodMenuImportStatusResponse>> GetImportStatusAsync();
    /// <summary>
    /// Import brings the iFood catalogue in; sync sends the local one out.
    /// </summary>
    Task<ApiResult<IFoodMenuImportResponse>> ImportCatalogAsync();
    Task<ApiResult<IFoodSyncResponse>> SyncCatalogAsync();
    Task<ApiResult<IFoodCatalogItemsResponse>> GetCatalogItemsAsync();
    /// <summary>
    /// Checks the catalogue without changing it.
    /// </summary>
    Task<ApiResult<IFoodCatalogCheckResponse>> CheckCatalogAsync();
    Task<ApiResult<IFoodReviewSummaryResponse>> GetReviewSummaryAsync();
    Task<ApiResult<IFoodReviewPageResponse>> GetReviewsAsync(IFoodReviewFilterRequest filter);
    Task<ApiResult<IFoodReviewResponse>> GetReviewAsync(string reviewId);
    Task<ApiResult<IFoodReviewResponse>> AnswerReviewAsync(string reviewId, string text);

    /// <summary>
    /// Checks the code the pickup person presents for this order.
    /// </summary>
    Task<ApiResult<bool>> ValidatePickupCodeAsync(Guid orderId, string code);
    /// <summary>
    /// Reasons depend on the order, so they are fetched for each order. Never returns null; an
    /// empty list stands for both "no reasons" and a failed call.
    /// </summary>
    Task<List<RalriVan.Models.ReasonOption>> GetCancellationReasonsAsync(Guid orderId);
    /// <summary>
    /// Disputas pendentes. Never returns null; an empty list stands for both "no open disputes"
    /// and a failed call.
    /// </summary>
    Task<List<IFoodDisputeResponse>> GetOpenDisputesAsync();
    /// <summary>
    /// Accepting and rejecting a dispute both require a reason text.
    /// </summary>
    Task<ApiResult<bool>> AcceptDisputeAsync(string disputeId, string reason);
    Task<ApiResult<bool>> RejectDisputeAsync(string disputeId, string reason);
    /// <summary>Baixa a evidência de uma disputa para exibir na tela.</summary>
    Task<ApiResult<DisputeEvidenceFile>> GetDisputeEvidenceAsync(string disputeId, string evidenceId);
    Task<ApiResult<IFoodTrackingResponse>> GetTrackingAsync(Guid orderId);
    /// <summary>
    /// Offers an alternative instead of a plain accept or reject.
    /// </summary>
    Task<ApiResult<bool>> ProposeDisputeAlternativeAsync(string disputeId, IFoodDisputeAlternativeRequest request);
}

/// <summary>
/// DataUrl holds the whole file inline as a base64 data URL, and ContentType repeats the media type
/// found in it.
/// </summary>
public record DisputeEvidenceFile(string ContentType, string DataUrl);
