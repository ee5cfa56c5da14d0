/*
 * Carries neighborhood edit data: name, city, an optional fixed delivery fee, and an active flag
 * that defaults to true.
 */
namespace RalriVan.Shared.Models.Neighborhood;

public record UpdateNeighborhoodRequest(
    string Name,
    Guid CityId,
    decimal? FixedDeliveryFee,
    bool Active = true);
