// Stand-in for the backend API, written for RalriVan: /api/v1/sidedish (option groups).
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Models.SideDish;

namespace DegustApi.Endpoints;

/// <summary>
/// The groups of the Complementos tab, with their options; a pizza's part groups belong to its
/// product and are not listed here. Maximum 0 means no limit; a minimum above a set maximum is
/// refused. Deleting a group takes it off the products that offered it; a group chosen in an order
/// is switched off instead. Every change raises CatalogChanged.
/// </summary>
public static class SideDishEndpoints
{
    public static IEndpointRouteBuilder MapSideDishEndpoints(this IEndpointRouteBuilder app)
    {
        var sideDish = app.MapGroup("/api/v1/sidedish");

        sideDish.MapGet("/all", (DataStore store) =>
            store.Read(s => s.SideDishes.Where(g => g.PizzaPart is null).Select(g => g.ToResponse(s)).ToList()));

        sideDish.MapPost("", async (CreateSideDishRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (Invalid(request.Name, request.MinSelection, request.MaxSelection) is { } invalid)
                return invalid;
            var created = store.Write(s =>
            {
                var group = new SideDishRecord { CreatedAt = clock.GetUtcNow() };
                Apply(group, s, request.Name, request.MinSelection, request.MaxSelection, request.Items, request.Highlight, request.Kind, request.RepeatOptions);
                s.SideDishes.Add(group);
                return group.ToResponse(s);
            });
            await hub.CatalogChangedAsync();
            return Results.Ok(created);
        });

        sideDish.MapPut("/{id:guid}", async (Guid id, UpdateSideDishRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (Invalid(request.Name, request.MinSelection, request.MaxSelection) is { } invalid)
                return invalid;
            var updated = store.Write(s =>
            {
                var group = Find(s, id);
                Apply(group, s, request.Name, request.MinSelection, request.MaxSelection, request.Items, request.Highlight, request.Kind, request.RepeatOptions);
                group.Active = request.Active;
                group.UpdatedAt = clock.GetUtcNow();
                return group.ToResponse(s);
            });
            await hub.CatalogChangedAsync();
            return Results.Ok(updated);
        });

        sideDish.MapDelete("/{id:guid}", async (Guid id, DataStore store, HubNotifier hub) =>
        {
            store.Write(s =>
            {
                var group = Find(s, id);
                if (s.Orders.Any(o => o.Lines.Any(l => (l.Items ?? []).Any(i => i.SideDishId == id))))
                    throw SideDishException.ThrowCannotDeleteSideDishWithOrders();
                s.SideDishes.Remove(group);
                foreach (var p in s.Products)
                    p.SideDishIds.Remove(id);
            });
            await hub.CatalogChangedAsync();
            return Results.NoContent();
        });

        return app;
    }

    private static SideDishRecord Find(DataStore s, Guid id) =>
        s.SideDishes.FirstOrDefault(g => g.Id == id && g.PizzaPart is null) ?? throw SideDishException.ThrowSideDishNotFound();

    private static IResult? Invalid(string? name, int min, int max)
    {
        if (string.IsNullOrWhiteSpace(name))
            return ApiErrors.BadRequest("O nome do grupo é obrigatório.", new ErrorDetail("Name", "Obrigatório."));
        if (min < 0)
            return ApiErrors.BadRequest("O mínimo não pode ser negativo.", new ErrorDetail("MinSelection", "Não pode ser negativo."));
        if (max < 0)
            return ApiErrors.BadRequest("O máximo não pode ser negativo.", new ErrorDetail("MaxSelection", "Não pode ser negativo."));
        if (max > 0 && min > max)
            return ApiErrors.BadRequest("O mínimo não pode passar do máximo.", new ErrorDetail("MaxSelection", "Menor que o mínimo."));
        return null;
    }

    private static void Apply(SideDishRecord group, DataStore s, string name, int min, int max, List<Guid>? items,
        bool highlight, RalriVan.Shared.Enums.OptionGroupKind kind, bool repeat)
    {
        var ids = (items ?? []).Distinct().ToList();
        var pizzaItems = s.SideDishes.Where(g => g.PizzaPart is not null).SelectMany(g => g.ItemIds).ToHashSet();
        if (ids.Any(id => pizzaItems.Contains(id) || s.Items.All(i => i.Id != id)))
            throw SideDishException.ThrowSideDishItemsNotFound();
        group.Name = name.Trim();
        group.MinSelection = min;
        group.MaxSelection = max;
        group.ItemIds = ids;
        group.Highlight = highlight;
        group.Kind = kind;
        group.RepeatOptions = repeat;
    }
}
