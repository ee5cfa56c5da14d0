// Stand-in for the backend API, written for RalriVan: a delivery neighborhood.
using RalriVan.Shared.Models.Neighborhood;

namespace DegustApi.Store;

/// <summary>Its city is kept by id, so a response shows the city as it is now.</summary>
public sealed class NeighborhoodRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public Guid CityId { get; set; }
    public decimal? FixedDeliveryFee { get; set; }
    public decimal? FreeDeliveryAbove { get; set; }
    public bool Active { get; set; } = true;
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    public NeighborhoodResponse ToResponse(DataStore store) => new(
        Id, Name, FixedDeliveryFee, store.Cities.First(c => c.Id == CityId), CreatedAt, UpdatedAt,
        FreeDeliveryAbove, Active);
}
