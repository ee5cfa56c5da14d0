using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.IFood;

namespace RalriVan.Services.IFood.Interfaces;

/// <summary>
/// iFood integration covering the store, pauses, catalogue, reviews and disputes.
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
    /// <summary>
    /// Checks the catalogue without changing it.
    /// </summary>
    Task<ApiResult<IFoodCatalogCheckResponse>> CheckCatalogAsync();
    Task<ApiResult<IFoodCatalogItemsResponse>> GetCatalogItemsAsync();
    /// <summary>
    /// Reasons depend on the order, so they are fetched for each order.
    /// </summary>
    Task<List<ReasonOption>> GetCancellationReasonsAsync(Guid orderId);
    /// <summary>
    /// Checks the code the pickup person presents for this order.
    /// </summary>
    Task<ApiResult<bool>> ValidatePickupCodeAsync(Guid orderId, string code);
    Task<ApiResult<IFoodReviewSummaryResponse>> GetReviewSummaryAsync();
    Task<ApiResult<IFoodReviewPageResponse>> GetReviewsAsync(IFoodReviewFilterRequest filter);
    Task<ApiResult<IFoodReviewResponse>> GetReviewAsync(string reviewId);
    Task<ApiResult<IFoodReviewResponse>> AnswerReviewAsync(string reviewId, string text);

    /// <summary>Disputas pendentes.</summary>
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
