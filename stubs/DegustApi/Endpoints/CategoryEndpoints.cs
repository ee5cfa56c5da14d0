// Stand-in for the backend API, written for RalriVan: /api/v1/category (menu categories and
// their order).
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// Lists come in menu order (CategoryOrderRules: the saved order first, then by name); inactive
/// ones only when includeInactive=true. A category that still files products is not deleted.
/// Every change raises CatalogChanged.
/// </summary>
public static class CategoryEndpoints
{
    public static IEndpointRouteBuilder MapCategoryEndpoints(this IEndpointRouteBuilder app)
    {
        var category = app.MapGroup("/api/v1/category");

        category.MapGet("/all", (DataStore store, bool? includeInactive) =>
            store.Read(s => CategoryOrderRules.Sort(s.Categories.Where(c => includeInactive == true || c.Active)).ToList()));

        category.MapPut("/order", async (UpdateCategoryOrderRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var now = clock.GetUtcNow();
            var list = store.Write(s =>
            {
                if (request.CategoryIds.Any(id => s.Categories.All(c => c.Id != id)))
                    throw CategoryException.ThrowCategoryNotFound();
                for (var i = 0; i < s.Categories.Count; i++)
                {
                    var position = request.CategoryIds.IndexOf(s.Categories[i].Id);
                    s.Categories[i] = s.Categories[i] with { DisplayOrder = position + 1, UpdatedAt = now };
                }
                return CategoryOrderRules.Sort(s.Categories).ToList();
            });
            await hub.CatalogChangedAsync();
            return list;
        });

        category.MapPost("", async (CreateCategoryRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (NameMissing(request.Name) is { } invalid)
                return invalid;
            var created = store.Write(s =>
            {
                var name = request.Name.Trim();
                if (s.Categories.Any(c => SameName(c.Name, name)))
                    throw CategoryException.ThrowCategoryAlreadyExists();
                var c = new CategoryResponse(Guid.NewGuid(), name, true, clock.GetUtcNow(), null);
                s.Categories.Add(c);
                return c;
            });
            await hub.CatalogChangedAsync();
            return Results.Ok(created);
        });

        category.MapPut("/{id:guid}", async (Guid id, UpdateCategoryRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (NameMissing(request.Name) is { } invalid)
                return invalid;
            var updated = store.Write(s =>
            {
                var index = s.Categories.FindIndex(c => c.Id == id);
                if (index < 0)
                    throw CategoryException.ThrowCategoryNotFound();
                var name = request.Name.Trim();
                if (s.Categories.Any(c => c.Id != id && SameName(c.Name, name)))
                    throw CategoryException.ThrowCategoryAlreadyExists();
                return s.Categories[index] = s.Categories[index] with { Name = name, Active = request.Active, UpdatedAt = clock.GetUtcNow() };
            });
            await hub.CatalogChangedAsync();
            return Results.Ok(updated);
        });

        category.MapDelete("/{id:guid}", async (Guid id, DataStore store, HubNotifier hub) =>
        {
            store.Write(s =>
            {
                var c = s.Categories.FirstOrDefault(c => c.Id == id) ?? throw CategoryException.ThrowCategoryNotFound();
                if (s.Products.Any(p => p.CategoryId == id))
                    throw CategoryException.ThrowCategoryInUse();
                s.Categories.Remove(c);
            });
            await hub.CatalogChangedAsync();
            return Results.NoContent();
        });

        return app;
    }

    private static IResult? NameMissing(string? name) => string.IsNullOrWhiteSpace(name)
        ? ApiErrors.BadRequest("O nome da categoria é obrigatório.", new ErrorDetail("Name", "Obrigatório."))
        : null;

    internal static bool SameName(string? a, string b) => string.Equals(a?.Trim(), b, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The category of an iFood or 99Food menu import by name: made at its first product, in the
    /// order met, marked as synced with that platform.
    /// </summary>
    internal static CategoryResponse Imported(DataStore s, Dictionary<string, CategoryResponse> made, string name, DateTimeOffset now, bool iFood)
    {
        if (!made.TryGetValue(name, out var category))
        {
            category = new CategoryResponse(Guid.NewGuid(), name, true, now, null, IFoodSynced: iFood, Food99Synced: !iFood, DisplayOrder: made.Count + 1);
            made[name] = category;
            s.Categories.Add(category);
        }
        return category;
    }
}
