// Stand-in for the backend API, written for RalriVan: the store's Uber Direct account.
using RalriVan.Shared.Models.Uber;

namespace DegustApi.Store;

/// <summary>
/// The keys the Uber page saved (the two secrets are kept, never sent back) and the delivery
/// settings. Configured = customer, client and secret all set; Uber itself is never asked.
/// </summary>
public sealed class UberRecord
{
    public string CustomerId { get; set; } = "";
    public string ClientId { get; set; } = "";
    public string? ClientSecret { get; set; }
    public string? WebhookSigningKey { get; set; }
    public bool Pincode { get; set; }
    public bool ProofPhoto { get; set; }

    public bool Configured => CustomerId.Length > 0 && ClientId.Length > 0 && !string.IsNullOrEmpty(ClientSecret);

    public UberStatusResponse ToResponse(string webhookUrl) => new(
        Configured, CustomerId, ClientId, !string.IsNullOrEmpty(WebhookSigningKey), webhookUrl, Pincode, ProofPhoto);
}
