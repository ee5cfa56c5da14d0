using RalriVan.Services.Neighborhood.Interfaces;
using RalriVan.Shared.Models.Neighborhood;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Data;

namespace RalriVan.Components.Pages.Neighborhoods;

/// <summary>
/// Adaptador do DataManager do SfGrid: o grid pede uma página por vez ao backend.
/// </summary>
public class NeighborhoodDataAdaptor : DataAdaptor
{
    /// <summary>
    /// Cada leitura cria um escopo próprio de serviços e resolve o serviço atrás
    /// da interface registrada.
    /// </summary>
    public override async Task<object> ReadAsync(DataManagerRequest dm, string? key = null)
    {
        // A zero or negative Take falls back to pages of 10.
        var take = dm.Take > 0 ? dm.Take : 10;
        // Skip is turned into a 1-based page number, e.g. Skip 20 with Take 10 gives page 3; a
        // Skip that is not a multiple of Take rounds down.
        var page = take > 0 ? (dm.Skip / take) + 1 : 1;

        var filter = new NeighborhoodFilterRequest(
            page,
            take,
            RalriVan.Components.Shared.GridParams.Str(dm.Params, "name"),
            null,
            null);

        using var scope = IPlatformApplication.Current!.Services.CreateScope();
        var pagination = await scope.ServiceProvider
            .GetRequiredService<INeighborhoodService>()
            .SearchAsync(filter);

        // A null result or item list yields an empty page with a count of 0 instead of an
        // exception.
        var items = pagination?.Items?.ToList() ?? [];
        var total = pagination?.TotalCount ?? 0;

        // The grid expects a DataResult with the total only when it asks for counts; otherwise the
        // bare list.
        return dm.RequiresCounts
            ? new DataResult { Result = items, Count = total }
            : items;
    }
}
