namespace RalriVan.Shared.Models.Uber
{
    // Whether the Uber Direct delivery backend is wired up. Lets the admin
    // page tell an operator that deliveries won't go out without it, and
    // shows the two identifiers they'll need when asking Uber for access.
    public record UberStatusResponse(
        bool Configured,
        string CustomerId,
        string ClientId,
        bool HasWebhookKey,
        string WebhookUrl,
        bool Pincode,
        bool ProofPhoto);
}
