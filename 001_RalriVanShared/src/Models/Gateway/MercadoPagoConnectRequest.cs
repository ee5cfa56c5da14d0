/*
 * Credentials for connecting a Mercado Pago account; only the access token has no default.
 */
namespace RalriVan.Shared.Models.Gateway
{
    public record MercadoPagoConnectRequest(
        string AccessToken,
        string? PublicKey = null,
        string? UserId = null,
        DateTimeOffset? ExpiresAt = null);
}
