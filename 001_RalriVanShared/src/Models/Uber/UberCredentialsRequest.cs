/*
 * Holds the same credentials as UberCredentials plus a webhook signing key, with CustomerId placed
 * first.
 */
namespace RalriVan.Shared.Models.Uber;

public record UberCredentialsRequest(
  string CustomerId,
  string ClientId,
  string ClientSecret,
  string WebhookSigningKey
);
