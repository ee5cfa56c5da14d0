/*
 * Client for listing, searching and editing cities through a named HTTP client. GetAllAsync and
 * SearchAsync both POST to the same search route. The first builds its own paging body, the second
 * sends the caller's filter, and both give null on a non-success status. Create, update and delete
 * wrap the call in try/catch and return an ApiResult with the server's message and field errors,
 * or a fixed text plus exception text.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RalriVan.Utilities;
using RalriVan.Models;
using RalriVan.Services.City.Interfaces;
using RalriVan.Shared.Models.City;

namespace RalriVan.Services.City;

public class CityService : BaseService, ICityService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private const string BaseUrl = "/api/v1/city";

    public CityService(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<PaginationResult<CityResponse>?> GetAllAsync(int pageIndex = 1, int pageSize = 100)
    {
        var client = _httpClientFactory.CreateClient(ClientName);
        // Only pageIndex and pageSize are sent, so no other filter fields reach the server. The
        // defaults request page 1 with 100 items, and neither number is checked here.
        var jsonContent = new StringContent(JsonSerializer.Serialize(new { pageIndex, pageSize }, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
        var response = await client.PostAsync("/api/v1/city/search", jsonContent);
        // No try/catch here. A failed status returns null, but transport or JSON exceptions
        // propagate to the caller.
        if (!response.IsSuccessStatusCode) return null;

        var content = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<PaginationResult<CityResponse>>(content, JsonConfiguration.DefaultOptions);
    }

    public async Task<PaginationResult<CityResponse>?> SearchAsync(CityFilterRequest filter)
    {
        var client = _httpClientFactory.CreateClient(ClientName);
        var jsonContent = new StringContent(JsonSerializer.Serialize(filter, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
        var response = await client.PostAsync("/api/v1/city/search", jsonContent);
        if (!response.IsSuccessStatusCode) return null;

        // Deserialize also returns null when the body is the JSON literal null, so callers see the
        // same null as for a failed status.
        var content = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<PaginationResult<CityResponse>>(content, JsonConfiguration.DefaultOptions);
    }

    public async Task<ApiResult<CityResponse>> CreateAsync(CreateCityRequest request)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var jsonContent = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(BaseUrl, jsonContent);
            if (!response.IsSuccessStatusCode)
            {
                var (message, fieldErrors) = await ExtractErrorDetailAsync(response);
                // Only a non-empty field error set gives FailWithFields. A null or empty one falls
                // back to Fail with the extracted message.
                return fieldErrors is { Count: > 0 }
                    ? ApiResult<CityResponse>.FailWithFields(message, fieldErrors)
                    : ApiResult<CityResponse>.Fail(message);
            }

            var content = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<CityResponse>(content, JsonConfiguration.DefaultOptions);
            // Success with a null payload is reported as a failure with a retry message, so an Ok
            // result always holds a city.
            return result is not null
                ? ApiResult<CityResponse>.Ok(result)
                : ApiResult<CityResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            // Any exception thrown above, from the send or from parsing, becomes a failure that
            // begins "Erro ao criar cidade. ".
            return ApiResult<CityResponse>.Fail("Erro ao criar cidade. " + ErrorText.Of(ex));
        }
    }

    public async Task<ApiResult<CityResponse>> UpdateAsync(Guid id, UpdateCityRequest request)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var jsonContent = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
            // The id goes into the path, for example PUT /api/v1/city/{id}, and the body holds
            // only the update request.
            var response = await client.PutAsync($"{BaseUrl}/{id}", jsonContent);
            if (!response.IsSuccessStatusCode)
            {
                var (message, fieldErrors) = await ExtractErrorDetailAsync(response);
                return fieldErrors is { Count: > 0 }
                    ? ApiResult<CityResponse>.FailWithFields(message, fieldErrors)
                    : ApiResult<CityResponse>.Fail(message);
            }

            var content = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<CityResponse>(content, JsonConfiguration.DefaultOptions);
            return result is not null
                ? ApiResult<CityResponse>.Ok(result)
                : ApiResult<CityResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<CityResponse>.Fail("Erro ao atualizar cidade. " + ErrorText.Of(ex));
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
                var (message, fieldErrors) = await ExtractErrorDetailAsync(response);
                return fieldErrors is { Count: > 0 }
                    ? ApiResult<bool>.FailWithFields(message, fieldErrors)
                    : ApiResult<bool>.Fail(message);
            }

            // Success ignores the response body, and Ok(true) is the only success value. Failures
            // come back as failed results, never as false.
            return ApiResult<bool>.Ok(true);
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail("Erro ao excluir cidade. " + ErrorText.Of(ex));
        }
    }
}
