/*
 * Client for the neighborhood endpoints under /api/v1/neighborhood. Each call creates a named HTTP
 * client and uses the shared JsonConfiguration options. GetAllAsync GETs the full list from /all.
 * SearchAsync POSTs a caller-built filter to /search and gets back a page. Both read calls return
 * null on a non-success status and do not catch exceptions. Create (POST), update (PUT) and delete
 * return an ApiResult, turning error replies and exceptions into failure messages.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services;
using RalriVan.Services.Neighborhood.Interfaces;
using RalriVan.Shared.Models.Neighborhood;
using RalriVan.Utilities;

namespace RalriVan.Services.Neighborhood
{
    public class NeighborhoodService : BaseService, INeighborhoodService
    {
        /// <summary>
        /// Only the factory is kept, so each call works with its own client and no request state is
        /// shared between calls.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;

        private const string BaseUrl = "/api/v1/neighborhood";

        public NeighborhoodService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task<List<NeighborhoodResponse>?> GetAllAsync()
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            // One GET returns every neighborhood, with no paging.
            var response = await client.GetAsync($"{BaseUrl}/all");

            // A failed status and a JSON null body both reach the caller as null.
            if (!response.IsSuccessStatusCode)
                return null;

            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<List<NeighborhoodResponse>>(json, JsonConfiguration.DefaultOptions);
        }

        public async Task<PaginationResult<NeighborhoodResponse>?> SearchAsync(NeighborhoodFilterRequest filter)
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            // The filter is serialized exactly as the caller built it. No paging or filter value
            // is checked here before sending.
            var content = new StringContent(JsonSerializer.Serialize(filter, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
            var response = await client.PostAsync($"{BaseUrl}/search", content);

            if (!response.IsSuccessStatusCode)
                return null;

            var json = await response.Content.ReadAsStringAsync();
            // The reply is read as a PaginationResult page, unlike the plain list from
            // GetAllAsync.
            return JsonSerializer.Deserialize<PaginationResult<NeighborhoodResponse>>(json, JsonConfiguration.DefaultOptions);
        }

        public async Task<ApiResult<NeighborhoodResponse>> CreateAsync(CreateNeighborhoodRequest request)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                var content = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(BaseUrl, content);

                if (!response.IsSuccessStatusCode)
                {
                    // FailWithFields is used only when at least one field error is reported.
                    // Otherwise a plain Fail with just the message is returned.
                    var detail = await ExtractErrorDetailAsync(response);
                    return detail.Fields != null && detail.Fields.Count > 0
                        ? ApiResult<NeighborhoodResponse>.FailWithFields(detail.Message, detail.Fields)
                        : ApiResult<NeighborhoodResponse>.Fail(detail.Message);
                }

                var json = await response.Content.ReadAsStringAsync();
                // A JSON null body gives the retry message below. An empty or malformed body
                // throws JsonException, which the catch turns into the create failure.
                var result = JsonSerializer.Deserialize<NeighborhoodResponse>(json, JsonConfiguration.DefaultOptions);
                return result != null
                    ? ApiResult<NeighborhoodResponse>.Ok(result)
                    : ApiResult<NeighborhoodResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex)
            {
                // Any exception in building, sending or reading is returned as a failure instead
                // of being rethrown.
                return ApiResult<NeighborhoodResponse>.Fail($"Erro ao criar bairro. {ErrorText.Of(ex)}");
            }
        }

        public async Task<ApiResult<NeighborhoodResponse>> UpdateAsync(Guid id, UpdateNeighborhoodRequest request)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                var content = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
                // PUT to the neighborhood's id. The reply handling matches CreateAsync.
                var response = await client.PutAsync($"{BaseUrl}/{id}", content);

                if (!response.IsSuccessStatusCode)
                {
                    var detail = await ExtractErrorDetailAsync(response);
                    return detail.Fields != null && detail.Fields.Count > 0
                        ? ApiResult<NeighborhoodResponse>.FailWithFields(detail.Message, detail.Fields)
                        : ApiResult<NeighborhoodResponse>.Fail(detail.Message);
                }

                var json = await response.Content.ReadAsStringAsync();
                var result = JsonSerializer.Deserialize<NeighborhoodResponse>(json, JsonConfiguration.DefaultOptions);
                return result != null
                    ? ApiResult<NeighborhoodResponse>.Ok(result)
                    : ApiResult<NeighborhoodResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex)
            {
                // Exceptions during the update come back with the update prefix, so the caller can
                // tell which operation failed.
                return ApiResult<NeighborhoodResponse>.Fail($"Erro ao atualizar bairro. {ErrorText.Of(ex)}");
            }
        }

        public async Task<ApiResult<bool>> DeleteAsync(Guid id)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                var response = await client.DeleteAsync($"{BaseUrl}/{id}");

                if (!response.IsSuccessStatusCode)
                {
                    // Error replies on delete go through the same field-aware mapping as create
                    // and update.
                    var detail = await ExtractErrorDetailAsync(response);
                    return detail.Fields != null && detail.Fields.Count > 0
                        ? ApiResult<bool>.FailWithFields(detail.Message, detail.Fields)
                        : ApiResult<bool>.Fail(detail.Message);
                }

                // Any success status counts, and the body is not read.
                return ApiResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                return ApiResult<bool>.Fail($"Erro ao excluir bairro. {ErrorText.Of(ex)}");
            }
        }
    }
}
