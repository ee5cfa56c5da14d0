/*
 * Immutable record where Name and Active are required, and Price defaults to zero.
 */
namespace RalriVan.Shared.Models.Item;

public record UpdateItemRequest(string Name, bool Active, decimal Price = 0m);
