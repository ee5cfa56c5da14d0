/*
 * Holds paging values, defaulting to index 1 and size 10, plus optional method, gateway and active
 * filters.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.MethodGateway;

public record MethodGatewayFilterRequest(
    int PageIndex = 1,
    int PageSize = 10,
    PaymentMethod? Method = null,
    Guid? GatewayId = null,
    bool? Active = null);
