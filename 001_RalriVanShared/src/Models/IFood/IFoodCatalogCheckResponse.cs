using System.Collections.Generic;

namespace RalriVan.Shared.Models.IFood;

/// <summary>
/// Compara os itens publicados no iFood com os itens sincronizados no PDV.
/// </summary>
public record IFoodCatalogCheckResponse(
    int InIFood,
    int SyncedInPdv,
    List<string> MissingInIFood,
    List<string> OnlyInIFood
);
