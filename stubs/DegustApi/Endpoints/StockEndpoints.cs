// Stand-in for the backend API, written for RalriVan: /api/v1/stock (items, movements, mode,
// product and option recipes).
using System.Security.Claims;
using DegustApi.Errors;
using DegustApi.Security;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// Balances are the sums of the movements (<see cref="StockItemRecord.Balance"/>): an item's
/// initial quantity is its first count, a purchase adds (and, with a unit cost, sets the item's
/// cost), a loss takes away, a count ("adjustment") is the absolute balance counted and is kept as
/// the signed difference. Sales and their returns come only from orders (<see cref="StockLedger"/>).
/// A product's "control by unit" (trackResale) is a stock item that names the product.
/// </summary>
public static class StockEndpoints
{
    public static IEndpointRouteBuilder MapStockEndpoints(this IEndpointRouteBuilder app)
    {
        var stock = app.MapGroup("/api/v1/stock");

        stock.MapGet("/items", (DataStore store) =>
            store.Read(s => s.StockItems.OrderBy(i => i.Name).Select(i => i.ToResponse(s)).ToList()));

        stock.MapPost("/items", (CreateStockItemRequest request, DataStore store, TimeProvider clock, ClaimsPrincipal user) =>
        {
            if (Invalid(request.Name, request.MinimumQuantity, request.Cost, request.InitialQuantity) is { } invalid)
                return invalid;
            var now = clock.GetUtcNow();
            return Results.Ok(store.Write(s =>
            {
                var item = new StockItemRecord
                {
                    Name = request.Name.Trim(), Unit = request.Unit, MinimumQuantity = request.MinimumQuantity,
                    Cost = request.Cost, CreatedAt = now,
                };
                s.StockItems.Add(item);
                if (request.InitialQuantity > 0)
                    s.StockMovements.Add(new StockMovementRecord(Guid.NewGuid(), item.Id, StockMovementType.Adjustment,
                        request.InitialQuantity, null, null, null, CurrentUser.Of(user, s).Name, "Saldo inicial", now));
                return item.ToResponse(s);
            }));
        });

        stock.MapPut("/items/{id:guid}", (Guid id, UpdateStockItemRequest request, DataStore store, TimeProvider clock) =>
        {
            if (Invalid(request.Name, request.MinimumQuantity, request.Cost, 0) is { } invalid)
                return invalid;
            return Results.Ok(store.Write(s =>
            {
                var item = Find(s, id);
                item.Name = request.Name.Trim();
                item.Unit = request.Unit;
                item.MinimumQuantity = request.MinimumQuantity;
                item.Cost = request.Cost;
                item.Active = request.Active;
                item.UpdatedAt = clock.GetUtcNow();
                return item.ToResponse(s);
            }));
        });

        stock.MapPost("/movement", (StockEntryRequest request, DataStore store, TimeProvider clock, ClaimsPrincipal user) =>
            store.Write(s =>
            {
                var item = Find(s, request.StockItemId);
                var quantity = request.Type switch
                {
                    StockMovementType.Purchase when request.Quantity > 0 => request.Quantity,
                    StockMovementType.Loss when request.Quantity > 0 => -request.Quantity,
                    StockMovementType.Purchase or StockMovementType.Loss => throw StockException.ThrowQuantityMustBePositive(),
                    StockMovementType.Adjustment when request.Quantity < 0 => throw StockException.ThrowCountCannotBeNegative(),
                    StockMovementType.Adjustment => request.Quantity - item.Balance(s),
                    _ => throw StockException.ThrowInvalidEntryType(),
                };
                if (quantity == 0)
                    throw StockException.ThrowCountUnchanged();
                if (request.Type == StockMovementType.Purchase && request.UnitCost is > 0 and var cost)
                {
                    item.Cost = cost;
                    item.UpdatedAt = clock.GetUtcNow();
                }
                var movement = new StockMovementRecord(Guid.NewGuid(), item.Id, request.Type, quantity,
                    request.Type == StockMovementType.Purchase ? request.UnitCost : null, null, null,
                    CurrentUser.Of(user, s).Name, request.Note?.Trim() ?? "", clock.GetUtcNow());
                s.StockMovements.Add(movement);
                return movement.ToResponse(s);
            }));

        stock.MapPost("/movements/search", (StockMovementFilterRequest filter, DataStore store) =>
            store.Read(s => Paging.Page(s.StockMovements
                .Where(m => filter.StockItemId is null || m.StockItemId == filter.StockItemId)
                .Where(m => filter.Type is null || m.Type == filter.Type)
                .Where(m => filter.From is null || m.CreatedAt >= filter.From)
                .Where(m => filter.To is null || m.CreatedAt <= filter.To)
                .OrderByDescending(m => m.CreatedAt)
                .Select(m => m.ToResponse(s)), filter.PageIndex, filter.PageSize)));

        stock.MapGet("/settings", (DataStore store) => store.Read(Settings));

        stock.MapPut("/settings", (StockSettingsRequest request, DataStore store) =>
        {
            if (!Enum.IsDefined(request.Mode))
                return ApiErrors.BadRequest("Modo de estoque inválido.", new ErrorDetail("Mode", "Modo de estoque inválido."));
            return Results.Ok(store.Write(s =>
            {
                s.StockMode = request.Mode;
                return Settings(s);
            }));
        });

        stock.MapGet("/product/{productId:guid}", (Guid productId, DataStore store) =>
            store.Read(s => ProductStock(s, ProductEndpoints.Find(s, productId))));

        stock.MapPut("/product/{productId:guid}", (Guid productId, SaveProductStockRequest request, DataStore store, TimeProvider clock) =>
            store.Write(s =>
            {
                var product = ProductEndpoints.Find(s, productId);
                var now = clock.GetUtcNow();
                var resale = s.StockItems.FirstOrDefault(i => i.ProductId == productId);
                if (request.TrackResale)
                {
                    s.ProductRecipes.Remove(productId);
                    if (resale is null)
                        s.StockItems.Add(new StockItemRecord { Name = product.Name, Unit = StockUnit.Unit, ProductId = productId, CreatedAt = now });
                    else if (!resale.Active)
                    {
                        resale.Active = true;
                        resale.UpdatedAt = now;
                    }
                }
                else
                {
                    s.ProductRecipes[productId] = Recipe(s, request.Recipe);
                    if (resale is { Active: true })
                    {
                        resale.Active = false;
                        resale.UpdatedAt = now;
                    }
                }
                return ProductStock(s, product);
            }));

        stock.MapGet("/option/{itemId:guid}", (Guid itemId, DataStore store) =>
            store.Read(s => Lines(s, s.OptionRecipes.GetValueOrDefault(OptionOf(s, itemId)) ?? [])));

        stock.MapPut("/option/{itemId:guid}", (Guid itemId, SaveRecipeRequest request, DataStore store) =>
            store.Write(s => Lines(s, s.OptionRecipes[OptionOf(s, itemId)] = Recipe(s, request.Recipe))));

        return app;
    }

    private static StockItemRecord Find(DataStore s, Guid id) =>
        s.StockItems.FirstOrDefault(i => i.Id == id) ?? throw StockException.ThrowStockItemNotFound();

    private static Guid OptionOf(DataStore s, Guid itemId) =>
        s.Items.Any(i => i.Id == itemId) ? itemId : throw ItemException.ThrowItemNotFound();

    /// <summary>The mode and how many active items are at or below their minimum (the menu's badge).</summary>
    private static StockSettingsResponse Settings(DataStore s) => new(s.StockMode,
        s.StockItems.Count(i => i.Active && StockDisplay.Level(i.Balance(s), i.MinimumQuantity) != StockLevel.Ok));

    private static ProductStockResponse ProductStock(DataStore s, ProductRecord product) => new(
        Lines(s, s.ProductRecipes.GetValueOrDefault(product.Id) ?? []),
        s.StockItems.Any(i => i.ProductId == product.Id && i.Active));

    private static List<RecipeLineResponse> Lines(DataStore s, List<RecipeLineRequest> recipe) => [.. recipe.Select(r =>
    {
        var item = s.StockItems.First(i => i.Id == r.StockItemId);
        return new RecipeLineResponse(item.Id, item.Name, item.Unit, r.Quantity);
    })];

    /// <summary>Each line names an existing item once, with a quantity above zero.</summary>
    private static List<RecipeLineRequest> Recipe(DataStore s, List<RecipeLineRequest>? lines)
    {
        var recipe = lines ?? [];
        foreach (var line in recipe)
        {
            var item = s.StockItems.FirstOrDefault(i => i.Id == line.StockItemId) ?? throw StockException.ThrowRecipeStockItemNotFound();
            if (line.Quantity <= 0)
                throw StockException.ThrowRecipeQuantityMustBePositive();
            if (recipe.Count(l => l.StockItemId == line.StockItemId) > 1)
                throw StockException.ThrowRecipeRepeated(item.Name);
        }
        return [.. recipe];
    }

    private static IResult? Invalid(string? name, decimal minimum, decimal cost, decimal initial)
    {
        if (string.IsNullOrWhiteSpace(name))
            return ApiErrors.BadRequest("O nome do insumo é obrigatório.", new ErrorDetail("Name", "Obrigatório."));
        if (name.Trim().Length > 100)
            return ApiErrors.BadRequest("O nome pode ter até 100 letras.", new ErrorDetail("Name", "Até 100 letras."));
        if (minimum < 0)
            return ApiErrors.BadRequest("O estoque mínimo não pode ser negativo.", new ErrorDetail("MinimumQuantity", "Não pode ser negativo."));
        if (cost < 0)
            return ApiErrors.BadRequest("O custo não pode ser negativo.", new ErrorDetail("Cost", "Não pode ser negativo."));
        if (initial < 0)
            return ApiErrors.BadRequest("A quantidade inicial não pode ser negativa.", new ErrorDetail("InitialQuantity", "Não pode ser negativa."));
        return null;
    }
}
