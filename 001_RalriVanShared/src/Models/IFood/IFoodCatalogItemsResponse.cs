using System.Collections.Generic;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.IFood;

/// <summary>Estado de um item iFood em um contexto de venda específico.</summary>
public record IFoodContextStateResponse(
    IFoodSalesChannel Channel,
    decimal? Price,
    bool Available
);

/// <summary>Item do catálogo iFood com seu estado atual.</summary>
public record IFoodCatalogItemResponse(
    string Name,
    bool InPdv,
    List<IFoodContextStateResponse> Contexts
);

/// <summary>Item presente no PDV que não pode ser vendido no iFood e o motivo.</summary>
public record IFoodUnsellableItemResponse(string Name, List<string> Reasons);

/// <summary>
/// Lista completa: itens do iFood + itens do PDV que não chegaram lá.
/// </summary>
public record IFoodCatalogItemsResponse(
    List<IFoodCatalogItemResponse> Items,
    List<IFoodUnsellableItemResponse> Unsellable
);
