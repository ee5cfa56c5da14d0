/*
 * Gateway data sent back to clients, including availability flags, timestamps and optional
 * configuration keys and values.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Gateway
{
    public record GatewayResponse(
        Guid Id,
        GatewayType Type,
        string Name,
        string? Description,
        bool Active,
        bool AvailableOnline,
        bool AvailableOnPos,
        DateTimeOffset CreatedAt,
        DateTimeOffset? UpdatedAt,
        List<string>? ConfigurationKeys = null,
        Dictionary<string, string>? Configurations = null)
    {
        /// <summary>
        /// Only the InfinitePay type counts as a link; every other type gives false.
        /// </summary>
        public bool IsLink => Type == GatewayType.InfinitePay;
    }
}
