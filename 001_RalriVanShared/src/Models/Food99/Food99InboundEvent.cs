namespace RalriVan.Shared.Models.Food99;

/// <summary>Evento bruto recebido da 99Food.</summary>
public record Food99InboundEvent(
    string Id,
    string Type,
    string OrderId,
    string AppShopId,
    string Raw,
    string? AppId = null);
