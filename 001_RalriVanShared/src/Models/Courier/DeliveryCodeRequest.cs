/*
 * Wraps a single delivery code string in an immutable request record.
 */
namespace RalriVan.Shared.Models.Courier;

public record DeliveryCodeRequest(string Code);
