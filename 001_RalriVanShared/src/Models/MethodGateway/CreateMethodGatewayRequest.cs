/*
 * Pairs a payment method with a gateway, defaulting to active with priority 1.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.MethodGateway;

public record CreateMethodGatewayRequest(
    PaymentMethod Method,
    Guid GatewayId,
    bool Active = true,
    int Priority = 1);
