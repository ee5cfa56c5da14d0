// Stand-in for the backend API, written for RalriVan: /api/v1/ifood (the iFood link, the store
// there, its catalog, prices and reviews) and the /stub calls iFood and support would make.
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// iFood is never called: the stand-in plays it from its own store. The link comes only from
/// POST /stub/ifood/connection (support links the merchant, iFood releases it); every other call
/// needs a connected store. The store there is the company's data with the pauses the app made;
/// prices are the iFood margins over the PDV price (IFoodPriceTable); "Enviar cardápio" publishes
/// the PDV products sold on iFood and makes the items that exist only on iFood unavailable;
/// importing brings iFood's own menu (POST /stub/ifood/catalog) into an empty PDV. Reviews come
/// only from POST /stub/ifood/reviews and take answers by IFoodReviewRules.
/// </summary>
public static class IFoodEndpoints
{
    private const int MaxPauseMinutes = 7 * 24 * 60;

    public static IEndpointRouteBuilder MapIFoodEndpoints(this IEndpointRouteBuilder app)
    {
        var ifood = app.MapGroup("/api/v1/ifood");
        var stub = app.MapStubEndpoints();

        ifood.MapGet("/connection", (DataStore store) =>
            store.Read(s => new IFoodConnectionResponse(s.IFood.MerchantId, s.IFood.Status)));

        // The store and its pauses.

        ifood.MapGet("/store", (DataStore store, TimeProvider clock) => store.Read(s =>
        {
            EnsureConnected(s);
            return StoreOf(s, clock.GetUtcNow());
        }));

        ifood.MapPost("/store/pauses", (IFoodPauseRequest request, DataStore store, TimeProvider clock) =>
        {
            if (request.Minutes is < 1 or > MaxPauseMinutes)
                return ApiErrors.BadRequest(IFoodErrorMessage.InvalidPauseDurationMessage, new ErrorDetail("Minutes", IFoodErrorMessage.InvalidPauseDurationMessage));
            if (request.Reason is { } reason && !Enum.IsDefined(reason))
                return ApiErrors.BadRequest(IFoodErrorMessage.InvalidPauseReasonMessage, new ErrorDetail("Reason", IFoodErrorMessage.InvalidPauseReasonMessage));
            var description = IFoodStoreRules.PauseDescription(request.Reason, request.Description);
            if (description.Length > 255)
                return ApiErrors.BadRequest(IFoodErrorMessage.InvalidPauseDescriptionMessage, new ErrorDetail("Description", IFoodErrorMessage.InvalidPauseDescriptionMessage));
            var now = clock.GetUtcNow();
            return Results.Ok(store.Write(s =>
            {
                EnsureConnected(s);
                var end = now.AddMinutes(request.Minutes);
                if (s.IFood.Pauses.Any(p => p.Start < end && p.End > now))
                    throw IFoodException.ThrowRejected(IFoodErrorMessage.PauseOverlapMessage);
                var pause = new IFoodPauseRecord { Description = description, Start = now, End = end };
                s.IFood.Pauses.Add(pause);
                return pause.ToResponse();
            }));
        });

        ifood.MapDelete("/store/pauses/{pauseId}", (string pauseId, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            EnsureConnected(s);
            var pause = s.IFood.Pauses.FirstOrDefault(p => p.Id == pauseId && p.End > clock.GetUtcNow());
            if (pause is null)
                return ApiErrors.NotFound(IFoodErrorMessage.PauseNotFoundMessage);
            s.IFood.Pauses.Remove(pause);
            return Results.NoContent();
        }));

        // Prices: margins over the PDV price, per product, category or channel, and channel pauses.

        ifood.MapGet("/pricing", (DataStore store) => store.Read(s =>
        {
            EnsureConnected(s);
            return s.IFood.Pricing;
        }));

        ifood.MapPut("/pricing", (IFoodPricingRequest request, DataStore store) => store.Write(s =>
        {
            EnsureConnected(s);
            var pricing = new IFoodPricingResponse(request.MarginPercent, request.Rounding,
                [.. (request.Rules ?? []).Select(r => new IFoodPriceRuleResponse(r.ProductId, r.CategoryId, r.MarginPercent))],
                request.DigitalMenuMarginPercent, request.DineInMarginPercent,
                [.. (request.Pauses ?? []).Select(p => new IFoodChannelPauseResponse(p.ProductId, p.OptionId, [.. p.Channels.Distinct()]))]);
            Validate(s, pricing);
            return s.IFood.Pricing = pricing;
        }));

        ifood.MapPatch("/pricing/rule", (IFoodPriceRuleChangeRequest request, DataStore store) => store.Write(s =>
        {
            EnsureConnected(s);
            if ((request.ProductId is null) == (request.CategoryId is null))
                return ApiErrors.BadRequest(IFoodErrorMessage.InvalidPriceRuleMessage);
            var rules = s.IFood.Pricing.Rules
                .Where(r => request.ProductId is { } p ? r.ProductId != p : r.CategoryId != request.CategoryId)
                .ToList();
            if (request.MarginPercent is { } margin)
                rules.Add(new IFoodPriceRuleResponse(request.ProductId, request.CategoryId, margin));
            var pricing = s.IFood.Pricing with { Rules = rules };
            Validate(s, pricing);
            return Results.Ok(s.IFood.Pricing = pricing);
        }));

        // The catalog: what iFood holds, compared with and sent from the PDV.

        ifood.MapGet("/catalog/import", (DataStore store) => store.Read(s =>
        {
            EnsureConnected(s);
            return new IFoodMenuImportStatusResponse(s.Products.Count == 0 && s.Categories.Count == 0 && s.IFood.Catalog.Count > 0);
        }));

        ifood.MapPost("/catalog/import", async (DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var result = store.Write(s =>
            {
                EnsureConnected(s);
                if (s.Products.Count > 0 || s.Categories.Count > 0)
                    throw IFoodException.ThrowCatalogNotEmpty();
                if (s.IFood.Catalog.Count == 0)
                    throw IFoodException.ThrowNothingToImport();
                var now = clock.GetUtcNow();
                var categories = new Dictionary<string, CategoryResponse>(StringComparer.OrdinalIgnoreCase);
                var imported = s.IFood.Catalog.ToList();
                s.IFood.Catalog.Clear();
                foreach (var entry in imported)
                {
                    var category = CategoryEndpoints.Imported(s, categories, entry.Category, now, iFood: true);
                    // The PDV price is iFood's: the import sets the iFood margin to 0%.
                    var product = new ProductRecord
                    {
                        Name = entry.Name,
                        Description = entry.Description ?? "",
                        Price = entry.Channels.FirstOrDefault(c => c.Channel == IFoodSalesChannel.Delivery)?.Price ?? 0,
                        CategoryId = category.Id,
                        CreatedAt = now,
                    };
                    s.Products.Add(product);
                    s.IFood.Catalog.Add(new IFoodCatalogEntry
                    {
                        Category = entry.Category,
                        Name = entry.Name,
                        Description = entry.Description,
                        ProductId = product.Id,
                        Channels = entry.Channels,
                    });
                }
                s.IFood.Pricing = new IFoodPricingResponse(0, s.IFood.Pricing.Rounding, []);
                return new IFoodMenuImportResponse(categories.Count, imported.Count, 0, 0, 0);
            });
            await hub.CatalogChangedAsync();
            return result;
        });

        ifood.MapPost("/sync-catalog", async (DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var result = store.Write(s =>
            {
                EnsureConnected(s);
                return Publish(s, clock.GetUtcNow());
            });
            await hub.CatalogChangedAsync();
            return result;
        });

        ifood.MapGet("/catalog/items", (DataStore store) => store.Read(s =>
        {
            EnsureConnected(s);
            var items = s.IFood.Catalog
                .Select(e => new IFoodCatalogItemResponse(e.Name, e.ProductId is { } id && s.Products.Any(p => p.Id == id), [.. e.Channels]))
                .OrderBy(i => i.Name)
                .ToList();
            var unsellable = s.Products
                .Where(p => p.Active && s.IFood.Catalog.All(e => e.ProductId != p.Id))
                .OrderBy(p => p.Name)
                .Select(p => new IFoodUnsellableItemResponse(p.Name, NotSoldReasons(p)))
                .ToList();
            return new IFoodCatalogItemsResponse(items, unsellable);
        }));

        ifood.MapGet("/catalog/check", (DataStore store) => store.Read(s =>
        {
            EnsureConnected(s);
            var synced = s.IFood.Catalog.Where(e => e.ProductId is { } id && s.Products.Any(p => p.Id == id)).ToList();
            return new IFoodCatalogCheckResponse(
                s.IFood.Catalog.Count,
                synced.Count,
                [.. Sold(s).Where(p => synced.All(e => e.ProductId != p.Id)).Select(p => p.Name).Order()],
                [.. s.IFood.Catalog.Except(synced).Select(e => e.Name).Order()]);
        }));

        // Reviews: brought in by iFood, answered here.

        ifood.MapGet("/reviews/summary", (DataStore store, TimeProvider clock) => store.Read(s =>
        {
            EnsureConnected(s);
            var since = clock.GetUtcNow().AddDays(-90);
            var valid = s.IFood.Reviews.Where(Valid).ToList();
            var counted = valid.Where(r => r.CreatedAt >= since && !string.Equals(r.Visibility, IFoodReviewRules.PrivateVisibility, StringComparison.OrdinalIgnoreCase)).ToList();
            return new IFoodReviewSummaryResponse(s.IFood.Reviews.Count, valid.Count,
                counted.Count == 0 ? null : Math.Round(counted.Average(r => r.Score), 1, MidpointRounding.AwayFromZero));
        }));

        ifood.MapGet("/reviews", (int? page, int? pageSize, DateTimeOffset? dateFrom, DateTimeOffset? dateTo, DataStore store) =>
        {
            var number = page ?? 1;
            var size = pageSize ?? 20;
            if (number < 1 || size < 1)
                return ApiErrors.BadRequest(IFoodReviewErrorMessage.InvalidPageMessage);
            if (dateFrom > dateTo)
                return ApiErrors.BadRequest(IFoodReviewErrorMessage.DateRangeMessage);
            return Results.Ok(store.Read(s =>
            {
                EnsureConnected(s);
                var found = s.IFood.Reviews
                    .Where(r => (dateFrom is null || r.CreatedAt >= dateFrom) && (dateTo is null || r.CreatedAt <= dateTo))
                    .OrderByDescending(r => r.CreatedAt)
                    .ToList();
                return new IFoodReviewPageResponse(number, size, found.Count, (found.Count + size - 1) / size,
                    [.. found.Skip((number - 1) * size).Take(size)]);
            }));
        });

        ifood.MapGet("/reviews/{reviewId}", (string reviewId, DataStore store) => store.Read(s =>
        {
            EnsureConnected(s);
            return s.IFood.Reviews.FirstOrDefault(r => r.Id == reviewId) is { } review
                ? Results.Ok(review)
                : ApiErrors.NotFound(IFoodReviewErrorMessage.NotFoundMessage);
        }));

        ifood.MapPost("/reviews/{reviewId}/answers", (string reviewId, AnswerIFoodReviewRequest request, DataStore store, TimeProvider clock) =>
        {
            var text = request.Text?.Trim() ?? "";
            if (text.Length == 0)
                return ApiErrors.BadRequest(IFoodReviewErrorMessage.AnswerRequiredMessage, new ErrorDetail("Text", IFoodReviewErrorMessage.AnswerRequiredMessage));
            if (text.Length is < IFoodReviewRules.AnswerMinLength or > IFoodReviewRules.AnswerMaxLength)
            {
                var rule = $"A resposta deve ter de {IFoodReviewRules.AnswerMinLength} a {IFoodReviewRules.AnswerMaxLength} caracteres.";
                return ApiErrors.BadRequest(IFoodReplies.With(IFoodReviewErrorMessage.AnswerRejectedMessage, rule), new ErrorDetail("Text", rule));
            }
            var now = clock.GetUtcNow();
            return store.Write(s =>
            {
                EnsureConnected(s);
                var index = s.IFood.Reviews.FindIndex(r => r.Id == reviewId);
                if (index < 0)
                    return ApiErrors.NotFound(IFoodReviewErrorMessage.NotFoundMessage);
                var review = s.IFood.Reviews[index];
                if (!Valid(review) || string.Equals(review.Status, "CREATED", StringComparison.OrdinalIgnoreCase))
                    throw IFoodException.ThrowRejected(IFoodReviewErrorMessage.LockedMessage);
                var editing = IFoodReviewRules.CanEdit(review, now);
                if (!editing && !IFoodReviewRules.CanAnswer(review, now))
                    throw IFoodException.ThrowRejected(IFoodReviewErrorMessage.NotAnswerableMessage);
                var replies = review.Replies.Where(r => !editing || r != IFoodReviewRules.StoreReply(review)).ToList();
                replies.Add(new IFoodReviewReplyResponse(text, IFoodReviewRules.FromMerchant, now));
                return Results.Ok(s.IFood.Reviews[index] = review with { Status = IFoodReviewRules.Replied, Replies = replies });
            });
        });

        // What iFood and support send.

        stub.MapPost("/ifood/connection", (IFoodConnectionResponse request, DataStore store) => store.Write(s =>
        {
            var unlinked = request.Status == IFoodConnectionStatus.NotLinked || string.IsNullOrWhiteSpace(request.MerchantId);
            s.IFood.MerchantId = unlinked ? null : request.MerchantId!.Trim();
            s.IFood.Status = unlinked ? IFoodConnectionStatus.NotLinked : request.Status;
            return new IFoodConnectionResponse(s.IFood.MerchantId, s.IFood.Status);
        }));

        stub.MapPost("/ifood/catalog", (List<CatalogItemStub> items, DataStore store) => store.Write(s =>
        {
            s.IFood.Catalog.RemoveAll(e => e.ProductId is null);
            s.IFood.Catalog.AddRange(items.Select(i => new IFoodCatalogEntry
            {
                Category = i.Category.Trim(),
                Name = i.Name.Trim(),
                Description = i.Description,
                Channels = [new IFoodContextStateResponse(IFoodSalesChannel.Delivery, i.Price, true)],
            }));
            return s.IFood.Catalog.Count;
        }));

        stub.MapPost("/ifood/reviews", (ReviewStub request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var review = new IFoodReviewResponse(Guid.NewGuid().ToString(), request.Status ?? IFoodReviewRules.NotReplied,
                request.Visibility ?? "PUBLIC", "v1", request.Score, request.Comment, request.CustomerName,
                request.CreatedAt ?? clock.GetUtcNow(), null, request.OrderShortId, request.OrderNumber, [],
                [.. (request.Questions ?? []).Select(q => new IFoodReviewQuestionResponse(q.Title, q.Answers ?? []))]);
            s.IFood.Reviews.Add(review);
            return review;
        }));

        return app;
    }

    /// <summary>An item of the store's own iFood menu; its price is the delivery one.</summary>
    public sealed record CatalogItemStub(string Category, string Name, decimal Price, string? Description = null);

    /// <summary>A review iFood sends: a score from 1 to 5, a comment and the order it is about.</summary>
    public sealed record ReviewStub(decimal Score, string? Comment = null, string? CustomerName = null, DateTimeOffset? CreatedAt = null,
        int? OrderNumber = null, string? OrderShortId = null, string? Status = null, string? Visibility = null, List<QuestionStub>? Questions = null);

    public sealed record QuestionStub(string? Title, List<string>? Answers);

    /// <summary>Inside DataStore.Read/Write: refuses unless the merchant is linked and released.</summary>
    internal static void EnsureConnected(DataStore s)
    {
        if (s.IFood.Status != IFoodConnectionStatus.Connected)
            throw IFoodException.ThrowStoreNotLinked();
    }

    private static bool Valid(IFoodReviewResponse review) =>
        review.Status?.ToUpperInvariant() is not ("DISCARDED" or "INVALID");

    /// <summary>PDV products that go to iFood: active and sold on the iFood channel.</summary>
    private static IEnumerable<ProductRecord> Sold(DataStore s) =>
        s.Products.Where(p => p.Active && SaleChannelRules.Sells(p.SaleChannels, SaleChannel.IFood));

    private static List<string> NotSoldReasons(ProductRecord product)
    {
        List<string> reasons = [];
        if (!SaleChannelRules.Sells(product.SaleChannels, SaleChannel.IFood)) reasons.Add("Não é vendido no canal iFood");
        if (product.Price <= 0) reasons.Add("Sem preço");
        if (reasons.Count == 0) reasons.Add("Ainda não enviado ao iFood");
        return reasons;
    }

    private static IFoodStoreResponse StoreOf(DataStore s, DateTimeOffset now)
    {
        var company = s.Company;
        var active = s.IFood.Pauses.FirstOrDefault(p => p.Start <= now && p.End > now);
        var operation = active is null
            ? new IFoodOperationStatusResponse("DELIVERY", true, IFoodStoreState.Ok, "Loja aberta", "Recebendo pedidos", null, [])
            : new IFoodOperationStatusResponse("DELIVERY", false, IFoodStoreState.Closed, "Loja pausada", active.Description, true,
                [new IFoodStatusCheckResponse(IFoodStoreRules.PauseCheckCode, IFoodStoreState.Error, "Pausa programada", $"Até {StoreRules.ToBrazil(active.End):dd/MM HH:mm}")],
                ReopenableId: active.Id);
        return new IFoodStoreResponse(
            string.IsNullOrWhiteSpace(company.TradeName) ? company.Name : company.TradeName,
            company.Name,
            string.Join(" - ", new[] { string.Join(", ", new[] { company.Address, company.AddressNumber }.Where(t => !string.IsNullOrWhiteSpace(t))), company.AddressDistrict }
                .Where(t => !string.IsNullOrWhiteSpace(t))),
            [operation],
            [.. s.IFood.Pauses.Where(p => p.End > now).OrderBy(p => p.Start).Select(p => p.ToResponse())],
            [.. company.OpeningShifts.Select(shift => new IFoodShiftResponse(shift.Day, shift.Start, OpeningHoursRules.DurationMinutes(shift)))]);
    }

    private static void Validate(DataStore s, IFoodPricingResponse pricing)
    {
        static bool Bad(decimal? margin) => margin is < 0 or > MarketplacePriceRules.MaxMarginPercent;
        if (Bad(pricing.MarginPercent) || Bad(pricing.DigitalMenuMarginPercent) || Bad(pricing.DineInMarginPercent) || pricing.Rules.Any(r => Bad(r.MarginPercent)))
            throw IFoodException.ThrowRejected(IFoodErrorMessage.InvalidMarginMessage);
        if (!MarketplacePriceRules.Roundings.Contains(pricing.Rounding))
            throw IFoodException.ThrowRejected(IFoodErrorMessage.InvalidRoundingMessage);
        if (pricing.Rules.Count > MarketplacePriceRules.MaxRules)
            throw IFoodException.ThrowTooManyPriceRules();
        if (pricing.Rules.Any(r => (r.ProductId is null) == (r.CategoryId is null)))
            throw IFoodException.ThrowRejected(IFoodErrorMessage.InvalidPriceRuleMessage);
        if (pricing.Rules.GroupBy(r => (r.ProductId, r.CategoryId)).Any(g => g.Count() > 1))
            throw IFoodException.ThrowRejected(IFoodErrorMessage.DuplicatePriceRuleMessage);
        if (pricing.Rules.Any(r => r.ProductId is { } id && s.Products.All(p => p.Id != id)))
            throw IFoodException.ThrowPriceRuleProductNotFound();
        if (pricing.Rules.Any(r => r.CategoryId is { } id && s.Categories.All(c => c.Id != id)))
            throw IFoodException.ThrowPriceRuleCategoryNotFound();
        var pauses = pricing.Pauses ?? [];
        if (pauses.Count > MarketplacePriceRules.MaxRules)
            throw IFoodException.ThrowRejected(IFoodErrorMessage.TooManyChannelPausesMessage);
        if (pauses.Any(p => (p.ProductId is null) == (p.OptionId is null) || p.Channels.Count == 0 || p.Channels.Any(c => !Enum.IsDefined(c))))
            throw IFoodException.ThrowRejected(IFoodErrorMessage.InvalidChannelPauseMessage);
        if (pauses.GroupBy(p => (p.ProductId, p.OptionId)).Any(g => g.Count() > 1))
            throw IFoodException.ThrowRejected(IFoodErrorMessage.DuplicateChannelPauseMessage);
        if (pauses.Any(p => p.ProductId is { } id && s.Products.All(x => x.Id != id)))
            throw IFoodException.ThrowChannelPauseProductNotFound();
        if (pauses.Any(p => p.OptionId is { } id && s.Items.All(x => x.Id != id)))
            throw IFoodException.ThrowChannelPauseOptionNotFound();
    }

    /// <summary>
    /// "Enviar cardápio": each PDV product sold on iFood goes out at its iFood price on each
    /// channel (the channel pauses and a product pause make it unavailable there); a product
    /// without a price is refused, as iFood refuses it. Items that exist only on iFood become
    /// unavailable. The categories sent are marked synced.
    /// </summary>
    private static IFoodSyncResponse Publish(DataStore s, DateTimeOffset now)
    {
        var table = new IFoodPriceTable(s.IFood.Pricing);
        var pauses = s.IFood.Pricing.Pauses ?? [];
        List<IFoodSyncFailureResponse> failures = [];
        HashSet<Guid> categories = [];
        var sent = 0;
        foreach (var product in Sold(s).OrderBy(p => p.Name))
        {
            var category = s.Categories.FirstOrDefault(c => c.Id == product.CategoryId);
            if (product.Price <= 0 || category is null)
            {
                failures.Add(new IFoodSyncFailureResponse(product.Name, IFoodErrorMessage.CatalogValidationMessage));
                continue;
            }
            var off = pauses.FirstOrDefault(p => p.ProductId == product.Id)?.Channels ?? [];
            var paused = product.PausedUntil > now;
            var entry = s.IFood.Catalog.FirstOrDefault(e => e.ProductId == product.Id);
            if (entry is null)
            {
                entry = new IFoodCatalogEntry { ProductId = product.Id };
                s.IFood.Catalog.Add(entry);
            }
            entry.Category = category.Name;
            entry.Name = product.Name;
            entry.Description = product.Description;
            entry.Channels = [.. Enum.GetValues<IFoodSalesChannel>().Select(channel => new IFoodContextStateResponse(
                channel, table.ProductPrice(product.Price, product.Id, product.CategoryId, channel), !paused && !off.Contains(channel)))];
            categories.Add(category.Id);
            sent++;
        }

        var retired = 0;
        foreach (var foreign in s.IFood.Catalog.Where(e => e.ProductId is not { } id || !Sold(s).Any(p => p.Id == id)))
        {
            if (foreign.Channels.Any(c => c.Available))
                retired++;
            foreign.Channels = [.. foreign.Channels.Select(c => c with { Available = false })];
        }

        for (var i = 0; i < s.Categories.Count; i++)
            if (categories.Contains(s.Categories[i].Id))
                s.Categories[i] = s.Categories[i] with { IFoodSynced = true };

        return new IFoodSyncResponse(categories.Count, sent, failures.Count, failures, retired);
    }
}
