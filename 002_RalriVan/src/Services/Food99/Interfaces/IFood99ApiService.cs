/*
 * Declares the calls for the 99 integration. They cover answering cancellation and refund requests
 * and confirming cash for an order, reading connection and store state, changing store status,
 * busy mode and settings, and managing pricing and price rules. They also cover reading, sending
 * and importing the menu. Every call except GetConnectionAsync returns an ApiResult. The store
 * calls return a Food99StoreResponse and the pricing calls a Food99PricingResponse.
 */
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.Food99;

namespace RalriVan.Services.Food99.Interfaces;

public interface IFood99ApiService
{
    Task<ApiResult<bool>> AnswerCancellationAsync(System.Guid orderId, bool agree);
    /// <summary>
    /// The reasonId is nullable, so a refund answer may be sent without one.
    /// </summary>
    Task<ApiResult<bool>> AnswerRefundAsync(System.Guid orderId, bool agree, string? reasonId);
    Task<ApiResult<bool>> ConfirmCashAsync(System.Guid orderId);
    Task<Food99ConnectionResponse> GetConnectionAsync();
    Task<ApiResult<Food99StoreResponse>> GetStoreAsync();
    Task<ApiResult<Food99StoreResponse>> SetStatusAsync(Food99StoreStatusRequest request);
    Task<ApiResult<Food99StoreResponse>> SetBusyAsync(Food99BusyRequest request);
    Task<ApiResult<Food99StoreResponse>> ApplySettingsAsync(Food99SettingsRequest request);
    Task<ApiResult<Food99PricingResponse>> GetPricingAsync();
    Task<ApiResult<Food99PricingResponse>> SavePricingAsync(Food99PricingRequest request);
    Task<ApiResult<Food99PricingResponse>> SetPriceRuleAsync(Food99PriceRuleChangeRequest request);

    /// <summary>Cardápio publicado na 99 (o que a loja está vendendo lá).</summary>
    Task<ApiResult<Food99MenuResponse>> GetMenuAsync();

    /// <summary>Envia o cardápio atualizado para a 99.</summary>
    Task<ApiResult<Food99MenuResponse>> SendMenuAsync();

    /// <summary>Importa categorias e itens do cardápio da 99.</summary>
    Task<ApiResult<Food99MenuImportResponse>> ImportMenuAsync();
}
