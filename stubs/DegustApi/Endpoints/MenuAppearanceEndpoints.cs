// Stand-in for the backend API, written for RalriVan: the menu's looks under /api/v1/company
// (cover photo and its framing, notice, product order, brand colour).
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// The Aparência tab's changes to the company, each answered with the whole company
/// (CompanyEndpoints.Response). The cover's focus is a percentage of the photo on each axis (the
/// cover editor and MenuCoverRules work in 0–100) and its zoom 1–3. Every change raises
/// CatalogChanged, like the company's other changes.
/// </summary>
public static class MenuAppearanceEndpoints
{
    public static IEndpointRouteBuilder MapMenuAppearanceEndpoints(this IEndpointRouteBuilder app)
    {
        var company = app.MapGroup("/api/v1/company");

        company.MapPut("/cover", async (HttpRequest http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var form = await http.ReadFormAsync();
            if (form.Files.GetFile("cover") is not { Length: > 0 } cover)
                return ApiErrors.BadRequest("Escolha uma imagem para a capa.");
            var url = await FileEndpoints.SaveAsync(cover, http, store);
            return Results.Ok(await ChangeAsync(store, clock, hub, c => c.CoverUrl = url));
        });

        company.MapDelete("/cover", (DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(store, clock, hub, c =>
            {
                c.CoverUrl = null;
                (c.CoverFocusX, c.CoverFocusY, c.CoverZoom) = (MenuCoverRules.DefaultFocus, MenuCoverRules.DefaultFocus, MenuCoverRules.DefaultZoom);
            }));

        company.MapPatch("/cover/focus", async (UpdateCompanyCoverFocusRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (request.FocusX is < 0 or > 100 || request.FocusY is < 0 or > 100 || request.Zoom is < 1 or > 3)
                return ApiErrors.BadRequest("Ajuste da capa fora do limite: foco de 0 a 100%, zoom de 1 a 3.");
            return Results.Ok(await ChangeAsync(store, clock, hub,
                c => (c.CoverFocusX, c.CoverFocusY, c.CoverZoom) = (request.FocusX, request.FocusY, request.Zoom)));
        });

        company.MapPatch("/notice", (UpdateCompanyNoticeRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(store, clock, hub, c => c.MenuNotice = string.IsNullOrWhiteSpace(request.MenuNotice) ? null : request.MenuNotice.Trim()));

        company.MapPatch("/menu-order", async (UpdateCompanyMenuOrderRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (!Enum.IsDefined(request.MenuProductOrder))
                return ApiErrors.BadRequest("Ordem dos produtos inválida.", new ErrorDetail("MenuProductOrder", "Ordem inválida."));
            return Results.Ok(await ChangeAsync(store, clock, hub, c => c.MenuProductOrder = request.MenuProductOrder));
        });

        company.MapPatch("/color", async (UpdateCompanyColorRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            if (!BrandColorRules.IsValid(request.PrimaryColor))
                return ApiErrors.BadRequest("Use uma cor no formato #RRGGBB.", new ErrorDetail("PrimaryColor", "Cor inválida."));
            return Results.Ok(await ChangeAsync(store, clock, hub,
                c => c.PrimaryColor = string.IsNullOrWhiteSpace(request.PrimaryColor) ? null : request.PrimaryColor.Trim()));
        });

        return app;
    }

    private static async Task<CompanyResponse> ChangeAsync(DataStore store, TimeProvider clock, HubNotifier hub, Action<CompanyRecord> change)
    {
        var saved = store.Write(s =>
        {
            change(s.Company);
            s.Company.UpdatedAt = clock.GetUtcNow();
            return CompanyEndpoints.Response(s);
        });
        await hub.CatalogChangedAsync();
        return saved;
    }
}
