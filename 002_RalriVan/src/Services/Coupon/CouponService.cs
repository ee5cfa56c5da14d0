/*
 * Maps coupon search, create, update and delete onto the /api/v1/coupon endpoints by delegating to
 * the shared BaseService helpers. Each operation obtains its HttpClient from the factory under
 * BaseService's ClientName. Each operation except search also passes a Portuguese error message
 * for the helper to use on failure.
 */
using System.Net.Http.Json;
using RalriVan.Models;
using RalriVan.Services.Coupon.Interfaces;
using RalriVan.Shared.Models.Coupon;

namespace RalriVan.Services.Coupon
{
    /// <summary>
    /// Serviço tipado de cupons.
    /// </summary>
    public class CouponService : BaseService, ICouponService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// This is a relative path. Search appends /search to it, and update and delete append
        /// /{id}.
        /// </summary>
        private const string BaseUrl = "/api/v1/coupon";

        public CouponService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Every access asks the factory for a new client by name, so no client instance is held
        /// between calls.
        /// </summary>
        private HttpClient Client => _httpClientFactory.CreateClient(ClientName);

        /// <inheritdoc />
        public Task<PaginationResult<CouponResponse>?> SearchAsync(CouponFilterRequest filter)
            => SearchJsonAsync<CouponResponse>(Client, $"{BaseUrl}/search", filter);

        /// <inheritdoc />
        public Task<ApiResult<CouponResponse>> CreateAsync(CreateCouponRequest request)
            => SendJsonAsync<CouponResponse>(Client, HttpMethod.Post, BaseUrl, request, "Erro ao criar cupom.");

        /// <inheritdoc />
        public Task<ApiResult<CouponResponse>> UpdateAsync(Guid id, UpdateCouponRequest request)
            => SendJsonAsync<CouponResponse>(Client, HttpMethod.Put, $"{BaseUrl}/{id}", request, "Erro ao atualizar cupom.");

        /// <inheritdoc />
        public Task<ApiResult<bool>> DeleteAsync(Guid id)
            => DeleteJsonAsync(Client, $"{BaseUrl}/{id}", "Erro ao excluir cupom.");
    }
}
