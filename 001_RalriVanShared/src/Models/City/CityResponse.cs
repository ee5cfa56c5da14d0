/*
 * City result record; State is the last parameter and defaults to an empty string.
 */
namespace RalriVan.Shared.Models.City;

public record CityResponse(
    Guid Id,
    string Name,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    string State = ""
);
