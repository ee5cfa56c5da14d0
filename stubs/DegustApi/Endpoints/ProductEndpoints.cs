// Stand-in for the backend API, written for RalriVan: /api/v1/product (menu products, their
// flags, sale hours, pizza setup and bulk price changes).
using System.Globalization;
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// Create and edit arrive as multipart forms (PascalCase parts, invariant decimals, SaleChannels as
/// a number, SideDish[i], an optional ImageFile); the rest is JSON. Responses are built by
/// <see cref="ProductRecord.ToResponse"/>, so sold out and outside sale hours are worked out at the
/// moment of the request. A product already sold in an order is not deleted. Every change raises
/// CatalogChanged.
/// </summary>
public static class ProductEndpoints
{
    public static IEndpointRouteBuilder MapProductEndpoints(this IEndpointRouteBuilder app)
    {
        var product = app.MapGroup("/api/v1/product");

        product.MapPost("/search", (ProductFilterRequest filter, DataStore store, TimeProvider clock) =>
        {
            var now = clock.GetUtcNow();
            return store.Read(s => Paging.Page(s.Products
                .Where(p => string.IsNullOrWhiteSpace(filter.Name) || p.Name.Contains(filter.Name.Trim(), StringComparison.OrdinalIgnoreCase))
                .Where(p => filter.CategoryId is null || p.CategoryId == filter.CategoryId)
                .Where(p => filter.Active is null || p.Active == filter.Active)
                .Where(p => filter.CreatedFrom is null || p.CreatedAt >= filter.CreatedFrom)
                .Where(p => filter.CreatedTo is null || p.CreatedAt <= filter.CreatedTo)
                .Where(p => filter.Integration switch
                {
                    ProductIntegrationFilter.InIFood => p.InIFood(s),
                    ProductIntegrationFilter.NotInIFood => !p.InIFood(s),
                    ProductIntegrationFilter.InFood99 => p.InFood99(s),
                    ProductIntegrationFilter.NotInFood99 => !p.InFood99(s),
                    _ => true,
                })
                .OrderByDescending(p => p.CreatedAt)
                .Select(p => p.ToResponse(s, now)), filter.PageIndex, filter.PageSize));
        });

        product.MapGet("/all", (DataStore store, TimeProvider clock) =>
        {
            var now = clock.GetUtcNow();
            return store.Read(s => s.Products.Select(p => p.ToResponse(s, now)).ToList());
        });

        product.MapPost("", async (HttpRequest http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var form = await http.ReadFormAsync();
            if (Invalid(form) is { } invalid)
                return invalid;
            var imageUrl = form.Files.GetFile("ImageFile") is { } image ? await FileEndpoints.SaveAsync(image, http, store) : "";
            var now = clock.GetUtcNow();
            var created = store.Write(s =>
            {
                var p = new ProductRecord { CreatedAt = now, ImageUrl = imageUrl };
                Apply(p, form, s);
                s.Products.Add(p);
                return p.ToResponse(s, now);
            });
            await hub.CatalogChangedAsync();
            return Results.Ok(created);
        });

        product.MapPatch("/{id:guid}", async (Guid id, HttpRequest http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var form = await http.ReadFormAsync();
            if (Invalid(form) is { } invalid)
                return invalid;
            store.Read(s => Find(s, id));
            var imageUrl = form.Files.GetFile("ImageFile") is { } image ? await FileEndpoints.SaveAsync(image, http, store) : null;
            var now = clock.GetUtcNow();
            var updated = store.Write(s =>
            {
                var p = Find(s, id);
                Apply(p, form, s);
                p.Active = Bool(form, "Active") ?? p.Active;
                p.ImageUrl = imageUrl ?? p.ImageUrl;
                p.UpdatedAt = now;
                return p.ToResponse(s, now);
            });
            await hub.CatalogChangedAsync();
            return Results.Ok(updated);
        });

        product.MapDelete("/{id:guid}", async (Guid id, DataStore store, HubNotifier hub) =>
        {
            store.Write(s =>
            {
                var p = Find(s, id);
                if (s.Orders.Any(o => o.Lines.Any(l => l.Product.Id == id)))
                    throw ProductException.ThrowCannotDeleteProductWithOrders();
                RemovePizzaGroups(s, p);
                s.Products.Remove(p);
                s.ProductRecipes.Remove(id);
                foreach (var resale in s.StockItems.Where(i => i.ProductId == id))
                    resale.Active = false;
            });
            await hub.CatalogChangedAsync();
            return Results.NoContent();
        });

        product.MapPatch("/{id:guid}/pause", (Guid id, PauseProductRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            Change(id, store, clock, hub, p => p.PausedUntil = request.Paused ? ProductPause.UntilTomorrow() : null));

        product.MapPatch("/{id:guid}/featured", (Guid id, FeatureProductRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            Change(id, store, clock, hub, p => p.Featured = request.Featured));

        product.MapPatch("/{id:guid}/cart-suggestion", (Guid id, SuggestProductRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            Change(id, store, clock, hub, p => p.CartSuggestion = request.CartSuggestion));

        product.MapPut("/{id:guid}/sale-hours", async (Guid id, UpdateSaleHoursRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var shifts = request.Shifts ?? [];
            if (OpeningHoursRules.Validate(shifts) is { } problem)
                return ApiErrors.BadRequest(problem);
            return Results.Ok(await Change(id, store, clock, hub,
                p => p.SaleHours = [.. shifts.Select(s => new OpeningShiftResponse(s.Day, s.Start, s.End))]));
        });

        product.MapPut("/{id:guid}/pizza", async (Guid id, SavePizzaRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (InvalidPizza(request) is { } invalid)
                return invalid;
            return Results.Ok(await Change(id, store, clock, hub, (p, s, now) => SavePizza(p, request, s, now)));
        });

        product.MapDelete("/{id:guid}/pizza", (Guid id, DataStore store, TimeProvider clock, HubNotifier hub) =>
            Change(id, store, clock, hub, (p, s, _) =>
            {
                RemovePizzaGroups(s, p);
                p.Pizza = null;
            }));

        product.MapPost("/prices", async (AdjustPricesRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var kind = request.Kind ?? PriceAdjustmentKind.Percent;
            var now = clock.GetUtcNow();
            var changed = store.Write(s =>
            {
                if (s.Categories.All(c => c.Id != request.CategoryId))
                    throw ProductException.ThrowProductCategoryNotFound();
                var products = s.Products.Where(p => p.CategoryId == request.CategoryId).ToList();
                var unpriced = products.Where(p => p.Pizza is null
                        ? PriceAdjustment.Apply(p.Price, kind, request.Value) <= 0
                        : p.Pizza.Prices.Any(x => x.Part == PizzaPart.Flavor && PriceAdjustment.Apply(x.Price, kind, request.Value) <= 0))
                    .Select(p => p.Name).ToList();
                if (unpriced.Count > 0)
                    throw ProductException.ThrowAdjustedPriceInvalid(string.Join(", ", unpriced));
                foreach (var p in products)
                {
                    if (p.Pizza is { } pizza)
                    {
                        // A pizza has no price of its own: its flavors' prices move, and it shows the cheapest.
                        p.Pizza = pizza with
                        {
                            Prices = [.. pizza.Prices.Select(x => x.Part == PizzaPart.Flavor ? x with { Price = PriceAdjustment.Apply(x.Price, kind, request.Value) } : x)],
                        };
                        p.Price = PizzaRules.FromPrice(p.Pizza, s.Items.Where(i => i.Active).Select(i => i.Id).ToHashSet()) ?? p.Price;
                    }
                    else
                        p.Price = PriceAdjustment.Apply(p.Price, kind, request.Value);
                    p.UpdatedAt = now;
                }
                return products.Select(p => p.ToResponse(s, now)).ToList();
            });
            await hub.CatalogChangedAsync();
            return changed;
        });

        return app;
    }

    internal static ProductRecord Find(DataStore s, Guid id) =>
        s.Products.FirstOrDefault(p => p.Id == id) ?? throw ProductException.ThrowProductNotFound();

    private static Task<ProductResponse> Change(Guid id, DataStore store, TimeProvider clock, HubNotifier hub, Action<ProductRecord> change) =>
        Change(id, store, clock, hub, (p, _, _) => change(p));

    private static async Task<ProductResponse> Change(Guid id, DataStore store, TimeProvider clock, HubNotifier hub,
        Action<ProductRecord, DataStore, DateTimeOffset> change)
    {
        var now = clock.GetUtcNow();
        var changed = store.Write(s =>
        {
            var p = Find(s, id);
            change(p, s, now);
            p.UpdatedAt = now;
            return p.ToResponse(s, now);
        });
        await hub.CatalogChangedAsync();
        return changed;
    }

    /// <summary>The form's field errors, the way the product dialog shows them under each field.</summary>
    private static IResult? Invalid(IFormCollection form)
    {
        List<ErrorDetail> errors = [];
        if (string.IsNullOrWhiteSpace(form["Name"]))
            errors.Add(new("Name", "O nome do produto é obrigatório."));
        if (Decimal(form, "Price") is not > 0)
            errors.Add(new("Price", "O preço deve ser maior que zero."));
        if (!Guid.TryParse(form["CategoryId"], out _))
            errors.Add(new("CategoryId", "Selecione uma categoria."));
        if (int.TryParse(form["SaleChannels"], out var channels) && !SaleChannelRules.IsValid((SaleChannel)channels))
            errors.Add(new("SaleChannels", "Escolha pelo menos um canal de venda."));
        return errors.Count > 0 ? ApiErrors.BadRequest(errors[0].Message, [.. errors]) : null;
    }

    /// <summary>The form's fields on the product; the groups it names must exist (the pizza's own stay apart).</summary>
    private static void Apply(ProductRecord p, IFormCollection form, DataStore s)
    {
        var name = form["Name"].ToString().Trim();
        var categoryId = Guid.Parse(form["CategoryId"]!);
        if (s.Categories.All(c => c.Id != categoryId))
            throw ProductException.ThrowProductCategoryNotFound();
        if (s.Products.Any(o => o.Id != p.Id && CategoryEndpoints.SameName(o.Name, name)))
            throw ProductException.ThrowProductAlreadyExists();
        var groups = form.Keys.Where(k => k.StartsWith("SideDish[", StringComparison.Ordinal))
            .OrderBy(k => int.TryParse(k["SideDish[".Length..^1], out var i) ? i : int.MaxValue)
            .Select(k => Guid.TryParse(form[k], out var g) ? g : Guid.Empty)
            .Where(g => !p.PizzaSideDishIds.Contains(g))
            .Distinct()
            .ToList();
        if (groups.Any(g => s.SideDishes.All(d => d.Id != g || d.PizzaPart is not null)))
            throw ProductException.ThrowProductSideDishNotFound();

        p.Name = name;
        p.Description = form["Description"].ToString();
        p.Price = Decimal(form, "Price")!.Value;
        p.CategoryId = categoryId;
        p.SendToKitchen = Bool(form, "SendToKitchen") ?? p.SendToKitchen;
        p.SaleChannels = int.TryParse(form["SaleChannels"], out var channels) ? (SaleChannel)channels : p.SaleChannels;
        p.SideDishIds = groups;
    }

    private static decimal? Decimal(IFormCollection form, string key) =>
        decimal.TryParse(form[key], NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : null;

    private static bool? Bool(IFormCollection form, string key) =>
        bool.TryParse(form[key], out var value) ? value : null;

    private static IResult? InvalidPizza(SavePizzaRequest request)
    {
        if (request.Sizes is not { Count: > 0 })
            return ApiErrors.BadRequest("Cadastre pelo menos 1 tamanho.", new ErrorDetail("Sizes", "Cadastre pelo menos 1 tamanho."));
        if (request.Sizes.Any(s => string.IsNullOrWhiteSpace(s.Name) || s.Slices < 1 || s.MaxFlavors < 1))
            return ApiErrors.BadRequest("Cada tamanho precisa de nome, fatias e sabores.", new ErrorDetail("Sizes", "Cada tamanho precisa de nome, fatias e sabores."));
        var options = (request.Flavors ?? []).Concat(request.Edges ?? []).Concat(request.Crusts ?? []).ToList();
        if (options.Any(o => string.IsNullOrWhiteSpace(o.Name)))
            return ApiErrors.BadRequest("Dê um nome a cada sabor, borda e massa.", new ErrorDetail("Flavors", "Dê um nome a cada sabor, borda e massa."));
        if (options.Any(o => o.Prices.Count != request.Sizes.Count || o.Prices.Any(p => p < 0)))
            return ApiErrors.BadRequest("Confira os preços: um por tamanho, nenhum negativo.", new ErrorDetail("Flavors", "Confira os preços."));
        if (!(request.Flavors ?? []).Any(f => f.Prices.Any(p => p > 0)))
            return ApiErrors.BadRequest("Informe o preço de pelo menos 1 sabor.", new ErrorDetail("Flavors", "Informe o preço de pelo menos 1 sabor."));
        return null;
    }

    /// <summary>
    /// Sizes, flavors, edges and crusts are options (items) of one group per part, owned by the
    /// product: a row with an id keeps its item (and photo), a row without gets a new one, a row
    /// left out is removed. Each priced (size, option) pair becomes a listing of the price table.
    /// </summary>
    private static void SavePizza(ProductRecord p, SavePizzaRequest request, DataStore s, DateTimeOffset now)
    {
        var before = s.SideDishes.Where(g => g.PizzaProductId == p.Id).SelectMany(g => g.ItemIds).ToList();
        var kept = new List<Guid>();
        List<Guid> Items(IEnumerable<(Guid? Id, string Name, bool Active)> rows) => [.. rows.Select(r =>
        {
            var index = r.Id is { } id ? s.Items.FindIndex(i => i.Id == id) : -1;
            ItemResponse item;
            if (index >= 0)
                item = s.Items[index] = s.Items[index] with { Name = r.Name.Trim(), Active = r.Active, UpdatedAt = now };
            else
                s.Items.Add(item = new ItemResponse(Guid.NewGuid(), r.Name.Trim(), r.Active, now, null));
            kept.Add(item.Id);
            return item.Id;
        })];

        var sizeIds = Items(request.Sizes.Select(x => (x.Id, x.Name, x.Active)));
        var sizes = request.Sizes.Select((x, i) => new PizzaSizeResponse(sizeIds[i], x.Slices, x.MaxFlavors)).ToList();
        var prices = new List<PizzaPriceResponse>();
        var parts = new List<(PizzaPart Part, List<Guid> Ids)> { (PizzaPart.Size, sizeIds) };
        foreach (var (part, rows) in new[] { (PizzaPart.Flavor, request.Flavors), (PizzaPart.Edge, request.Edges), (PizzaPart.Crust, request.Crusts) })
        {
            var ids = Items((rows ?? []).Select(x => (x.Id, x.Name, x.Active)));
            for (var row = 0; row < ids.Count; row++)
                for (var size = 0; size < sizeIds.Count; size++)
                    if (rows![row].Prices[size] is { } price)
                        prices.Add(new PizzaPriceResponse(sizeIds[size], ids[row], part, price));
            parts.Add((part, ids));
        }

        var groups = new List<Guid>();
        foreach (var (part, ids) in parts.Where(x => x.Ids.Count > 0))
        {
            var group = s.SideDishes.FirstOrDefault(g => g.PizzaProductId == p.Id && g.PizzaPart == part);
            if (group is null)
                s.SideDishes.Add(group = new SideDishRecord { PizzaPart = part, PizzaProductId = p.Id, CreatedAt = now });
            else
                group.UpdatedAt = now;
            group.Name = PizzaRules.GroupName(part);
            group.ItemIds = ids;
            group.MinSelection = part == PizzaPart.Edge ? 0 : 1;
            group.MaxSelection = part == PizzaPart.Flavor ? sizes.Max(x => x.MaxFlavors) : 1;
            group.Kind = OptionGroupKind.Specification;
            groups.Add(group.Id);
        }

        // Parts and options left out of the request go with their groups.
        foreach (var old in s.SideDishes.Where(g => g.PizzaProductId == p.Id && !groups.Contains(g.Id)).ToList())
            s.SideDishes.Remove(old);
        s.Items.RemoveAll(i => before.Contains(i.Id) && !kept.Contains(i.Id));

        p.PizzaSideDishIds = groups;
        p.SideDishIds.RemoveAll(groups.Contains);
        p.Pizza = new PizzaResponse(request.Rule, sizes, prices);
    }

    private static void RemovePizzaGroups(DataStore s, ProductRecord p)
    {
        foreach (var group in s.SideDishes.Where(g => g.PizzaProductId == p.Id).ToList())
        {
            s.Items.RemoveAll(i => group.ItemIds.Contains(i.Id));
            s.SideDishes.Remove(group);
        }
        p.PizzaSideDishIds = [];
    }
}
