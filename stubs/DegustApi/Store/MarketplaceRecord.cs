// Stand-in for the backend API, written for RalriVan: what an iFood or 99Food order carries from
// its platform, and the iFood disputes.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Delivery;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Models.Order;

namespace DegustApi.Store;

/// <summary>
/// The platform's side of a marketplace order, as the platform sent it (the /stub calls play the
/// platform) and as the store answered it since: codes, who delivers, the customer's requests.
/// </summary>
public sealed class MarketplaceRecord
{
    public string? IFoodDisplayId { get; init; }
    public string? IFoodOrderType { get; init; }
    public string? IFoodDeliveredBy { get; init; }
    public string? IFoodPickupCode { get; init; }
    public DateTimeOffset? IFoodPickupConfirmedAt { get; set; }
    public DateTimeOffset? IFoodCancellationRequestedAt { get; set; }
    /// <summary>The reasons iFood accepts to cancel this order now.</summary>
    public List<DeliveryCancelReasonResponse> IFoodCancellationReasons { get; init; } = [];
    public IFoodTrackingResponse? IFoodTracking { get; set; }
    public int? Food99OrderIndex { get; init; }
    public Food99DeliveryType? Food99DeliveryType { get; init; }
    public string? Food99HandoverCode { get; init; }
    public decimal? Food99ShopPaidMoney { get; init; }
    public string? Food99CancelApplyReason { get; set; }
    public DateTimeOffset? Food99CancelApplyAt { get; set; }
    public string? Food99RefundApplyReason { get; set; }
    public DateTimeOffset? Food99RefundApplyAt { get; set; }
    public DateTimeOffset? Food99CashConfirmedAt { get; set; }

    public OrderResponse ApplyTo(OrderResponse o) => o with
    {
        IFoodDisplayId = IFoodDisplayId,
        IFoodOrderType = IFoodOrderType,
        IFoodDeliveredBy = IFoodDeliveredBy,
        IFoodPickupCode = IFoodPickupCode,
        IFoodPickupConfirmedAt = IFoodPickupConfirmedAt,
        IFoodCancellationRequestedAt = IFoodCancellationRequestedAt,
        Food99OrderIndex = Food99OrderIndex,
        Food99DeliveryType = Food99DeliveryType,
        Food99HandoverCode = Food99HandoverCode,
        Food99ShopPaidMoney = Food99ShopPaidMoney,
        Food99CancelApplyReason = Food99CancelApplyReason,
        Food99CancelApplyAt = Food99CancelApplyAt,
        Food99RefundApplyReason = Food99RefundApplyReason,
        Food99RefundApplyAt = Food99RefundApplyAt,
        Food99CashConfirmedAt = Food99CashConfirmedAt,
    };
}

/// <summary>An open iFood dispute and its evidence files (content type and bytes, by evidence id).</summary>
public sealed record IFoodDisputeRecord(IFoodDisputeResponse Dispute, Dictionary<string, byte[]> Evidences);
