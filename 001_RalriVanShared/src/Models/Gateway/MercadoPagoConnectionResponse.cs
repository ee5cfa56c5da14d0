/*
 * Tells whether Mercado Pago is connected, with a connect URL that may be null.
 */
namespace RalriVan.Shared.Models.Gateway
{
    public record MercadoPagoConnectionResponse(
        bool Connected,
        string? ConnectUrl);
}
