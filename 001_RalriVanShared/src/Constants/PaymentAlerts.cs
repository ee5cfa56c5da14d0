/*
 * Holds the single alert key value "PaymentReturnToCustomer" as a constant.
 */
namespace RalriVan.Shared.Constants;

public static class PaymentAlerts
{
    public const string ReturnToCustomer = "PaymentReturnToCustomer";
}
