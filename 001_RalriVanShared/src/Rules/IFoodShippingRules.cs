/*
 * Decides, for marketplace orders, who carries out the delivery and which delivery actions apply.
 * Most checks combine the iFood order type, the iFood "deliveredBy" code and the status of an
 * iFood partner delivery, read through PartnerDeliveryRules. DeliveredByIFood and StoreDispatches
 * give opposite answers for delivery orders. CanRequestDriver backs CourierAllowed.
 */
namespace RalriVan.Shared.Rules;

using RalriVan.Shared.Enums;

public static class IFoodShippingRules
{
    public const string MerchantDelivery = "MERCHANT";
    public const string IFoodDelivery = "IFOOD";
    public const string OnDemandChannel = "POS";

    /// <summary>
    /// A missing or blank order type counts as delivery, so only an explicit other type, such as
    /// "TAKEOUT", returns false.
    /// </summary>
    public static bool IsDelivery(string? orderType)
        => string.IsNullOrWhiteSpace(orderType) || string.Equals(orderType, "DELIVERY", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// For example, a delivery order with deliveredBy "MERCHANT" and an iFood partner whose status
    /// is not active is dispatched by the store. With an active iFood partner status, it is not.
    /// </summary>
    public static bool StoreDispatches(string? orderType, string? deliveredBy, DeliveryPartner? partner, PartnerDeliveryStatus? partnerStatus)
        => IsDelivery(orderType)
           && !string.Equals(deliveredBy, IFoodDelivery, StringComparison.OrdinalIgnoreCase)
           && (partner != DeliveryPartner.IFood || !PartnerDeliveryRules.IsActive(partnerStatus));

    public static bool DeliveredByIFood(string? deliveredBy, DeliveryPartner? partner, PartnerDeliveryStatus? partnerStatus)
        => string.Equals(deliveredBy, IFoodDelivery, StringComparison.OrdinalIgnoreCase)
           || (partner == DeliveryPartner.IFood && PartnerDeliveryRules.IsActive(partnerStatus));

    /// <summary>
    /// True only while a pickup code exists, no confirmation has been recorded, and iFood delivers.
    /// The driver must not yet have collected the order or reached the destination, and the partner
    /// status must not show a pickup.
    /// </summary>
    public static bool AwaitsPickupCode(string? pickupCode, DateTimeOffset? confirmedAt, string? deliveredBy, DeliveryPartner? partner, PartnerDeliveryStatus? partnerStatus, IFoodDriverStatus? driverStatus)
        => !string.IsNullOrWhiteSpace(pickupCode)
           && confirmedAt is null
           && DeliveredByIFood(deliveredBy, partner, partnerStatus)
           && driverStatus is not (IFoodDriverStatus.Collected or IFoodDriverStatus.ArrivedAtDestination)
           && !PartnerDeliveryRules.IsPickedUp(partnerStatus);

    /// <summary>
    /// Only the step from out for delivery or ready for delivery to delivered asks for the code.
    /// </summary>
    public static bool NeedsPickupCode(OrderStatus from, OrderStatus to)
        => from is OrderStatus.OutForDelivery or OrderStatus.ReadyForDelivery
           && to is OrderStatus.Delivered;

    /// <summary>
    /// Only iFood orders using an iFood partner are restricted: their driver request can be
    /// cancelled just while the search is still running.
    /// </summary>
    public static bool DriverRequestCancellable(OrderSource source, DeliveryPartner? partner, PartnerDeliveryStatus? status)
        => source is not OrderSource.IFood || partner is not DeliveryPartner.IFood || status is PartnerDeliveryStatus.Searching;

    /// <summary>
    /// Finished or cancelled orders are never trackable. Otherwise an active iFood partner delivery
    /// past the search step qualifies, or iFood logistics with a known driver status other than
    /// returned to origin.
    /// </summary>
    public static bool Trackable(OrderStatus status, string? deliveredBy, IFoodDriverStatus? driverStatus, DeliveryPartner? partner, PartnerDeliveryStatus? partnerStatus)
        => status is not (OrderStatus.Finished or OrderStatus.Cancelled)
           && (ShippingTrackable(partner, partnerStatus)
               || (string.Equals(deliveredBy, IFoodDelivery, StringComparison.OrdinalIgnoreCase)
                   && driverStatus is not null && driverStatus is not IFoodDriverStatus.ReturnedToOrigin));

    public static bool ShippingTrackable(DeliveryPartner? partner, PartnerDeliveryStatus? partnerStatus)
        => partner == DeliveryPartner.IFood && PartnerDeliveryRules.IsActive(partnerStatus) && partnerStatus != PartnerDeliveryStatus.Searching;

    /// <summary>
    /// Orders from other sources always allow a courier. iFood orders allow one only when the store
    /// delivers a delivery order.
    /// </summary>
    public static bool CourierAllowed(OrderSource source, string? orderType, string? deliveredBy)
        => source != OrderSource.IFood || CanRequestDriver(source, orderType, deliveredBy);

    /// <summary>
    /// Same conditions as CanRequestDriver, plus a non-blank iFood order id.
    /// </summary>
    public static bool AcceptsDeliveryCode(OrderSource source, string? iFoodOrderId, string? orderType, string? deliveredBy)
        => source == OrderSource.IFood
           && !string.IsNullOrWhiteSpace(iFoodOrderId)
           && IsDelivery(orderType)
           && string.Equals(deliveredBy, MerchantDelivery, StringComparison.OrdinalIgnoreCase);

    public static bool CanRequestDriver(OrderSource source, string? orderType, string? deliveredBy)
        => source == OrderSource.IFood
           && IsDelivery(orderType)
           && string.Equals(deliveredBy, MerchantDelivery, StringComparison.OrdinalIgnoreCase);
}
