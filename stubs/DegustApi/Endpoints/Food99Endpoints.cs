// Stand-in for the backend API, written for RalriVan: /api/v1/food99 (the 99Food link, the store
// there, its prices and menu) and the /stub calls 99Food and support would make.
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Food99;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// 99Food is never called: the stand-in plays it from its own store. The link comes only from
/// POST /stub/food99/connection; until then every call but /connection answers that the
/// integration is not available for the store. The store opens, closes, pauses (until the chosen
/// time) and goes busy as asked, within 99Food's rules (Food99ErrorMessage); the menu sent is the
/// PDV's products sold on 99Food at the 99Food price (Food99PriceTable), at most once a minute;
/// importing brings the store's own 99Food menu (POST /stub/food99/menu) into an empty PDV.
/// </summary>
public static class Food99Endpoints
{
    private const int MinProducts = 5;
    private const int MaxProducts = 400;
    private const int MaxCategories = 20;
    private const int MaxProductName = 180;
    private const int MaxStoreName = 100;
    private static readonly TimeSpan SendInterval = TimeSpan.FromMinutes(1);

    public static IEndpointRouteBuilder MapFood99Endpoints(this IEndpointRouteBuilder app)
    {
        var food99 = app.MapGroup("/api/v1/food99");
        var stub = app.MapStubEndpoints();

        food99.MapGet("/connection", (DataStore store) => store.Read(s => new Food99ConnectionResponse(s.Food99.Enabled)));

        // The store there.

        food99.MapGet("/store", (DataStore store, TimeProvider clock) => store.Write(s => StoreOf(s, clock.GetUtcNow())));

        food99.MapPost("/store/status", (Food99StoreStatusRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var now = clock.GetUtcNow();
            var current = StoreOf(s, now);
            var f = s.Food99;
            switch (request.Action)
            {
                case Food99StoreAction.Open when f.State is not (Food99StoreState.Open or Food99StoreState.Closed):
                    f.State = Food99StoreState.Open;
                    (f.PauseReason, f.PausedUntil) = (null, null);
                    break;
                case Food99StoreAction.ReopenClosed when f.State == Food99StoreState.Closed:
                    f.State = Food99StoreState.Open;
                    break;
                case Food99StoreAction.Close when f.State != Food99StoreState.Closed:
                    f.State = Food99StoreState.Closed;
                    (f.PauseReason, f.PausedUntil, f.BusyMinutes, f.BusyDelayMinutes, f.BusyUntil) = (null, null, null, null, null);
                    break;
                case Food99StoreAction.Pause:
                    if (request.PauseTime is not { } time || !Enum.IsDefined(time) || request.PauseReason is not { } reason || !Enum.IsDefined(reason))
                        throw Food99Exception.ThrowRejected(Food99ErrorMessage.PauseDetailsRequiredMessage);
                    if (f.State != Food99StoreState.Open)
                        throw Food99Exception.ThrowRejected(Food99ErrorMessage.WrongStoreStatusMessage);
                    f.State = Food99StoreState.Paused;
                    f.PauseReason = Food99StoreRules.PauseReasonName(reason);
                    f.PausedUntil = Until(time, now);
                    break;
                case null or (not Food99StoreAction.Open and not Food99StoreAction.ReopenClosed and not Food99StoreAction.Close):
                    throw Food99Exception.ThrowRejected(Food99ErrorMessage.InvalidStoreActionMessage);
                default:
                    throw Food99Exception.ThrowRejected(Food99ErrorMessage.WrongStoreStatusMessage);
            }
            return StoreOf(s, now);
        }));

        food99.MapPost("/store/busy", (Food99BusyRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var now = clock.GetUtcNow();
            StoreOf(s, now);
            var f = s.Food99;
            if (request.Busy is not { } busy)
                throw Food99Exception.ThrowRejected(Food99ErrorMessage.InvalidBusyMessage);
            if (busy)
            {
                if (request.BusyMinutes is not (>= 1 and <= 180) || request.BusyDelayMinutes is not (>= 1 and <= 30))
                    throw Food99Exception.ThrowRejected(Food99ErrorMessage.InvalidBusyMessage);
                if (f.State != Food99StoreState.Open)
                    throw Food99Exception.ThrowRejected(Food99ErrorMessage.WrongStoreStatusMessage);
                (f.BusyMinutes, f.BusyDelayMinutes, f.BusyUntil) = (request.BusyMinutes, request.BusyDelayMinutes, now.AddMinutes(request.BusyMinutes.Value));
            }
            else
            {
                (f.BusyMinutes, f.BusyDelayMinutes, f.BusyUntil) = (null, null, null);
            }
            return StoreOf(s, now);
        }));

        food99.MapPost("/store/settings", (Food99SettingsRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            StoreOf(s, clock.GetUtcNow());
            if (request.ConfirmMethod is not { } method || !Enum.IsDefined(method))
                throw Food99Exception.ThrowRejected(Food99ErrorMessage.InvalidConfirmMethodMessage);
            s.Food99.ConfirmMethod = method;
            return StoreOf(s, clock.GetUtcNow());
        }));

        // Prices: margins over the PDV price, per product or category.

        food99.MapGet("/pricing", (DataStore store) => store.Read(s =>
        {
            EnsureEnabled(s);
            return s.Food99.Pricing;
        }));

        food99.MapPut("/pricing", (Food99PricingRequest request, DataStore store) => store.Write(s =>
        {
            EnsureEnabled(s);
            var pricing = new Food99PricingResponse(request.MarginPercent, request.Rounding, [.. request.Rules ?? []]);
            Validate(s, pricing);
            return s.Food99.Pricing = pricing;
        }));

        food99.MapPatch("/pricing/rule", (Food99PriceRuleChangeRequest request, DataStore store) => store.Write(s =>
        {
            EnsureEnabled(s);
            if ((request.ProductId is null) == (request.CategoryId is null))
                throw Food99Exception.ThrowRejected(Food99ErrorMessage.InvalidPriceRuleMessage);
            var rules = s.Food99.Pricing.Rules
                .Where(r => request.ProductId is { } p ? r.ProductId != p : r.CategoryId != request.CategoryId)
                .ToList();
            if (request.MarginPercent is { } margin)
                rules.Add(new Food99PriceRuleDto(request.ProductId, request.CategoryId, margin));
            var pricing = s.Food99.Pricing with { Rules = rules };
            Validate(s, pricing);
            return s.Food99.Pricing = pricing;
        }));

        // The menu.

        food99.MapGet("/menu", (DataStore store) => store.Read(s =>
        {
            EnsureEnabled(s);
            return MenuOf(s);
        }));

        food99.MapPost("/menu", async (DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var menu = store.Write(s =>
            {
                EnsureEnabled(s);
                return Send(s, clock.GetUtcNow());
            });
            await hub.CatalogChangedAsync();
            return menu;
        });

        food99.MapPost("/menu/import", async (DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var imported = store.Write(s =>
            {
                EnsureEnabled(s);
                if (s.Products.Count > 0 || s.Categories.Count > 0)
                    throw Food99Exception.ThrowCatalogNotEmpty();
                if (s.Food99.Menu.Count == 0)
                    throw Food99Exception.ThrowNothingToImport();
                var now = clock.GetUtcNow();
                var categories = new Dictionary<string, CategoryResponse>(StringComparer.OrdinalIgnoreCase);
                var menu = s.Food99.Menu.ToList();
                s.Food99.Menu.Clear();
                foreach (var item in menu)
                {
                    var category = CategoryEndpoints.Imported(s, categories, item.Category, now, iFood: false);
                    // The PDV price is 99Food's: the import sets the 99Food margin to 0%.
                    var product = new ProductRecord { Name = item.Name, Price = item.Price, CategoryId = category.Id, CreatedAt = now };
                    s.Products.Add(product);
                    s.Food99.Menu.Add(item with { ProductId = product.Id });
                }
                s.Food99.Pricing = new Food99PricingResponse(0, s.Food99.Pricing.Rounding, []);
                return new Food99MenuImportResponse(categories.Count, menu.Count, 0, 0, 0);
            });
            await hub.CatalogChangedAsync();
            return imported;
        });

        // What 99Food and support send.

        stub.MapPost("/food99/connection", (Food99ConnectionResponse request, DataStore store) => store.Write(s =>
        {
            s.Food99.Enabled = request.Enabled;
            return new Food99ConnectionResponse(s.Food99.Enabled);
        }));

        stub.MapPost("/food99/menu", (List<MenuItemStub> items, DataStore store) => store.Write(s =>
        {
            s.Food99.Menu.RemoveAll(i => i.ProductId is null);
            s.Food99.Menu.AddRange(items.Select(i => new Food99MenuItem(i.Category.Trim(), i.Name.Trim(), i.Price)));
            return s.Food99.Menu.Count;
        }));

        return app;
    }

    /// <summary>An item of the store's own 99Food menu.</summary>
    public sealed record MenuItemStub(string Category, string Name, decimal Price);

    /// <summary>Inside DataStore.Read/Write: refuses unless support enabled the link.</summary>
    internal static void EnsureEnabled(DataStore s)
    {
        if (!s.Food99.Enabled)
            throw Food99Exception.ThrowNotAvailable();
    }

    /// <summary>Inside DataStore.Write: the store as 99Food shows it now (a pause or busy mode past its time has ended).</summary>
    private static Food99StoreResponse StoreOf(DataStore s, DateTimeOffset now)
    {
        EnsureEnabled(s);
        var f = s.Food99;
        f.Expire(now);
        var company = s.Company;
        return new Food99StoreResponse(
            string.IsNullOrWhiteSpace(company.TradeName) ? company.Name : company.TradeName,
            string.Join(", ", new[] { company.Address, company.AddressNumber, company.AddressDistrict }.Where(t => !string.IsNullOrWhiteSpace(t))),
            f.State,
            f.State == Food99StoreState.Open,
            f.State == Food99StoreState.Paused ? f.PauseReason : null,
            f.State == Food99StoreState.Paused ? f.PausedUntil : null,
            f.BusyUntil is not null,
            f.BusyMinutes,
            f.BusyDelayMinutes,
            null,
            f.ConfirmMethod);
    }

    /// <summary>When a pause of the chosen time ends; "end of day" is Brazil's midnight.</summary>
    private static DateTimeOffset Until(Food99PauseTime time, DateTimeOffset now) => time switch
    {
        Food99PauseTime.TenMinutes => now.AddMinutes(10),
        Food99PauseTime.TwentyMinutes => now.AddMinutes(20),
        Food99PauseTime.ThirtyMinutes => now.AddMinutes(30),
        _ => StoreRules.DayStartUtc(DateOnly.FromDateTime(StoreRules.ToBrazil(now)).AddDays(1)),
    };

    private static Food99MenuResponse MenuOf(DataStore s)
    {
        var f = s.Food99;
        return new Food99MenuResponse(f.SentAt, f.SentStatus, f.SentMessage, [.. f.SentFailures], false,
            s.Products.Count == 0 && s.Categories.Count == 0 && f.Menu.Count > 0,
            f.SentAt + SendInterval);
    }

    private static void Validate(DataStore s, Food99PricingResponse pricing)
    {
        if (pricing.MarginPercent is < 0 or > MarketplacePriceRules.MaxMarginPercent || pricing.Rules.Any(r => r.MarginPercent is < 0 or > MarketplacePriceRules.MaxMarginPercent))
            throw Food99Exception.ThrowRejected(Food99ErrorMessage.InvalidMarginMessage);
        if (!MarketplacePriceRules.Roundings.Contains(pricing.Rounding))
            throw Food99Exception.ThrowRejected(Food99ErrorMessage.InvalidRoundingMessage);
        if (pricing.Rules.Count > MarketplacePriceRules.MaxRules)
            throw Food99Exception.ThrowTooManyPriceRules();
        if (pricing.Rules.Any(r => (r.ProductId is null) == (r.CategoryId is null)))
            throw Food99Exception.ThrowRejected(Food99ErrorMessage.InvalidPriceRuleMessage);
        if (pricing.Rules.GroupBy(r => (r.ProductId, r.CategoryId)).Any(g => g.Count() > 1))
            throw Food99Exception.ThrowRejected(Food99ErrorMessage.DuplicatePriceRuleMessage);
        if (pricing.Rules.Any(r => r.ProductId is { } id && s.Products.All(p => p.Id != id)))
            throw Food99Exception.ThrowPriceRuleProductNotFound();
        if (pricing.Rules.Any(r => r.CategoryId is { } id && s.Categories.All(c => c.Id != id)))
            throw Food99Exception.ThrowPriceRuleCategoryNotFound();
    }

    /// <summary>
    /// "Enviar cardápio": refused whole when 99Food's limits are not met; otherwise each product
    /// sold on 99Food goes out at its 99Food price, and one without a price is a failure of the
    /// send. The categories sent are marked synced.
    /// </summary>
    private static Food99MenuResponse Send(DataStore s, DateTimeOffset now)
    {
        var f = s.Food99;
        if (f.SentAt + SendInterval > now)
            throw Food99Exception.ThrowRejected(Food99ErrorMessage.RateLimitedMessage);
        if (s.Company.OpeningShifts.Count == 0)
            throw Food99Exception.ThrowEmptyOpeningHours();
        var storeName = string.IsNullOrWhiteSpace(s.Company.TradeName) ? s.Company.Name : s.Company.TradeName;
        if (storeName.Length > MaxStoreName)
            throw Food99Exception.ThrowRejected(Food99ErrorMessage.MenuNameTooLongMessage);
        var products = s.Products
            .Where(p => p.Active && SaleChannelRules.Sells(p.SaleChannels, SaleChannel.Food99) && s.Categories.Any(c => c.Id == p.CategoryId && c.Active))
            .OrderBy(p => p.Name)
            .ToList();
        if (products.Count == 0)
            throw Food99Exception.ThrowRejected(Food99ErrorMessage.EmptyMenuMessage);
        if (products.Count < MinProducts)
            throw Food99Exception.ThrowRejected(Food99ErrorMessage.TooFewItemsMessage);
        if (products.Count > MaxProducts)
            throw Food99Exception.ThrowRejected(Food99ErrorMessage.TooManyProductsMessage);
        if (products.Select(p => p.CategoryId).Distinct().Count() > MaxCategories)
            throw Food99Exception.ThrowRejected(Food99ErrorMessage.TooManyCategoriesMessage);
        if (products.Where(p => p.Name.Length > MaxProductName).Select(p => p.Name).ToList() is { Count: > 0 } longNames)
            throw Food99Exception.ThrowProductNamesTooLong(longNames);

        var table = new Food99PriceTable(f.Pricing);
        List<string> failures = [];
        List<Food99MenuItem> sent = [];
        foreach (var product in products)
        {
            if (product.Price <= 0)
            {
                failures.Add($"{product.Name}: sem preço");
                continue;
            }
            var category = s.Categories.First(c => c.Id == product.CategoryId);
            sent.Add(new Food99MenuItem(category.Name, product.Name, table.ProductPrice(product.Id, product.CategoryId, product.Price), product.Id));
        }
        f.Menu.Clear();
        f.Menu.AddRange(sent);
        for (var i = 0; i < s.Categories.Count; i++)
            if (sent.Any(item => s.Products.First(p => p.Id == item.ProductId).CategoryId == s.Categories[i].Id))
                s.Categories[i] = s.Categories[i] with { Food99Synced = true };
        f.SentAt = now;
        f.SentFailures = failures;
        f.SentStatus = sent.Count == 0 ? Food99MenuTaskStatus.Failed : failures.Count > 0 ? Food99MenuTaskStatus.PartialSuccess : Food99MenuTaskStatus.Success;
        f.SentMessage = sent.Count == 0 ? Food99ErrorMessage.MenuNotSentMessage : null;
        return MenuOf(s);
    }
}
