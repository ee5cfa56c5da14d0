// Stand-in for the backend API, written for RalriVan: /api/v1/company/pix (the store's own Pix key,
// for the counter QR and "PIX (chave)" payments).
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Errors;

namespace DegustApi.Endpoints;

/// <summary>
/// The key is kept as typed, with the receiver's name and city the Pix code needs
/// (CompanyPixResponse.Configured); a key without them is refused field by field, and saving all
/// three blank removes the key. A change raises CatalogChanged (the company's data).
/// </summary>
public static class PixEndpoints
{
    public static IEndpointRouteBuilder MapPixEndpoints(this IEndpointRouteBuilder app)
    {
        var pix = app.MapGroup("/api/v1/company/pix");

        pix.MapGet("", (DataStore store) => store.Read(s => s.Pix));

        pix.MapPut("", async (UpdateCompanyPixRequest request, DataStore store, HubNotifier hub) =>
        {
            var key = Text(request.Key);
            var name = Text(request.ReceiverName);
            var city = Text(request.ReceiverCity);
            if (key is not null || name is not null || city is not null)
            {
                List<ErrorDetail> errors = [];
                if (key is null) errors.Add(new("Key", "Informe a chave Pix."));
                if (name is null) errors.Add(new("ReceiverName", "Informe o nome de quem recebe."));
                if (city is null) errors.Add(new("ReceiverCity", "Informe a cidade."));
                if (errors.Count > 0)
                    return ApiErrors.BadRequest(errors[0].Message, [.. errors]);
            }
            var saved = store.Write(s => s.Pix = new CompanyPixResponse(key, name, city, key is not null && request.Upfront));
            await hub.CatalogChangedAsync();
            return Results.Ok(saved);
        });

        return app;
    }

    private static string? Text(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
