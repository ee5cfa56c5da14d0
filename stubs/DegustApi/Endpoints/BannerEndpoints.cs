// Stand-in for the backend API, written for RalriVan: /api/v1/banner (the menu's banners).
using System.Globalization;
using DegustApi.Errors;
using DegustApi.Store;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Banner;
using RalriVan.Shared.Models.Errors;

namespace DegustApi.Endpoints;

/// <summary>
/// Banners are multipart forms (Title, Subtitle, Order, StartDate/EndDate as yyyy-MM-dd,
/// ShowCaption, LinkedProductId, Active on edit, ImageFile: required to create, kept when left out
/// of an edit). Listed by their order, then the newest first; ids are numbers.
/// </summary>
public static class BannerEndpoints
{
    public static IEndpointRouteBuilder MapBannerEndpoints(this IEndpointRouteBuilder app)
    {
        var banner = app.MapGroup("/api/v1/banner");

        banner.MapGet("", (DataStore store, int? pageIndex, int? pageSize) =>
            store.Read(s => Paging.Page(s.Banners.OrderBy(b => b.Order).ThenByDescending(b => b.CreatedAt).ToList(),
                pageIndex ?? 1, pageSize ?? 20)));

        banner.MapPost("", async (HttpRequest http, DataStore store, TimeProvider clock) =>
        {
            var form = await http.ReadFormAsync();
            if (Invalid(form, store, null) is { } invalid)
                return invalid;
            if (form.Files.GetFile("ImageFile") is not { Length: > 0 } image)
                return ApiErrors.BadRequest("Selecione uma imagem para o banner.", new ErrorDetail("ImageFile", "Obrigatório."));
            var url = await FileEndpoints.SaveAsync(image, http, store);
            return Results.Ok(store.Write(s =>
            {
                var b = new BannerResponse
                {
                    Id = s.Banners.Select(x => x.Id).DefaultIfEmpty().Max() + 1,
                    Active = true, ImageUrl = url, CreatedAt = clock.GetUtcNow(), Title = "",
                };
                Apply(b, form);
                s.Banners.Add(b);
                return b;
            }));
        });

        banner.MapPatch("/{id:long}", async (long id, HttpRequest http, DataStore store, TimeProvider clock) =>
        {
            var form = await http.ReadFormAsync();
            if (store.Read(s => s.Banners.Any(b => b.Id == id)) is false)
                throw BannerException.ThrowBannerNotFound();
            if (Invalid(form, store, id) is { } invalid)
                return invalid;
            var url = form.Files.GetFile("ImageFile") is { Length: > 0 } image ? await FileEndpoints.SaveAsync(image, http, store) : null;
            return Results.Ok(store.Write(s =>
            {
                var b = s.Banners.FirstOrDefault(b => b.Id == id) ?? throw BannerException.ThrowBannerNotFound();
                Apply(b, form);
                b.Active = bool.TryParse(form["Active"], out var active) ? active : b.Active;
                b.ImageUrl = url ?? b.ImageUrl;
                b.UpdatedAt = clock.GetUtcNow();
                return b;
            }));
        });

        banner.MapDelete("/{id:long}", (long id, DataStore store) =>
        {
            store.Write(s =>
            {
                if (s.Banners.RemoveAll(b => b.Id == id) == 0)
                    throw BannerException.ThrowBannerNotFound();
            });
            return Results.NoContent();
        });

        return app;
    }

    private static DateOnly? Date(IFormCollection form, string key) =>
        DateOnly.TryParseExact(form[key], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    private static IResult? Invalid(IFormCollection form, DataStore store, long? id)
    {
        var title = form["Title"].ToString().Trim();
        if (title.Length == 0)
            return ApiErrors.BadRequest("O título do banner é obrigatório.", new ErrorDetail("Title", "Obrigatório."));
        if (Date(form, "StartDate") is not { } start)
            return ApiErrors.BadRequest("Informe a data de início.", new ErrorDetail("StartDate", "Obrigatório."));
        if (Date(form, "EndDate") is { } end && end < start)
            throw BannerException.ThrowBannerInvalidDateRange();
        if (!int.TryParse(form["Order"], out _))
            return ApiErrors.BadRequest("Informe a ordem do banner.", new ErrorDetail("Order", "Obrigatório."));
        if (store.Read(s => s.Banners.Any(b => b.Id != id && string.Equals(b.Title, title, StringComparison.OrdinalIgnoreCase))))
            throw BannerException.ThrowBannerAlreadyExists();
        return null;
    }

    private static void Apply(BannerResponse b, IFormCollection form)
    {
        b.Title = form["Title"].ToString().Trim();
        b.Subtitle = string.IsNullOrWhiteSpace(form["Subtitle"]) ? null : form["Subtitle"].ToString().Trim();
        b.Order = int.Parse(form["Order"]!, CultureInfo.InvariantCulture);
        b.StartDate = Date(form, "StartDate")!.Value;
        b.EndDate = Date(form, "EndDate");
        b.ShowCaption = !bool.TryParse(form["ShowCaption"], out var caption) || caption;
        b.LinkedProductId = Guid.TryParse(form["LinkedProductId"], out var product) ? product : null;
    }
}
