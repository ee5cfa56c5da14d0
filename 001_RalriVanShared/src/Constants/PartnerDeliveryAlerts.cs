/*
 * String keys for partner delivery alerts: delivery failures and cancellations, refused
 * cancellations, address changes, updates, cancellation and refund requests, return, drop and
 * pickup codes, and driver arrival.
 */
namespace RalriVan.Shared.Constants;

public static class PartnerDeliveryAlerts
{
    public const string Failed = "PartnerFailed";
    public const string Cancelled = "PartnerCancelled";
    public const string CancelRejected = "PartnerCancelRejected";
    public const string OrderCancelRefused = "PartnerOrderCancelRefused";

    public const string AddressChange = "PartnerAddressChange";
    public const string Updated = "PartnerUpdated";

    /// <summary>
    /// Values starting with IFood or Food99 name one platform; the values starting with Partner
    /// name none.
    /// </summary>
    public const string CancellationRequested = "IFoodCancellationRequested";
    public const string Food99CancellationRequested = "Food99CancellationRequested";
    public const string Food99RefundRequested = "Food99RefundRequested";

    public const string ReturnCode = "IFoodReturnCode";
    public const string DriverArrived = "IFoodDriverArrived";
    public const string PickupArea = "IFoodPickupArea";
    public const string DropCode = "PartnerDropCode";
    public const string PickupCode = "PartnerPickupCode";
    public const string Refund = "PartnerRefund";
}
