/*
 * Keeps a local snapshot of products, neighborhoods, tables, promotions and company data.
 * RefreshAsync fetches each set through the service interfaces and writes it as JSON under a fixed
 * key in the local store. The Get methods only read and deserialize what was last written, so
 * readers never touch the network. The refresh gate, the version counter and the pending flag are
 * static, so all instances share one running refresh and one version number. A caller can compare
 * Version before and after to learn whether a refresh has completed.
 */
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Neighborhood.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Promotion.Interfaces;
using RalriVan.Services.Table.Interfaces;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Neighborhood;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.Promotion;
using RalriVan.Shared.Models.Table;
using RalriVan.Utilities;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace RalriVan.Services.Offline
{
    /// <summary>
    /// Cache das tabelas usadas para criar pedidos offline (produtos, bairros,
    /// mesas, empresa e promoções ativas), persistido no SQLite via <see cref="ILocalStore"/>.
    /// </summary>
    public class CatalogCache : ICatalogCache
    {
        /// <summary>
        /// Lets one refresh run at a time across all instances; a caller that finds it taken does
        /// not wait.
        /// </summary>
        private static readonly SemaphoreSlim _refreshGate = new(1, 1);
        private readonly IProductService _products;
        private readonly INeighborhoodService _neighborhoods;
        private readonly ITableService _tables;
        private readonly ICompanyService _company;
        private readonly IPromotionService _promotions;
        private readonly ILocalStore _store;
        private readonly ILogger<CatalogCache> _logger;

        /// <summary>
        /// Each Get method reads the same key that RefreshAsync writes, so renaming one key breaks
        /// that pairing.
        /// </summary>
        private const string KProducts = "products";
        private const string KNeighborhoods = "neighborhoods";
        private const string KTables = "tables";
        private const string KCompany = "company";
        private const string KPromotions = "promotions";

        /// <summary>
        /// Incremented once per refresh that reaches its end without an exception, and read through
        /// Interlocked so the 64-bit read is atomic.
        /// </summary>
        private static long _version;
        /// <summary>
        /// Set to 1 when a refresh is requested while another one is running, and 0 otherwise.
        /// </summary>
        private static int _refreshPending;

        public CatalogCache(
            IProductService products,
            INeighborhoodService neighborhoods,
            ITableService tables,
            ICompanyService company,
            IPromotionService promotions,
            ILocalStore store,
            ILogger<CatalogCache> logger)
        {
            _products = products;
            _neighborhoods = neighborhoods;
            _tables = tables;
            _company = company;
            _promotions = promotions;
            _store = store;
            _logger = logger;
        }

        /// <inheritdoc />
        public long Version => Interlocked.Read(ref _version);

        /// <inheritdoc />
        // Best-effort: falhas são registradas e o cache anterior é mantido.
        public async Task RefreshAsync()
        {
            // WaitAsync(0) returns false at once if the gate is held, so the request is only
            // recorded and the running refresh repeats when it ends; for example, three calls
            // during one refresh produce a single extra run, not three.
            if (!await _refreshGate.WaitAsync(0))
            {
                Interlocked.Exchange(ref _refreshPending, 1);
                return;
            }

            try
            {
                var products = await _products.ListAllAsync();
                // A null or empty product list is not written, so the previous snapshot stays;
                // tables follow the same rule below.
                if (products is { Count: > 0 })
                {
                    await _store.SaveCatalogAsync(KProducts, Serialize(products));
                }

                var neighborhoods = await _neighborhoods.GetAllAsync();
                // Unlike products, an empty neighborhood list is written here, and only null keeps
                // the old data; promotions work the same way.
                await SaveOrWarnAsync(KNeighborhoods, neighborhoods);

                var tables = await _tables.ListAllAsync();
                if (tables is { Count: > 0 })
                {
                    await _store.SaveCatalogAsync(KTables, Serialize(tables));
                }

                var promotions = await _promotions.GetActiveAsync();
                await SaveOrWarnAsync(KPromotions, promotions);

                var company = await _company.GetCompanyAsync();
                if (company is not null)
                {
                    await _store.SaveCatalogAsync(KCompany, JsonSerializer.Serialize(company, JsonConfiguration.DefaultOptions));
                }

                // Reached only when no step threw, even if some sets were skipped; an exception
                // skips the remaining steps but leaves the sets already saved in place.
                Interlocked.Increment(ref _version);
                _logger.LogInformation("[CatalogCache] Catálogo atualizado no cache local.");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[CatalogCache] Falha ao atualizar o cache do catálogo.");
            }
            finally
            {
                _refreshGate.Release();
            }

            // Reading and clearing the flag in one exchange means a request recorded during this
            // run causes exactly one follow-up, which starts after the gate is released so it can
            // take it.
            if (Interlocked.Exchange(ref _refreshPending, 0) == 1)
            {
                await RefreshAsync();
            }
        }

        /// <inheritdoc />
        public Task<List<ProductResponse>> GetProductsAsync() => LoadAsync<ProductResponse>(KProducts);

        /// <inheritdoc />
        public Task<List<NeighborhoodResponse>> GetNeighborhoodsAsync() => LoadAsync<NeighborhoodResponse>(KNeighborhoods);

        /// <inheritdoc />
        public Task<List<TableResponse>> GetTablesAsync() => LoadAsync<TableResponse>(KTables);

        /// <inheritdoc />
        public Task<List<PromotionResponse>> GetPromotionsAsync() => LoadAsync<PromotionResponse>(KPromotions);

        /// <inheritdoc />
        public async Task<CompanyResponse?> GetCompanyAsync()
        {
            var json = await _store.GetCatalogAsync(KCompany);
            // Missing data and malformed JSON both return null, and only JsonException is caught
            // here.
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                return JsonSerializer.Deserialize<CompanyResponse>(json, JsonConfiguration.DefaultOptions);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private async Task<List<T>> LoadAsync<T>(string kind)
        {
            var json = await _store.GetCatalogAsync(kind);
            // Missing or blank data yields an empty list, never null.
            if (string.IsNullOrWhiteSpace(json))
            {
                return [];
            }

            try
            {
                // A JSON null or any deserialization failure also gives an empty list, so callers
                // cannot tell a cache that was never filled from an unreadable one.
                return JsonSerializer.Deserialize<List<T>>(json, JsonConfiguration.DefaultOptions) ?? [];
            }
            catch
            {
                return [];
            }
        }

        /// <summary>
        /// Persiste um item do catálogo, mas NÃO sobrescreve o cache quando o download
        /// falhou (<c>data == null</c>): o snapshot antigo é preferível a esvaziar.
        /// </summary>
        private async Task SaveOrWarnAsync<T>(string kind, List<T>? data)
        {
            if (data is null)
            {
                _logger.LogWarning("[CatalogCache] Não foi possível baixar '{Kind}'; mantido o cache anterior.", kind);
                return;
            }

            await _store.SaveCatalogAsync(kind, Serialize(data));
        }

        /// <summary>
        /// Uses the same options as the readers so the JSON written here deserializes back to the
        /// same shape.
        /// </summary>
        private static string Serialize<T>(List<T> data) => JsonSerializer.Serialize(data, JsonConfiguration.DefaultOptions);
    }
}
