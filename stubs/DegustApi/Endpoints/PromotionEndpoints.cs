// Stand-in for the backend API, written for RalriVan: /api/v1/promotion (price promotions of the
// Marketing tab).
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Models.Promotion;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// Promotions as they were saved; the order endpoints price lines with them through
/// PromotionRules.BestForUnit. /active lists the active ones whose dates take in today (Brazil
/// clock); the app itself checks weekday, hours and channel (PromotionRules.IsRunning). Every
/// change raises CatalogChanged, since the app caches the active list for offline orders.
/// </summary>
public static class PromotionEndpoints
{
    public static IEndpointRouteBuilder MapPromotionEndpoints(this IEndpointRouteBuilder app)
    {
        var promotion = app.MapGroup("/api/v1/promotion");

        promotion.MapPost("/search", (PromotionFilterRequest filter, DataStore store) =>
            store.Read(s => Paging.Page(s.Promotions
                .Where(p => string.IsNullOrWhiteSpace(filter.Name) || p.Name.Contains(filter.Name.Trim(), StringComparison.OrdinalIgnoreCase))
                .Where(p => filter.Active is null || p.Active == filter.Active)
                .OrderByDescending(p => p.CreatedAt)
                .ToList(), filter.PageIndex, filter.PageSize)));

        promotion.MapGet("/active", (DataStore store) =>
        {
            var today = StoreRules.BrazilToday();
            return store.Read(s => s.Promotions
                .Where(p => p.Active && (p.StartDate is null || p.StartDate <= today) && (p.EndDate is null || p.EndDate >= today))
                .ToList());
        });

        promotion.MapPost("", async (CreatePromotionRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (Invalid(request) is { } invalid)
                return invalid;
            var created = store.Write(s =>
            {
                CheckTargets(s, request);
                var p = new PromotionResponse(Guid.NewGuid(), request.Name.Trim(), request.Kind, request.Value, request.Channels,
                    [.. request.Days?.Distinct() ?? []], request.StartTime, request.EndTime, request.StartDate, request.EndDate, true,
                    [.. request.ProductIds?.Distinct() ?? []], [.. request.CategoryIds?.Distinct() ?? []], clock.GetUtcNow(), null);
                s.Promotions.Add(p);
                return p;
            });
            await hub.CatalogChangedAsync();
            return Results.Ok(created);
        });

        promotion.MapPut("/{id:guid}", async (Guid id, UpdatePromotionRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (Invalid(request) is { } invalid)
                return invalid;
            var updated = store.Write(s =>
            {
                var index = s.Promotions.FindIndex(p => p.Id == id);
                if (index < 0)
                    throw PromotionException.ThrowPromotionNotFound();
                CheckTargets(s, request);
                return s.Promotions[index] = s.Promotions[index] with
                {
                    Name = request.Name.Trim(), Kind = request.Kind, Value = request.Value, Channels = request.Channels,
                    Days = [.. request.Days?.Distinct() ?? []], StartTime = request.StartTime, EndTime = request.EndTime,
                    StartDate = request.StartDate, EndDate = request.EndDate, Active = request.Active,
                    ProductIds = [.. request.ProductIds?.Distinct() ?? []], CategoryIds = [.. request.CategoryIds?.Distinct() ?? []],
                    UpdatedAt = clock.GetUtcNow(),
                };
            });
            await hub.CatalogChangedAsync();
            return Results.Ok(updated);
        });

        promotion.MapDelete("/{id:guid}", async (Guid id, DataStore store, HubNotifier hub) =>
        {
            store.Write(s =>
            {
                if (s.Promotions.RemoveAll(p => p.Id == id) == 0)
                    throw PromotionException.ThrowPromotionNotFound();
            });
            await hub.CatalogChangedAsync();
            return Results.NoContent();
        });

        return app;
    }

    private static void CheckTargets(DataStore s, IPromotionRequest request)
    {
        if ((request.ProductIds ?? []).Any(id => s.Products.All(p => p.Id != id)))
            throw PromotionException.ThrowProductNotFound();
        if ((request.CategoryIds ?? []).Any(id => s.Categories.All(c => c.Id != id)))
            throw PromotionException.ThrowCategoryNotFound();
    }

    /// <summary>The form's mistakes, under the field they belong to.</summary>
    private static IResult? Invalid(IPromotionRequest r)
    {
        ErrorDetail? error =
            string.IsNullOrWhiteSpace(r.Name) ? new("Name", "O nome da promoção é obrigatório.")
            : !Enum.IsDefined(r.Kind) ? new("Kind", "Escolha o tipo de desconto.")
            : r.Value <= 0 ? new("Value", "Informe um valor maior que zero.")
            : r.Kind == PromotionKind.Percent && r.Value > 100 ? new("Value", "A porcentagem vai até 100.")
            : (r.Channels & PromotionChannel.All) == 0 || (r.Channels & ~PromotionChannel.All) != 0 ? new("Channels", "Escolha pelo menos um canal.")
            : r.StartTime.HasValue != r.EndTime.HasValue ? new("EndTime", "Informe o horário de início e de fim, ou deixe os dois em branco.")
            : r.StartDate is { } from && r.EndDate is { } to && to < from ? new("EndDate", "A data final deve ser igual ou posterior à inicial.")
            : (r.ProductIds?.Count ?? 0) + (r.CategoryIds?.Count ?? 0) == 0 ? new("ProductIds", "Escolha pelo menos um produto ou uma categoria.")
            : null;
        return error is null ? null : ApiErrors.BadRequest(error.Message, error);
    }
}
