using RalriVan.Shared.Models.Item;

namespace RalriVan.Shared.Models.Menu;

/// <summary>
/// Item do pedido já enviado pelo cliente. Os campos Observation, UnitDiscount,
/// Confirmed, Prepared e SendToKitchen são opcionais e têm valores padrão.
/// </summary>
public record MenuOrderItemResponse(
    Guid Id,
    string Name,
    decimal Quantity,
    decimal Price,
    List<ItemResponse> Items,
    string? Observation = null,
    decimal UnitDiscount = 0m,
    bool Confirmed = true,
    bool Prepared = false,
    bool SendToKitchen = false
);
