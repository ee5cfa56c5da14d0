/*
 * Client id, secret and customer id carried together as one immutable value.
 */
namespace RalriVan.Shared.Models.Uber;

public record UberCredentials(string ClientId, string ClientSecret, string CustomerId);
