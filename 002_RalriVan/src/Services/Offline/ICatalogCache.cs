using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Neighborhood;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.Promotion;
using RalriVan.Shared.Models.Table;

namespace RalriVan.Services.Offline;

/// <summary>
/// Cache local do catálogo (produtos, bairros, mesas, empresa e promoções).
/// </summary>
public interface ICatalogCache
{
    /// <summary>
    /// Versão do catálogo em cache.
    /// </summary>
    long Version { get; }

    /// <summary>
    /// Recarrega o catálogo do servidor.
    /// </summary>
    Task RefreshAsync();

    /// <summary>
    /// Readers get cached data; RefreshAsync reloads it from the server.
    /// </summary>
    Task<List<ProductResponse>> GetProductsAsync();
    Task<List<NeighborhoodResponse>> GetNeighborhoodsAsync();

    /// <summary>Mesas do estabelecimento.</summary>
    Task<List<TableResponse>> GetTablesAsync();
    /// <summary>
    /// Null when no company is cached.
    /// </summary>
    Task<CompanyResponse?> GetCompanyAsync();

    /// <summary>Promoções da loja.</summary>
    Task<List<PromotionResponse>> GetPromotionsAsync();

}
