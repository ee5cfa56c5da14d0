// Stand-in for the backend API, written for RalriVan: a payment gateway account, the link of a
// payment method to one, and the Mercado Pago account link.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Gateway;
using RalriVan.Shared.Models.MethodGateway;

namespace DegustApi.Store;

/// <summary>
/// Configurations keep every value the app sent under the descriptor's keys; the response echoes
/// only the ones that are not secret, and names all stored keys in ConfigurationKeys.
/// </summary>
public sealed class GatewayRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public GatewayType Type { get; init; }
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public bool Active { get; set; } = true;
    public bool AvailableOnline { get; set; }
    public bool AvailableOnPos { get; set; }
    public Dictionary<string, string> Configurations { get; } = [];
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    public GatewayResponse ToResponse(GatewayDescriptorResponse? descriptor) => new(
        Id, Type, Name, Description, Active, AvailableOnline, AvailableOnPos, CreatedAt, UpdatedAt,
        [.. Configurations.Keys],
        Configurations
            .Where(c => descriptor?.Fields.FirstOrDefault(f => f.Key == c.Key) is not { Secret: true })
            .ToDictionary(c => c.Key, c => c.Value));
}

/// <summary>Orders of one method go to its active links, the lowest Priority first.</summary>
public sealed class MethodGatewayRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public PaymentMethod Method { get; init; }
    public Guid GatewayId { get; init; }
    public bool Active { get; set; } = true;
    public int Priority { get; set; } = 1;
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    public MethodGatewayResponse ToResponse(GatewayResponse gateway) =>
        new(Id, Method, gateway, Active, Priority, CreatedAt, UpdatedAt);
}

/// <summary>
/// The store's Mercado Pago account. State is the random value the connect link carries; Mercado
/// Pago's answer (played by POST /stub/mercadopago/connect) must bring it back.
/// </summary>
public sealed class MercadoPagoLink
{
    public string State { get; set; } = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16));
    public bool Connected { get; set; }
    public string? UserId { get; set; }
    public DateTimeOffset? ExpiresAt { get; set; }
}
