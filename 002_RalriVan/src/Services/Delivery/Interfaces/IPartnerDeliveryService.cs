using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.Order;

namespace RalriVan.Services.Delivery.Interfaces;

/// <summary>
/// Deliveries through external logistics partners, keyed by the order id.
/// </summary>
public interface IPartnerDeliveryService
{
    /// <summary>Parceiros de entrega disponíveis para a loja.</summary>
    Task<IReadOnlyList<DeliveryPartner>> GetPartnersAsync();

    /// <summary>
    /// A null readyInMinutes sends the quote request without a preparation time.
    /// </summary>
    Task<ApiResult<List<PartnerQuoteResponse>>> QuoteAsync(System.Guid orderId, int? readyInMinutes);
    /// <summary>
    /// quoteId may be null when no quote was picked.
    /// </summary>
    Task<ApiResult<OrderResponse>> RequestAsync(System.Guid orderId, DeliveryPartner partner, string? quoteId);

    /// <summary>Entrega logística vinculada ao pedido (null se não há para este pedido).</summary>
    Task<PartnerDeliveryResponse?> GetAsync(System.Guid orderId);

    /// <summary>Motivos de cancelamento da entrega.</summary>
    Task<ApiResult<List<DeliveryCancelReasonResponse>>> GetCancelReasonsAsync(System.Guid orderId);

    /// <summary>Cancela a entrega logística. Exige <paramref name="reasonCode"/>.</summary>
    Task<ApiResult<OrderResponse>> CancelAsync(System.Guid orderId, string reasonCode);

    /// <summary>
    /// Accepts or rejects an address change raised during a partner delivery.
    /// </summary>
    Task<ApiResult<OrderResponse>> AnswerAddressChangeAsync(System.Guid orderId, bool accept);
}
