/*
 * Client for the method-gateway link endpoints under /api/v1/methodgateway. Each call creates a
 * named HTTP client and exchanges JSON through the shared JsonConfiguration options. Listing POSTs
 * a paging filter to /search, returns null on a bad status and lets exceptions reach the caller.
 * Create, update and delete return an ApiResult. Their failures carry the message from
 * ExtractErrorDetailAsync, plus field errors when any are reported, and exceptions become failures
 * with a message for that operation. Updates go out as PATCH.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services;
using RalriVan.Services.MethodGateway.Interfaces;
using RalriVan.Shared.Models.MethodGateway;
using RalriVan.Utilities;

namespace RalriVan.Services.MethodGateway
{
    public class MethodGatewayService : BaseService, IMethodGatewayService
    {
        private readonly IHttpClientFactory _httpClientFactory;

        private const string BaseUrl = "/api/v1/methodgateway";

        public MethodGatewayService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// With the defaults, pageIndex 1 and pageSize 100, only that one page comes back. Any
        /// links beyond it need another call with a different pageIndex.
        /// </summary>
        public async Task<PaginationResult<MethodGatewayResponse>?> GetAllAsync(int pageIndex = 1, int pageSize = 100)
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            // An anonymous object works because only its two properties are serialized. Their JSON
            // names follow the naming policy in DefaultOptions.
            var filter = new { PageIndex = pageIndex, PageSize = pageSize };
            var content = new StringContent(JsonSerializer.Serialize(filter, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
            // The filter goes in the POST body, not in query parameters.
            var response = await client.PostAsync($"{BaseUrl}/search", content);

            // Null stands for any non-success status. Network and JSON errors are not caught here.
            if (!response.IsSuccessStatusCode)
                return null;

            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<PaginationResult<MethodGatewayResponse>>(json, JsonConfiguration.DefaultOptions);
        }

        public async Task<ApiResult<MethodGatewayResponse>> CreateAsync(CreateMethodGatewayRequest request)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                var content = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(BaseUrl, content);

                if (!response.IsSuccessStatusCode)
                {
                    // The field-level failure is chosen only when Fields has at least one entry.
                    // Null or empty Fields gives a plain Fail.
                    var detail = await ExtractErrorDetailAsync(response);
                    return detail.Fields != null && detail.Fields.Count > 0
                        ? ApiResult<MethodGatewayResponse>.FailWithFields(detail.Message, detail.Fields)
                        : ApiResult<MethodGatewayResponse>.Fail(detail.Message);
                }

                var json = await response.Content.ReadAsStringAsync();
                // A JSON null body leads to the retry message below. A malformed body throws, and
                // the catch reports it with the linking message.
                var result = JsonSerializer.Deserialize<MethodGatewayResponse>(json, JsonConfiguration.DefaultOptions);
                return result != null
                    ? ApiResult<MethodGatewayResponse>.Ok(result)
                    : ApiResult<MethodGatewayResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex)
            {
                return ApiResult<MethodGatewayResponse>.Fail($"Erro ao vincular método ao gateway. {ErrorText.Of(ex)}");
            }
        }

        public async Task<ApiResult<MethodGatewayResponse>> UpdateAsync(Guid id, UpdateMethodGatewayRequest request)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                var content = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
                // Sent as PATCH to the link's id. The reply is handled as in CreateAsync.
                var response = await client.PatchAsync($"{BaseUrl}/{id}", content);

                if (!response.IsSuccessStatusCode)
                {
                    var detail = await ExtractErrorDetailAsync(response);
                    return detail.Fields != null && detail.Fields.Count > 0
                        ? ApiResult<MethodGatewayResponse>.FailWithFields(detail.Message, detail.Fields)
                        : ApiResult<MethodGatewayResponse>.Fail(detail.Message);
                }

                var json = await response.Content.ReadAsStringAsync();
                var result = JsonSerializer.Deserialize<MethodGatewayResponse>(json, JsonConfiguration.DefaultOptions);
                return result != null
                    ? ApiResult<MethodGatewayResponse>.Ok(result)
                    : ApiResult<MethodGatewayResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex)
            {
                return ApiResult<MethodGatewayResponse>.Fail($"Erro ao atualizar vínculo. {ErrorText.Of(ex)}");
            }
        }

        public async Task<ApiResult<bool>> DeleteAsync(Guid id)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                var response = await client.DeleteAsync($"{BaseUrl}/{id}");

                // Success is checked first and returns true without reading the body. The failure
                // mapping below works the same as in the create and update calls.
                if (response.IsSuccessStatusCode)
                    return ApiResult<bool>.Ok(true);

                var detail = await ExtractErrorDetailAsync(response);
                return detail.Fields != null && detail.Fields.Count > 0
                    ? ApiResult<bool>.FailWithFields(detail.Message, detail.Fields)
                    : ApiResult<bool>.Fail(detail.Message);
            }
            catch (Exception ex)
            {
                // Exceptions from the request or from reading the error body come back as a failed
                // result.
                return ApiResult<bool>.Fail($"Erro ao excluir vínculo. {ErrorText.Of(ex)}");
            }
        }
    }
}
