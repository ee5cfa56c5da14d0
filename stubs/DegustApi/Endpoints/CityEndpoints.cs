// Stand-in for the backend API, written for RalriVan: /api/v1/city (the cities of the store's
// address and of its delivery neighborhoods).
using DegustApi.Store;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.City;

namespace DegustApi.Endpoints;

/// <summary>
/// Lists by name. A city is one name per state; one that a neighborhood or the company's address
/// still names is not deleted.
/// </summary>
public static class CityEndpoints
{
    public static IEndpointRouteBuilder MapCityEndpoints(this IEndpointRouteBuilder app)
    {
        var city = app.MapGroup("/api/v1/city");

        city.MapPost("/search", (CityFilterRequest filter, DataStore store) => store.Read(s =>
            Paging.Page(s.Cities
                .Where(c => string.IsNullOrWhiteSpace(filter.Name) || c.Name.Contains(filter.Name.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase).ThenBy(c => c.State),
                filter.PageIndex, filter.PageSize)));

        city.MapPost("", (CreateCityRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var (name, state) = Validate(s, null, request.Name, request.State);
            var created = new CityResponse(Guid.NewGuid(), name, clock.GetUtcNow(), null, state);
            s.Cities.Add(created);
            return created;
        }));

        city.MapPut("/{id:guid}", async (Guid id, UpdateCityRequest request, DataStore store, TimeProvider clock, Hubs.HubNotifier hub) =>
        {
            var updated = store.Write(s =>
            {
                var index = s.Cities.FindIndex(c => c.Id == id);
                if (index < 0)
                    CityException.ThrowCityNotFound();
                var (name, state) = Validate(s, id, request.Name, request.State);
                return s.Cities[index] = s.Cities[index] with { Name = name, State = state, UpdatedAt = clock.GetUtcNow() };
            });
            // Neighborhoods and the company show their city's name.
            await hub.CatalogChangedAsync();
            return updated;
        });

        city.MapDelete("/{id:guid}", (Guid id, DataStore store) =>
        {
            store.Write(s =>
            {
                if (s.Cities.All(c => c.Id != id))
                    CityException.ThrowCityNotFound();
                if (s.Neighborhoods.Any(n => n.CityId == id))
                    CityException.ThrowCityHasNeighborhoods();
                if (s.Company.CityId == id)
                    CityException.ThrowCityUsedByCompany();
                s.Cities.RemoveAll(c => c.Id == id);
            });
            return Results.NoContent();
        });

        return app;
    }

    public static CityResponse? FindCity(this DataStore store, Guid? id) =>
        id is null ? null : store.Cities.FirstOrDefault(c => c.Id == id);

    private static (string Name, string State) Validate(DataStore s, Guid? id, string? name, string? state)
    {
        if (string.IsNullOrWhiteSpace(name))
            CityException.ThrowCityValidationError();
        var (n, uf) = (name.Trim(), (state ?? "").Trim().ToUpperInvariant());
        if (s.Cities.Any(c => c.Id != id && string.Equals(c.Name, n, StringComparison.CurrentCultureIgnoreCase) && c.State == uf))
            CityException.ThrowCityAlreadyExists();
        return (n, uf);
    }
}
