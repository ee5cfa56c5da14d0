/*
 * Wraps the server's gateway endpoints for the client. Each method creates a named HttpClient from
 * the factory, sends one request and turns the JSON reply into a model with the shared serializer
 * options. The read calls for available descriptors, paged search and the Mercado Pago connection
 * return null on a non-success status. Create, update and delete return an ApiResult whose failure
 * message comes from the server's error body, keeping per-field errors when there are any. Apart
 * from the factory and the client name, nothing is shared between calls, so they can be made in
 * any order.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.Gateway.Interfaces;
using RalriVan.Shared.Models.Gateway;

namespace RalriVan.Services.Gateway;

public class GatewayService : BaseService, IGatewayService
{
    /// <summary>
    /// A new client is created from this factory on every call under the named configuration
    /// ClientName, which must supply the base address that the relative paths below are appended
    /// to.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    private const string BaseUrl = "/api/v1/gateway";

    public GatewayService(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<List<GatewayDescriptorResponse>?> GetAvailableAsync()
    {
        var httpClient = _httpClientFactory.CreateClient(ClientName);
        var response = await httpClient.GetAsync($"{BaseUrl}/available");
        // On a non-success status the error body is ignored and the result is null. These read
        // methods have no try/catch, so a transport or JSON exception reaches the caller.
        if (!response.IsSuccessStatusCode) return null;
        var json = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<List<GatewayDescriptorResponse>>(json, Utilities.JsonConfiguration.DefaultOptions);
    }

    /// <summary>
    /// Listing uses POST to /search with the paging in the body rather than a query string. A call
    /// with no arguments asks for page 1 with up to 100 items.
    /// </summary>
    public async Task<PaginationResult<GatewayResponse>?> GetAllAsync(int pageIndex = 1, int pageSize = 100)
    {
        var httpClient = _httpClientFactory.CreateClient(ClientName);
        var request = new { PageIndex = pageIndex, PageSize = pageSize };
        var content = new StringContent(JsonSerializer.Serialize(request, Utilities.JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
        var response = await httpClient.PostAsync($"{BaseUrl}/search", content);
        if (!response.IsSuccessStatusCode) return null;
        var json = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<PaginationResult<GatewayResponse>>(json, Utilities.JsonConfiguration.DefaultOptions);
    }

    public async Task<ApiResult<GatewayResponse>> CreateAsync(CreateGatewayRequest request)
    {
        try
        {
            var httpClient = _httpClientFactory.CreateClient(ClientName);
            var content = new StringContent(JsonSerializer.Serialize(request, Utilities.JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
            var response = await httpClient.PostAsync(BaseUrl, content);
            if (!response.IsSuccessStatusCode)
            {
                // When the error body yields one or more field errors, they are kept with
                // FailWithFields so each field can be reported. A null or empty field map falls
                // back to a message-only failure.
                var (msg, fields) = await ExtractErrorDetailAsync(response);
                return fields is { Count: > 0 } ? ApiResult<GatewayResponse>.FailWithFields(msg, fields) : ApiResult<GatewayResponse>.Fail(msg);
            }
            // A success whose body deserializes to JSON null still fails, with a retry message, so
            // an Ok result never holds null.
            var result = JsonSerializer.Deserialize<GatewayResponse>(await response.Content.ReadAsStringAsync(), Utilities.JsonConfiguration.DefaultOptions);
            return result is not null ? ApiResult<GatewayResponse>.Ok(result) : ApiResult<GatewayResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            // Every exception thrown in the try block, whether network, serialization or
            // otherwise, becomes a failed result prefixed with the action. The method therefore
            // reports failure instead of throwing.
            return ApiResult<GatewayResponse>.Fail($"Erro ao criar gateway. {Utilities.ErrorText.Of(ex)}");
        }
    }

    public async Task<ApiResult<GatewayResponse>> UpdateAsync(Guid id, UpdateGatewayRequest request)
    {
        try
        {
            var httpClient = _httpClientFactory.CreateClient(ClientName);
            var content = new StringContent(JsonSerializer.Serialize(request, Utilities.JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
            // Sends a partial update as PATCH to the gateway's id path. Error, null-body and
            // exception handling match CreateAsync.
            var response = await httpClient.PatchAsync($"{BaseUrl}/{id}", content);
            if (!response.IsSuccessStatusCode)
            {
                var (msg, fields) = await ExtractErrorDetailAsync(response);
                return fields is { Count: > 0 } ? ApiResult<GatewayResponse>.FailWithFields(msg, fields) : ApiResult<GatewayResponse>.Fail(msg);
            }
            var result = JsonSerializer.Deserialize<GatewayResponse>(await response.Content.ReadAsStringAsync(), Utilities.JsonConfiguration.DefaultOptions);
            return result is not null ? ApiResult<GatewayResponse>.Ok(result) : ApiResult<GatewayResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<GatewayResponse>.Fail($"Erro ao atualizar gateway. {Utilities.ErrorText.Of(ex)}");
        }
    }

    public async Task<MercadoPagoConnectionResponse?> GetMercadoPagoConnectionAsync()
    {
        var httpClient = _httpClientFactory.CreateClient(ClientName);
        var response = await httpClient.GetAsync($"{BaseUrl}/mercadopago/connection");
        if (!response.IsSuccessStatusCode) return null;
        var json = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<MercadoPagoConnectionResponse>(json, Utilities.JsonConfiguration.DefaultOptions);
    }

    public async Task<ApiResult<bool>> DeleteAsync(Guid id)
    {
        try
        {
            var httpClient = _httpClientFactory.CreateClient(ClientName);
            var response = await httpClient.DeleteAsync($"{BaseUrl}/{id}");
            // Any success status counts as deleted, and the response body is not read.
            if (response.IsSuccessStatusCode) return ApiResult<bool>.Ok(true);
            var (msg, fields) = await ExtractErrorDetailAsync(response);
            return fields is { Count: > 0 } ? ApiResult<bool>.FailWithFields(msg, fields) : ApiResult<bool>.Fail(msg);
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail($"Erro ao excluir gateway. {Utilities.ErrorText.Of(ex)}");
        }
    }
}
