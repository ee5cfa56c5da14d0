/*
 * Immutable record carrying a Name and a Reason string, compared by value.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodSyncFailureResponse(string Name, string Reason);
