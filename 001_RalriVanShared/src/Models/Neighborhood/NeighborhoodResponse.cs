/*
 * Immutable neighborhood read model that embeds the full city response, not just its id.
 */
using RalriVan.Shared.Models.City;

namespace RalriVan.Shared.Models.Neighborhood;

/// <summary>
/// FreeDeliveryAbove defaults to null and Active to true when omitted.
/// </summary>
public record NeighborhoodResponse(
    Guid Id,
    string Name,
    decimal? FixedDeliveryFee,
    CityResponse City,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    decimal? FreeDeliveryAbove = null,
    bool Active = true);
