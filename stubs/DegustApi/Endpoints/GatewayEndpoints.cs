// Stand-in for the backend API, written for RalriVan: /api/v1/gateway (payment gateway accounts
// and the Mercado Pago link) and POST /stub/mercadopago/connect.
using DegustApi.Errors;
using DegustApi.Settings;
using DegustApi.Store;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Models.Gateway;

namespace DegustApi.Endpoints;

/// <summary>
/// Keeps the accounts the payments page saves; no gateway is called. A gateway is deleted only
/// when no active method link uses it (its inactive links go with it). Mercado Pago stays
/// "not connected" until Mercado Pago's answer to the connect link, played by
/// POST /stub/mercadopago/connect with the link's state, stores the account's token in the Mercado
/// Pago gateway (made when there is none).
/// </summary>
public static class GatewayEndpoints
{
    /// <summary>What each provider needs to charge for the store, by GatewayType.</summary>
    public static readonly IReadOnlyList<GatewayDescriptorResponse> Available =
    [
        new(GatewayType.MercadoPago, "Mercado Pago",
        [
            new() { Key = "AccessToken", Label = "Access token", Required = true, Secret = true, Placeholder = "APP_USR-...", Description = "Em Suas integrações › Credenciais de produção, no Mercado Pago." },
            new() { Key = "PublicKey", Label = "Public key", Placeholder = "APP_USR-..." },
        ]),
        new(GatewayType.SumUp, "SumUp",
        [
            new() { Key = "ApiKey", Label = "Chave de API", Required = true, Secret = true, Placeholder = "sup_sk_..." },
            new() { Key = "MerchantCode", Label = "Código do comerciante", Required = true, Placeholder = "MXXXXXXX" },
        ]),
        new(GatewayType.InfinitePay, "InfinitePay",
        [
            new() { Key = "Handle", Label = "InfiniteTag", Required = true, Placeholder = "sualoja", Description = "O nome da conta, sem o $." },
        ]),
    ];

    public static GatewayDescriptorResponse? DescriptorOf(GatewayType type) => Available.FirstOrDefault(d => d.Type == type);

    public static IEndpointRouteBuilder MapGatewayEndpoints(this IEndpointRouteBuilder app)
    {
        var stub = app.MapStubEndpoints();
        var gateway = app.MapGroup("/api/v1/gateway");

        gateway.MapGet("/available", () => Available);

        gateway.MapPost("/search", (GatewayFilterRequest filter, DataStore store) => store.Read(s =>
            Paging.Page(s.Gateways
                .Where(g => filter.Type is null || g.Type == filter.Type)
                .Where(g => filter.Active is null || g.Active == filter.Active)
                .Where(g => string.IsNullOrWhiteSpace(filter.SearchTerm) || g.Name.Contains(filter.SearchTerm.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(g => g.CreatedAt)
                .Select(g => g.ToResponse(DescriptorOf(g.Type))), filter.PageIndex, filter.PageSize)));

        gateway.MapPost("", (CreateGatewayRequest request, DataStore store, TimeProvider clock) =>
        {
            var descriptor = DescriptorOf(request.Type);
            if (descriptor is null)
                return ApiErrors.BadRequest("Escolha um gateway da lista.", new ErrorDetail("Type", "Valor inválido."));
            var configurations = Filled(request.Configurations);
            if (Invalid(request.Name, request.Description, descriptor, configurations, []) is { } invalid)
                return invalid;
            return Results.Ok(store.Write(s =>
            {
                var record = new GatewayRecord
                {
                    Type = request.Type,
                    Name = request.Name.Trim(),
                    Description = request.Description?.Trim(),
                    Active = request.Active,
                    AvailableOnline = request.AvailableOnline,
                    AvailableOnPos = request.AvailableOnPos,
                    CreatedAt = clock.GetUtcNow(),
                };
                foreach (var (key, value) in configurations)
                    record.Configurations[key] = value;
                s.Gateways.Add(record);
                return record.ToResponse(descriptor);
            }));
        });

        gateway.MapPatch("/{id:guid}", (Guid id, UpdateGatewayRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var record = s.Gateways.FirstOrDefault(g => g.Id == id) ?? throw GatewayException.ThrowNotFound();
            var descriptor = DescriptorOf(record.Type)!;
            var configurations = Filled(request.Configurations);
            if (Invalid(request.Name ?? record.Name, request.Description, descriptor, configurations, record.Configurations) is { } invalid)
                return invalid;
            if (request.Name is not null) record.Name = request.Name.Trim();
            if (request.Description is not null) record.Description = request.Description.Trim();
            if (request.Active is { } active) record.Active = active;
            if (request.AvailableOnline is { } online) record.AvailableOnline = online;
            if (request.AvailableOnPos is { } pos) record.AvailableOnPos = pos;
            foreach (var (key, value) in configurations)
                record.Configurations[key] = value;
            record.UpdatedAt = clock.GetUtcNow();
            return Results.Ok(record.ToResponse(descriptor));
        }));

        gateway.MapDelete("/{id:guid}", (Guid id, DataStore store) =>
        {
            store.Write(s =>
            {
                var record = s.Gateways.FirstOrDefault(g => g.Id == id) ?? throw GatewayException.ThrowNotFound();
                if (s.MethodGateways.Any(l => l.GatewayId == id && l.Active))
                    throw GatewayException.ThrowHasActiveMethods();
                s.MethodGateways.RemoveAll(l => l.GatewayId == id);
                s.Gateways.Remove(record);
            });
            return Results.NoContent();
        });

        gateway.MapGet("/mercadopago/connection", (DataStore store, IConfiguration configuration) =>
        {
            var settings = configuration.GetSection(MercadoPagoSettings.Section).Get<MercadoPagoSettings>() ?? new();
            return store.Read(s => new MercadoPagoConnectionResponse(s.MercadoPago.Connected, ConnectUrl(settings, s.MercadoPago.State)));
        });

        // Mercado Pago's real redirect brings back an authorization code that must be exchanged
        // for the access token. This stub takes the token, public key, user id and expiry straight
        // from the request body, and only checks the state.
        stub.MapPost("/mercadopago/connect", (MercadoPagoConnectStub request, DataStore store, TimeProvider clock) =>
        {
            if (string.IsNullOrWhiteSpace(request.AccessToken))
                throw GatewayException.ThrowMissingMercadoPagoToken();
            var now = clock.GetUtcNow();
            return store.Write(s =>
            {
                if (request.State != s.MercadoPago.State)
                    throw GatewayException.ThrowInvalidIntegrationKey();
                s.MercadoPago.Connected = true;
                s.MercadoPago.UserId = request.UserId;
                s.MercadoPago.ExpiresAt = request.ExpiresAt;
                var record = s.Gateways.FirstOrDefault(g => g.Type == GatewayType.MercadoPago);
                if (record is null)
                {
                    record = new GatewayRecord { Type = GatewayType.MercadoPago, Name = DescriptorOf(GatewayType.MercadoPago)!.Name, CreatedAt = now };
                    s.Gateways.Add(record);
                }
                else
                {
                    record.UpdatedAt = now;
                }
                record.Configurations["AccessToken"] = request.AccessToken.Trim();
                if (!string.IsNullOrWhiteSpace(request.PublicKey))
                    record.Configurations["PublicKey"] = request.PublicKey.Trim();
                return new MercadoPagoConnectionResponse(true, null);
            });
        });

        return app;
    }

    /// <summary>What Mercado Pago sends back once the store authorizes the link: the link's state and the account.</summary>
    public sealed record MercadoPagoConnectStub(string? State, string? AccessToken, string? PublicKey = null, string? UserId = null, DateTimeOffset? ExpiresAt = null);

    private static string? ConnectUrl(MercadoPagoSettings settings, string state)
    {
        if (string.IsNullOrWhiteSpace(settings.AuthorizationUrl))
            return null;
        var query = "response_type=code&platform_id=mp&state=" + Uri.EscapeDataString(state);
        if (!string.IsNullOrWhiteSpace(settings.ClientId))
            query = "client_id=" + Uri.EscapeDataString(settings.ClientId.Trim()) + "&" + query;
        return settings.AuthorizationUrl.TrimEnd('?') + "?" + query;
    }

    /// <summary>Blank values are not kept: a blank secret on edit keeps the stored one.</summary>
    private static Dictionary<string, string> Filled(Dictionary<string, string>? configurations) =>
        (configurations ?? []).Where(c => !string.IsNullOrWhiteSpace(c.Value)).ToDictionary(c => c.Key, c => c.Value.Trim());

    private static IResult? Invalid(string? name, string? description, GatewayDescriptorResponse descriptor,
        Dictionary<string, string> sent, Dictionary<string, string> stored)
    {
        List<ErrorDetail> errors = [];
        if (string.IsNullOrWhiteSpace(name))
            errors.Add(new("Name", "O nome do gateway é obrigatório."));
        else if (name.Trim().Length > 200)
            errors.Add(new("Name", "O nome não pode ultrapassar 200 caracteres."));
        if (description?.Trim().Length > 500)
            errors.Add(new("Description", "A descrição não pode ultrapassar 500 caracteres."));
        foreach (var field in descriptor.Fields.Where(f => f.Required && !sent.ContainsKey(f.Key) && !stored.ContainsKey(f.Key)))
            errors.Add(new(field.Key, $"O campo \"{field.Label}\" é obrigatório."));
        foreach (var key in sent.Keys.Where(k => descriptor.Fields.All(f => f.Key != k)))
            errors.Add(new(key, "Valor inválido."));
        return errors.Count == 0 ? null : ApiErrors.BadRequest(errors[0].Message, [.. errors]);
    }
}
