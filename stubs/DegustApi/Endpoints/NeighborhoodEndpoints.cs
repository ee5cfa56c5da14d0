// Stand-in for the backend API, written for RalriVan: /api/v1/neighborhood (where the store
// delivers, each with its city and an optional fee of its own).
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Neighborhood;

namespace DegustApi.Endpoints;

/// <summary>
/// Lists by name; /all keeps the inactive ones (the app filters them). A name is unique within
/// its city; one that an order names is not deleted. Every change raises CatalogChanged (the app
/// caches the list for offline orders).
/// </summary>
public static class NeighborhoodEndpoints
{
    public static IEndpointRouteBuilder MapNeighborhoodEndpoints(this IEndpointRouteBuilder app)
    {
        var neighborhood = app.MapGroup("/api/v1/neighborhood");

        neighborhood.MapGet("/all", (DataStore store) => store.Read(s =>
            Sorted(s.Neighborhoods).Select(n => n.ToResponse(s)).ToList()));

        neighborhood.MapPost("/search", (NeighborhoodFilterRequest filter, DataStore store) => store.Read(s =>
            Paging.Page(Sorted(s.Neighborhoods
                    .Where(n => string.IsNullOrWhiteSpace(filter.Name) || n.Name.Contains(filter.Name.Trim(), StringComparison.OrdinalIgnoreCase))
                    .Where(n => filter.CreatedFrom is null || n.CreatedAt >= filter.CreatedFrom)
                    .Where(n => filter.CreatedTo is null || n.CreatedAt <= filter.CreatedTo))
                .Select(n => n.ToResponse(s)),
                filter.PageIndex, filter.PageSize)));

        neighborhood.MapPost("", async (CreateNeighborhoodRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var created = store.Write(s =>
            {
                var record = new NeighborhoodRecord
                {
                    Name = Validate(s, null, request.Name, request.CityId, request.FixedDeliveryFee),
                    CityId = request.CityId,
                    FixedDeliveryFee = request.FixedDeliveryFee,
                    CreatedAt = clock.GetUtcNow(),
                };
                s.Neighborhoods.Add(record);
                return record.ToResponse(s);
            });
            await hub.CatalogChangedAsync();
            return created;
        });

        neighborhood.MapPut("/{id:guid}", async (Guid id, UpdateNeighborhoodRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var updated = store.Write(s =>
            {
                var record = s.Neighborhoods.FirstOrDefault(n => n.Id == id) ?? throw NeighborhoodException.ThrowNeighborhoodNotFound();
                record.Name = Validate(s, id, request.Name, request.CityId, request.FixedDeliveryFee);
                record.CityId = request.CityId;
                record.FixedDeliveryFee = request.FixedDeliveryFee;
                record.Active = request.Active;
                record.UpdatedAt = clock.GetUtcNow();
                return record.ToResponse(s);
            });
            await hub.CatalogChangedAsync();
            return updated;
        });

        neighborhood.MapDelete("/{id:guid}", async (Guid id, DataStore store, HubNotifier hub) =>
        {
            store.Write(s =>
            {
                if (s.Neighborhoods.All(n => n.Id != id))
                    NeighborhoodException.ThrowNeighborhoodNotFound();
                if (s.Orders.Any(o => o.NeighborhoodId == id))
                    NeighborhoodException.ThrowNeighborhoodInUse();
                s.Neighborhoods.RemoveAll(n => n.Id == id);
            });
            await hub.CatalogChangedAsync();
            return Results.NoContent();
        });

        return app;
    }

    private static IEnumerable<NeighborhoodRecord> Sorted(IEnumerable<NeighborhoodRecord> list) =>
        list.OrderBy(n => n.Name, StringComparer.CurrentCultureIgnoreCase);

    private static string Validate(DataStore s, Guid? id, string? name, Guid cityId, decimal? fee)
    {
        if (string.IsNullOrWhiteSpace(name))
            NeighborhoodException.ThrowNeighborhoodValidationError();
        if (s.FindCity(cityId) is null)
            NeighborhoodException.ThrowNeighborhoodCityNotFound();
        if (fee < 0)
            throw new UserFriendlyException(RalriVan.Shared.Enums.ErrorCode.BadRequest,
                "A taxa de entrega não pode ser negativa.", "A taxa de entrega não pode ser negativa.");
        var trimmed = name.Trim();
        if (s.Neighborhoods.Any(n => n.Id != id && n.CityId == cityId && string.Equals(n.Name, trimmed, StringComparison.CurrentCultureIgnoreCase)))
            NeighborhoodException.ThrowNeighborhoodAlreadyExists();
        return trimmed;
    }
}
