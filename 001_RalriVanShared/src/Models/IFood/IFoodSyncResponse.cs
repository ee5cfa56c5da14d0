using System.Collections.Generic;

namespace RalriVan.Shared.Models.IFood;

/// <summary>Resultado simplificado de um push de catálogo.</summary>
public record IFoodSyncResponse(
    int Categories,
    int Products,
    int Failures,
    List<IFoodSyncFailureResponse> FailedItems,
    int Retired = 0
);
