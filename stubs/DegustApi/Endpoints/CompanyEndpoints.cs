// Stand-in for the backend API, written for RalriVan: /api/v1/company (the store's own data:
// profile, city, delivery fees, opening hours, logo, and the switches of the order and cash
// screens).
using System.Globalization;
using DegustApi.Errors;
using DegustApi.Hubs;
using DegustApi.Store;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Rules;
using SkiaSharp;

namespace DegustApi.Endpoints;

/// <summary>
/// One company. PATCH /company is a multipart form in which a part left out keeps its value (the
/// app leaves out null texts, the city when none is picked, an empty list of pay-on-delivery
/// methods and Closed); its field errors carry the form's names. Every change raises
/// CatalogChanged, since the app caches the company for offline orders. The logo is also given as
/// the 1-bit raster the thermal printers print.
/// </summary>
public static class CompanyEndpoints
{
    private const string InvalidValue = "Valor inválido.";

    public static IEndpointRouteBuilder MapCompanyEndpoints(this IEndpointRouteBuilder app)
    {
        var company = app.MapGroup("/api/v1/company");

        company.MapGet("", (DataStore store) => store.Read(Response));

        company.MapPatch("", async (HttpRequest http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var form = await http.ReadFormAsync();
            var logo = form.Files.GetFile("Logo");
            var logoUrl = logo is { Length: > 0 } ? await FileEndpoints.SaveAsync(logo, http, store) : null;
            var saved = store.Write(s =>
            {
                Apply(s, form);
                if (logoUrl is not null)
                    s.Company.LogoUrl = logoUrl;
                s.Company.UpdatedAt = clock.GetUtcNow();
                return Response(s);
            });
            await hub.CatalogChangedAsync();
            return saved;
        });

        company.MapPut("/logo", async (HttpRequest http, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var form = await http.ReadFormAsync();
            if (form.Files.GetFile("logo") is not { Length: > 0 } logo)
                return ApiErrors.BadRequest("Escolha uma imagem para a logo.");
            var url = await FileEndpoints.SaveAsync(logo, http, store);
            return await ChangeAsync(store, clock, hub, c => c.LogoUrl = url);
        });

        // The logo as the thermal printers print it above a QR code: width dots wide (a multiple of
        // 8), the height kept in proportion, dark pixels black; Data = base64 of the rows, width/8
        // bytes each, the leftmost dot in the high bit.
        company.MapGet("/logo/thermal", (int width, DataStore store) =>
        {
            if (width <= 0 || width % 8 != 0)
                return ApiErrors.BadRequest("A largura precisa ser múltipla de 8.");
            var file = store.Read(s => s.Company.LogoUrl is { } url && Guid.TryParse(url[(url.LastIndexOf('/') + 1)..], out var id)
                ? s.Files.FirstOrDefault(f => f.Id == id)
                : null);
            using var logo = file is null ? null : SKBitmap.Decode(file.Data);
            if (logo is null)
                return ApiErrors.NotFound("A loja não tem logo.");
            var height = Math.Max(1, (int)Math.Round(logo.Height * (double)width / logo.Width));
            using var scaled = logo.Resize(new SKImageInfo(width, height), SKFilterQuality.High);
            var data = new byte[width / 8 * height];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    var c = scaled.GetPixel(x, y);
                    if (c.Alpha >= 128 && 0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue < 128)
                        data[y * (width / 8) + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            return Results.Ok(new ThermalImageResponse(width, height, Convert.ToBase64String(data)));
        });

        company.MapPut("/opening-hours", async (UpdateOpeningHoursRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
        {
            var shifts = request.Shifts ?? [];
            if (OpeningHoursRules.Validate(shifts) is { } problem)
                return ApiErrors.BadRequest(problem);
            return await ChangeAsync(store, clock, hub, c => c.OpeningShifts =
                [.. shifts.OrderBy(x => OpeningHoursRules.Week.ToList().IndexOf(x.Day)).ThenBy(x => x.Start)
                    .Select(x => new OpeningShiftResponse(x.Day, x.Start, x.End))]);
        });

        company.MapPatch("/closed", (UpdateCompanyClosedRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(store, clock, hub, c => c.Closed = request.Closed));

        company.MapPatch("/auto-accept", (UpdateCompanyAutoAcceptRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(store, clock, hub, c => c.AutoAcceptOrders = request.AutoAcceptOrders));

        company.MapPatch("/cash-auto-close", (UpdateCashAutoCloseRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(store, clock, hub, c => c.CashAutoCloseTime = request.CashAutoCloseTime));

        company.MapPatch("/cash-auto-open", (UpdateCashAutoOpenRequest request, DataStore store, TimeProvider clock, HubNotifier hub) =>
            ChangeAsync(store, clock, hub, c => c.CashAutoOpen = request.CashAutoOpen));

        return app;
    }

    /// <summary>The company as GET /company gives it; other company endpoints answer with it too.</summary>
    public static CompanyResponse Response(DataStore s) => s.Company.ToResponse(
        s.FindCity(s.Company.CityId), s.IFood.Status == IFoodConnectionStatus.Connected, s.Food99.Enabled);

    private static async Task<IResult> ChangeAsync(DataStore store, TimeProvider clock, HubNotifier hub, Action<CompanyRecord> change)
    {
        var saved = store.Write(s =>
        {
            change(s.Company);
            s.Company.UpdatedAt = clock.GetUtcNow();
            return Response(s);
        });
        await hub.CatalogChangedAsync();
        return Results.Ok(saved);
    }

    /// <summary>Checks every part first, then changes the company only if all are valid.</summary>
    private static void Apply(DataStore s, IFormCollection form)
    {
        var errors = new List<ErrorDetail>();
        var c = s.Company;
        string? Text(string key) => form.TryGetValue(key, out var v) ? v.ToString().Trim() : null;
        T? Parse<T>(string key, Func<string, T?> parse) where T : struct
        {
            if (Text(key) is not { } text)
                return null;
            var value = parse(text);
            if (value is null)
                errors.Add(new(key, InvalidValue));
            return value;
        }
        decimal? Money(string key)
        {
            var value = Parse(key, t => decimal.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : (decimal?)null);
            if (value < 0)
                errors.Add(new(key, "Informe um valor igual ou maior que zero."));
            return value;
        }
        bool? Flag(string key) => Parse(key, t => bool.TryParse(t, out var b) ? b : (bool?)null);

        var name = Text(nameof(UpdateCompanyRequest.Name));
        if (name is { Length: 0 })
            errors.Add(new(nameof(UpdateCompanyRequest.Name), "Informe a razão social."));
        var cityId = Parse(nameof(UpdateCompanyRequest.CityId), t => Guid.TryParse(t, out var g) ? g : (Guid?)null);
        if (cityId is not null && s.FindCity(cityId) is null)
            errors.Add(new(nameof(UpdateCompanyRequest.CityId), "Cidade não encontrada."));
        var deliveryFee = Money(nameof(UpdateCompanyRequest.DeliveryFee));
        var minimumOrder = Money(nameof(UpdateCompanyRequest.MinimumOrderValue));
        var freeAbove = Money(nameof(UpdateCompanyRequest.FreeDeliveryMinimumValue));
        var minutes = Parse(nameof(UpdateCompanyRequest.EstimatedDeliveryTimeMinutes), t => int.TryParse(t, out var i) && i >= 0 ? i : (int?)null);
        var deliveryEnabled = Flag(nameof(UpdateCompanyRequest.IsDeliveryEnabled));
        var freeDelivery = Flag(nameof(UpdateCompanyRequest.UseFreeDeliveryAboveMinimum));
        var closed = Flag(nameof(UpdateCompanyRequest.Closed));
        List<PaymentMethod>? methods = null;
        if (form.TryGetValue(nameof(UpdateCompanyRequest.PayOnDeliveryMethods), out var methodNames))
        {
            methods = [];
            foreach (var m in methodNames)
            {
                if (Enum.TryParse<PaymentMethod>(m, ignoreCase: true, out var method) && Enum.IsDefined(method))
                    methods.Add(method);
                else
                    errors.Add(new(nameof(UpdateCompanyRequest.PayOnDeliveryMethods), InvalidValue));
            }
        }
        if (errors.Count > 0)
            throw new ValidationException(new ErrorResponse(
                "Confira os campos destacados.", ErrorRespondCode.BAD_REQUEST, errors));

        c.Name = name ?? c.Name;
        c.TradeName = Text(nameof(UpdateCompanyRequest.TradeName)) ?? c.TradeName;
        c.CGC = Text(nameof(UpdateCompanyRequest.CGC)) ?? c.CGC;
        c.Phone = Text(nameof(UpdateCompanyRequest.Phone)) ?? c.Phone;
        c.Email = Text(nameof(UpdateCompanyRequest.Email)) ?? c.Email;
        c.Instagram = Text(nameof(UpdateCompanyRequest.Instagram)) ?? c.Instagram;
        c.Facebook = Text(nameof(UpdateCompanyRequest.Facebook)) ?? c.Facebook;
        c.Address = Text(nameof(UpdateCompanyRequest.Address)) ?? c.Address;
        c.AddressNumber = Text(nameof(UpdateCompanyRequest.AddressNumber)) ?? c.AddressNumber;
        c.AddressDistrict = Text(nameof(UpdateCompanyRequest.AddressDistrict)) ?? c.AddressDistrict;
        c.AddressComplement = Text(nameof(UpdateCompanyRequest.AddressComplement)) ?? c.AddressComplement;
        c.ZipCode = Text(nameof(UpdateCompanyRequest.ZipCode)) ?? c.ZipCode;
        c.CityId = cityId ?? c.CityId;
        c.DeliveryFee = deliveryFee ?? c.DeliveryFee;
        c.MinimumOrderValue = minimumOrder ?? c.MinimumOrderValue;
        c.EstimatedDeliveryTimeMinutes = minutes ?? c.EstimatedDeliveryTimeMinutes;
        c.IsDeliveryEnabled = deliveryEnabled ?? c.IsDeliveryEnabled;
        c.UseFreeDeliveryAboveMinimum = freeDelivery ?? c.UseFreeDeliveryAboveMinimum;
        c.FreeDeliveryMinimumValue = freeAbove ?? c.FreeDeliveryMinimumValue;
        c.PayOnDeliveryMethods = methods ?? c.PayOnDeliveryMethods;
        c.Closed = closed ?? c.Closed;
    }
}
