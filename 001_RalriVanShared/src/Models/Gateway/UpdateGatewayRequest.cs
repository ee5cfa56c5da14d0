/*
 * Gateway update values; every field, the configuration map included, is optional and defaults to
 * null.
 */
namespace RalriVan.Shared.Models.Gateway
{
    public record UpdateGatewayRequest(
        string? Name = null,
        string? Description = null,
        bool? Active = null,
        bool? AvailableOnline = null,
        bool? AvailableOnPos = null,
        Dictionary<string, string>? Configurations = null);
}
