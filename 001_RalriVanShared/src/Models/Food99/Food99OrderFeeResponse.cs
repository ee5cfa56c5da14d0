using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Food99;

/// <summary>Taxa cobrada num pedido da 99Food.</summary>
public record Food99OrderFeeResponse(Food99FeeType Type, decimal Value);
