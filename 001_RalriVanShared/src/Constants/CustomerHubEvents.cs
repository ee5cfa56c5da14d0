/*
 * nameof gives the values "CourierMoved" and "PaymentChanged"; renaming a constant changes its
 * value.
 */
namespace RalriVan.Shared.Constants;

public static class CustomerHubEvents
{
    public const string CourierMoved = nameof(CourierMoved);
    public const string PaymentChanged = nameof(PaymentChanged);
}
