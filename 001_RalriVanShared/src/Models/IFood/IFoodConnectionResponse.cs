using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.IFood;

/// <summary>Estado de conexão com o iFood.</summary>
public record IFoodConnectionResponse(string? MerchantId, IFoodConnectionStatus Status);
