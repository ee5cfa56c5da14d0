/*
 * Immutable request record: Name is required, and Price defaults to zero when omitted.
 */
namespace RalriVan.Shared.Models.Item;

public record CreateItemRequest(
    string Name,
    decimal Price = 0m);
