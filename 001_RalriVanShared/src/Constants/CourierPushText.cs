/*
 * Portuguese push titles for a new delivery and a cancelled delivery.
 */
namespace RalriVan.Shared.Constants;

public static class CourierPushText
{
    public const string NewDeliveryTitle = "Nova entrega";
    public const string CancelledTitle = "Entrega cancelada";
}
