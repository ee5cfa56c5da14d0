using RalriVan.Components.Shared;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Stock;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Data;

namespace RalriVan.Components.Pages.Stock;

/// <summary>
/// Grid de Movimentações da pagina de estoque. Le DIRETO da busca paginada
/// (server-side) do servico de estoque.
/// </summary>
public class StockMovementDataAdaptor : DataAdaptor
{
    public override async Task<object> ReadAsync(DataManagerRequest dm, string? key = null)
    {
        // A take of zero falls back to 20 rows, so the page number below never divides by zero.
        var take = dm.Take > 0 ? dm.Take : 20;
        // The grid sends a row offset but the service wants a 1-based page; for example, Skip 40
        // with Take 20 gives page 3.
        var page = take > 0 ? (dm.Skip / take) + 1 : 1;

        // A fresh scope is opened for each read, so scoped services live only for this one
        // request.
        using var scope = IPlatformApplication.Current!.Services.CreateScope();
        var result = await scope.ServiceProvider
            .GetRequiredService<RalriVan.Services.Stock.Interfaces.IStockService>()
            .SearchMovementsAsync(new StockMovementFilterRequest(
                PageIndex: page,
                PageSize: take,
                StockItemId: GridParams.Guid(dm.Params, "stockItemId"),
                Type: GridParams.Enum<StockMovementType>(dm.Params, "type"),
                From: GridParams.Date(dm.Params, "from"),
                To: GridParams.Date(dm.Params, "to")));

        var list = result?.Items?.ToList() ?? new List<StockMovementResponse>();
        var total = result?.TotalCount ?? 0;
        // The grid wants a DataResult with the total only when it asks for counts; otherwise the
        // bare list is returned.
        return dm.RequiresCounts ? new DataResult { Result = list, Count = total } : list;
    }
}
