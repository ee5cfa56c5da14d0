/*
 * Hides customer data on the receipt whenever a delivery partner handles the delivery.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

public static class ReceiptPrivacyRules
{
    public static bool PartnerDelivers(
        string? deliveredBy,
        DeliveryPartner? partner,
        PartnerDeliveryStatus? partnerStatus)
    {
        // The order counts as partner-delivered if deliveredBy is "IFOOD" in any case, or if a
        // partner is set and its status is not Cancelled or Failed; a null status counts.
        return string.Equals(deliveredBy, "IFOOD", StringComparison.OrdinalIgnoreCase) ||
               (partner is not null &&
                partnerStatus is not (PartnerDeliveryStatus.Cancelled or PartnerDeliveryStatus.Failed));
    }

    public static bool PrintsCustomerData(
        string? deliveredBy,
        DeliveryPartner? partner,
        PartnerDeliveryStatus? partnerStatus)
    {
        return !PartnerDelivers(deliveredBy, partner, partnerStatus);
    }
}
