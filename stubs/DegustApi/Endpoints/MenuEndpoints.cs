// Stand-in for the backend API, written for RalriVan: /api/v1/menu (the public menu's reads).
using DegustApi.Store;
using RalriVan.Shared.Models.Menu;

namespace DegustApi.Endpoints;

/// <summary>Public, no token: the login page shows the store's name and logo from here.</summary>
public static class MenuEndpoints
{
    public static IEndpointRouteBuilder MapMenuEndpoints(this IEndpointRouteBuilder app)
    {
        var menu = app.MapGroup("/api/v1/menu").AllowAnonymous();

        menu.MapGet("/company", (DataStore store) =>
            store.Read(s => s.Company.ToMenuResponse(
                s.FindCity(s.Company.CityId) is { } city ? new MenuCityResponse(city.Name, city.State) : null)));

        return app;
    }
}
