using RalriVan.Models;
using RalriVan.Shared.Models.Product;
using Microsoft.AspNetCore.Components.Forms;

namespace RalriVan.Services.Product.Interfaces;

public interface IProductService
{
    /// <summary>
    /// Paged search; for the full catalog use ListAllAsync.
    /// </summary>
    Task<PaginationResult<ProductResponse>> SearchAsync(ProductFilterRequest filter);

    /// <summary>Todos os produtos, sem paginar.</summary>
    Task<List<ProductResponse>> ListAllAsync();
    /// <summary>
    /// The image file travels with the request data, so a product and its image are saved in one
    /// call.
    /// </summary>
    Task<ApiResult<ProductResponse>> CreateAsync(CreateProductRequest request, IBrowserFile imageFile);
    Task<ApiResult<ProductResponse>> UpdateAsync(Guid id, UpdateProductRequest request, IBrowserFile? imageFile = null);
    /// <summary>
    /// Result is true when the delete worked.
    /// </summary>
    Task<ApiResult<bool>> DeleteAsync(Guid id);
    /// <summary>
    /// Sale hours control when the product can be sold.
    /// </summary>
    Task<ApiResult<ProductResponse>> UpdateSaleHoursAsync(Guid id, UpdateSaleHoursRequest request);
    /// <summary>
    /// Turns the product into a pizza setup; RemovePizzaAsync undoes it.
    /// </summary>
    Task<ApiResult<ProductResponse>> SavePizzaAsync(Guid id, SavePizzaRequest request);

    /// <summary>Tira do produto o que <see cref="SavePizzaAsync"/> configurou.</summary>
    Task<ApiResult<ProductResponse>> RemovePizzaAsync(Guid id);

    /// <summary>Pausa ou retoma as vendas do produto.</summary>
    Task<ApiResult<ProductResponse>> PauseAsync(Guid id, bool paused);

    /// <summary>Marca ou desmarca o produto como destaque.</summary>
    Task<ApiResult<ProductResponse>> FeatureAsync(Guid id, bool featured);

    /// <summary>Marca ou desmarca o produto como sugestão.</summary>
    Task<ApiResult<ProductResponse>> SuggestAsync(Guid id, bool suggested);

    /// <summary>Aplica o reajuste de preços aos produtos do pedido.</summary>
    Task<ApiResult<List<ProductResponse>>> AdjustPricesAsync(AdjustPricesRequest request);
}
