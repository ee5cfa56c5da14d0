/*
 * Maps promotion operations onto the /api/v1/promotion routes, handing each request to
 * SearchJsonAsync, GetJsonAsync, SendJsonAsync or DeleteJsonAsync. Create posts to the root path,
 * while update (PUT) and delete target the promotion's id route.
 */
using RalriVan.Models;
using RalriVan.Services.Promotion.Interfaces;
using RalriVan.Shared.Models.Promotion;

namespace RalriVan.Services.Promotion
{
    public class PromotionService : BaseService, IPromotionService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private const string BaseUrl = "/api/v1/promotion";

        public PromotionService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Calls CreateClient again every time it is read, so each operation gets a new HttpClient
        /// instance rather than a stored one.
        /// </summary>
        private HttpClient Client => _httpClientFactory.CreateClient(ClientName);

        public Task<PaginationResult<PromotionResponse>?> SearchAsync(PromotionFilterRequest filter) =>
            SearchJsonAsync<PromotionResponse>(Client, $"{BaseUrl}/search", filter);

        public Task<List<PromotionResponse>?> GetActiveAsync() =>
            GetJsonAsync<List<PromotionResponse>>(Client, $"{BaseUrl}/active");

        public Task<ApiResult<PromotionResponse>> CreateAsync(CreatePromotionRequest request) =>
            SendJsonAsync<PromotionResponse>(Client, HttpMethod.Post, BaseUrl, request, "Erro ao criar promoção.");

        public Task<ApiResult<PromotionResponse>> UpdateAsync(Guid id, UpdatePromotionRequest request) =>
            SendJsonAsync<PromotionResponse>(Client, HttpMethod.Put, $"{BaseUrl}/{id}", request, "Erro ao atualizar promoção.");

        public Task<ApiResult<bool>> DeleteAsync(Guid id) =>
            DeleteJsonAsync(Client, $"{BaseUrl}/{id}", "Erro ao excluir promoção.");
    }
}
