/*
 * Immutable record pairing a string id with a tracking URL string.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodOnDemandCreated(
    string Id,
    string TrackingUrl
);
