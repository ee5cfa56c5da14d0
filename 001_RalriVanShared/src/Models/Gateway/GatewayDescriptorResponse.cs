/*
 * Describes a gateway type by name with its configuration fields, each giving a key, a label and
 * flags for required and secret values.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Gateway;

public class GatewayConfigField
{
    public string Key { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public bool Required { get; set; }
    public bool Secret { get; set; }
    public string? Placeholder { get; set; }
    public string? Description { get; set; }
}

public record GatewayDescriptorResponse(
    GatewayType Type,
    string Name,
    List<GatewayConfigField> Fields);
