/*
 * Query for a gateway list: page 1 of 10 items by default, with optional type, active-state and
 * search filters.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Gateway
{
    public record GatewayFilterRequest(
        int PageIndex = 1,
        int PageSize = 10,
        GatewayType? Type = null,
        bool? Active = null,
        string? SearchTerm = null
    );
}
