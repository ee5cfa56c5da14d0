/*
 * Describes a stored payment method to gateway pairing, embedding the gateway's own response
 * record, with priority, active flag and timestamps.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Gateway;

namespace RalriVan.Shared.Models.MethodGateway;

public record MethodGatewayResponse(
    Guid Id,
    PaymentMethod Method,
    GatewayResponse Gateway,
    bool Active,
    int Priority,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt);
