/*
 * Serves a Syncfusion grid's read requests by turning its skip/take paging and "name" parameter
 * into a city search, through a service resolved from the MAUI app's container. The cities found
 * are returned, wrapped with the total count when the grid asks for counts.
 */
using System.Linq;
using System.Threading.Tasks;
using RalriVan.Components.Shared;
using RalriVan.Services.City.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Data;

namespace RalriVan.Components.Pages.Cities;

public class CityDataAdaptor : DataAdaptor
{
    public override async Task<object> ReadAsync(DataManagerRequest dm, string? key = null)
    {
        var take = dm.Take > 0 ? dm.Take : 10;
        // Converts the offset into a 1-based page, e.g. Skip 20 and Take 10 give page 3.
        var page = take > 0 ? (dm.Skip / take) + 1 : 1;
        var filter = GridParams.Str(dm.Params, "name");

        // A fresh scope per read means scoped services are disposed when the method returns.
        using var scope = IPlatformApplication.Current!.Services.CreateScope();
        var citySvc = scope.ServiceProvider.GetRequiredService<ICityService>();
        var result = await citySvc.SearchAsync(new RalriVan.Shared.Models.City.CityFilterRequest(page, take, filter));

        // A null result or item list becomes an empty list, with count 0.
        var records = result?.Items?.ToList() ?? new();
        return dm.RequiresCounts
            ? new DataResult { Result = records, Count = result?.TotalCount ?? 0 }
            : records;
    }
}
