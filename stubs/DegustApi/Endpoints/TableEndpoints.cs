// Stand-in for the backend API, written for RalriVan: /api/v1/table (the dining room's tables
// and their QR links).
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Table;

namespace DegustApi.Endpoints;

/// <summary>
/// Lists by number; a number is used by one table only. Every change raises CatalogChanged (the
/// app caches the tables for offline orders).
/// </summary>
public static class TableEndpoints
{
    public static IEndpointRouteBuilder MapTableEndpoints(this IEndpointRouteBuilder app)
    {
        var table = app.MapGroup("/api/v1/table");

        table.MapGet("/all", (DataStore store) => store.Read(s =>
            s.Tables.OrderBy(t => t.Number).Select(t => t.ToResponse()).ToList()));

        table.MapPost("/search", (TableFilterRequest filter, DataStore store) => store.Read(s =>
            Paging.Page(s.Tables
                    .Where(t => filter.Number is null || t.Number == filter.Number)
                    .Where(t => filter.Status is null || t.Status == filter.Status)
                    .Where(t => filter.IsActive is null || t.Active == filter.IsActive)
                    .Where(t => filter.OrderStatus is null || s.Orders.Any(o => o.TableId == t.Id && o.Status == filter.OrderStatus))
                    .OrderBy(t => t.Number)
                    .Select(t => t.ToResponse()),
                filter.PageIndex, filter.PageSize)));

        table.MapPost("", async (CreateTableRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var created = store.Write(s =>
            {
                if (request.Number <= 0)
                    TableException.ThrowTableValidationError();
                if (s.Tables.Any(t => t.Number == request.Number))
                    TableException.ThrowTableAlreadyExists();
                var record = new TableRecord { Number = request.Number, CreatedAt = clock.GetUtcNow() };
                s.Tables.Add(record);
                return record.ToResponse();
            });
            await hub.CatalogChangedAsync();
            return created;
        });

        table.MapPut("/{id:guid}", async (Guid id, UpdateTableRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var updated = store.Write(s =>
            {
                var record = Find(s, id);
                record.Status = request.Status;
                record.Active = request.Active;
                record.UpdatedAt = clock.GetUtcNow();
                return record.ToResponse();
            });
            await hub.CatalogChangedAsync();
            return updated;
        });

        // The app posts an empty body here: nothing is read from it.
        table.MapPost("/{id:guid}/qr/regenerate", async (Guid id, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var updated = store.Write(s =>
            {
                var record = Find(s, id);
                record.QrToken = TableRecord.NewQrToken();
                record.UpdatedAt = clock.GetUtcNow();
                return record.ToResponse();
            });
            await hub.CatalogChangedAsync();
            return updated;
        });

        return app;
    }

    private static TableRecord Find(DataStore s, Guid id) =>
        s.Tables.FirstOrDefault(t => t.Id == id) ?? throw TableException.ThrowTableNotFound();
}
