// Stand-in for the backend API, written for RalriVan: /api/v1/item (options of the option
// groups, and their photos).
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Models.Item;

namespace DegustApi.Endpoints;

/// <summary>
/// The options of the Complementos tab. A pizza's sizes, flavors, edges and crusts are options too,
/// but are edited through the product's pizza and left out of /all; their photo goes through
/// /{id}/image like any other. Deleting an option takes it out of its groups; an option chosen in an
/// order is switched off instead. Every change raises CatalogChanged.
/// </summary>
public static class ItemEndpoints
{
    public static IEndpointRouteBuilder MapItemEndpoints(this IEndpointRouteBuilder app)
    {
        var item = app.MapGroup("/api/v1/item");

        item.MapGet("/all", (DataStore store) => store.Read(s =>
        {
            var pizza = PizzaItems(s);
            return s.Items.Where(i => !pizza.Contains(i.Id)).ToList();
        }));

        item.MapPost("", async (CreateItemRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (Invalid(request.Name, request.Price) is { } invalid)
                return invalid;
            var created = store.Write(s =>
            {
                var name = request.Name.Trim();
                if (PlainItems(s).Any(i => CategoryEndpoints.SameName(i.Name, name)))
                    throw ItemException.ThrowItemAlreadyExists();
                var i = new ItemResponse(Guid.NewGuid(), name, true, clock.GetUtcNow(), null, request.Price);
                s.Items.Add(i);
                return i;
            });
            await hub.CatalogChangedAsync();
            return Results.Ok(created);
        });

        item.MapPut("/{id:guid}", async (Guid id, UpdateItemRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (Invalid(request.Name, request.Price) is { } invalid)
                return invalid;
            var updated = store.Write(s =>
            {
                var name = request.Name.Trim();
                if (PlainItems(s).Any(i => i.Id != id && CategoryEndpoints.SameName(i.Name, name)))
                    throw ItemException.ThrowItemAlreadyExists();
                return Replace(s, id, i => i with { Name = name, Active = request.Active, Price = request.Price, UpdatedAt = clock.GetUtcNow() });
            });
            await hub.CatalogChangedAsync();
            return Results.Ok(updated);
        });

        item.MapPut("/{id:guid}/image", async (Guid id, HttpRequest http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var form = await http.ReadFormAsync();
            if (form.Files.GetFile("Image") is not { Length: > 0 } image)
                return ApiErrors.BadRequest("Escolha uma imagem.", new ErrorDetail("Image", "Obrigatório."));
            store.Read(s => Replace(s, id, i => i));
            var url = await FileEndpoints.SaveAsync(image, http, store);
            var updated = store.Write(s => Replace(s, id, i => i with { ImageUrl = url, UpdatedAt = clock.GetUtcNow() }));
            await hub.CatalogChangedAsync();
            return Results.Ok(updated);
        });

        item.MapDelete("/{id:guid}/image", async (Guid id, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var updated = store.Write(s => Replace(s, id, i => i with { ImageUrl = null, UpdatedAt = clock.GetUtcNow() }));
            await hub.CatalogChangedAsync();
            return updated;
        });

        item.MapDelete("/{id:guid}", async (Guid id, DataStore store, HubNotifier hub) =>
        {
            store.Write(s =>
            {
                if (s.Orders.Any(o => o.Lines.Any(l => (l.Items ?? []).Any(i => i.Id == id))))
                    throw ItemException.ThrowItemInUse();
                if (s.Items.RemoveAll(i => i.Id == id) == 0)
                    throw ItemException.ThrowItemNotFound();
                foreach (var group in s.SideDishes)
                    group.ItemIds.Remove(id);
                s.OptionRecipes.Remove(id);
            });
            await hub.CatalogChangedAsync();
            return Results.NoContent();
        });

        return app;
    }

    private static HashSet<Guid> PizzaItems(DataStore s) =>
        s.SideDishes.Where(g => g.PizzaPart is not null).SelectMany(g => g.ItemIds).ToHashSet();

    private static IEnumerable<ItemResponse> PlainItems(DataStore s)
    {
        var pizza = PizzaItems(s);
        return s.Items.Where(i => !pizza.Contains(i.Id));
    }

    private static ItemResponse Replace(DataStore s, Guid id, Func<ItemResponse, ItemResponse> change)
    {
        var index = s.Items.FindIndex(i => i.Id == id);
        if (index < 0)
            throw ItemException.ThrowItemNotFound();
        return s.Items[index] = change(s.Items[index]);
    }

    private static IResult? Invalid(string? name, decimal price)
    {
        if (string.IsNullOrWhiteSpace(name))
            return ApiErrors.BadRequest("O nome do complemento é obrigatório.", new ErrorDetail("Name", "Obrigatório."));
        if (price < 0)
            return ApiErrors.BadRequest("O preço não pode ser negativo.", new ErrorDetail("Price", "Não pode ser negativo."));
        return null;
    }
}
