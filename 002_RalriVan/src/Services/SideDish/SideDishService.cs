/*
 * Wraps the side-dish group endpoints under /api/v1/sidedish, using the named client from
 * BaseService's ClientName. The list read returns null on a non-success status. Create, update and
 * delete return an ApiResult: a failing response is parsed by ExtractErrorDetailAsync into a
 * message and optional field errors, and any thrown exception becomes a failure message prefixed
 * with the action's text.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services;
using RalriVan.Services.SideDish.Interfaces;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Utilities;

namespace RalriVan.Services.SideDish;

public class SideDishService : BaseService, ISideDishService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private const string BaseUrl = "/api/v1/sidedish";

    public SideDishService(IHttpClientFactory httpClientFactory)
        => _httpClientFactory = httpClientFactory;

    /// <summary>
    /// This method has no try/catch, so transport errors and malformed JSON reach the caller. Null
    /// means only that the status was not a success.
    /// </summary>
    public async Task<List<SideDishResponse>?> GetAllAsync()
    {
        var client = _httpClientFactory.CreateClient(ClientName);
        var response = await client.GetAsync($"{BaseUrl}/all");
        if (!response.IsSuccessStatusCode) return null;
        var json = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<List<SideDishResponse>>(json, JsonConfiguration.DefaultOptions);
    }

    public async Task<ApiResult<SideDishResponse>> CreateAsync(CreateSideDishRequest request)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var json = JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions);
            var response = await client.PostAsync(BaseUrl, new StringContent(json, Encoding.UTF8, "application/json"));
            // Field errors are attached only when the parsed dictionary has at least one entry. A
            // null or empty dictionary yields a plain Fail with the message.
            if (!response.IsSuccessStatusCode)
            {
                var (message, fields) = await ExtractErrorDetailAsync(response);
                return fields is { Count: > 0 }
                    ? ApiResult<SideDishResponse>.FailWithFields(message, fields)
                    : ApiResult<SideDishResponse>.Fail(message);
            }
            var body = await response.Content.ReadAsStringAsync();
            var dish = JsonSerializer.Deserialize<SideDishResponse>(body, JsonConfiguration.DefaultOptions);
            // A success body that deserializes to null, such as the literal JSON null, becomes a
            // fixed failure message instead of Ok(null).
            return dish != null
                ? ApiResult<SideDishResponse>.Ok(dish)
                : ApiResult<SideDishResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            // This catch covers serialization, the HTTP call and deserialization alike.
            // ErrorText.Of(ex) supplies the detail appended to the action prefix.
            return ApiResult<SideDishResponse>.Fail($"Erro ao criar grupo. {ErrorText.Of(ex)}");
        }
    }

    public async Task<ApiResult<SideDishResponse>> UpdateAsync(Guid id, UpdateSideDishRequest request)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var json = JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions);
            // The id goes into the path, and the request body carries only the update fields.
            var response = await client.PutAsync($"{BaseUrl}/{id}", new StringContent(json, Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
            {
                var (message, fields) = await ExtractErrorDetailAsync(response);
                return fields is { Count: > 0 }
                    ? ApiResult<SideDishResponse>.FailWithFields(message, fields)
                    : ApiResult<SideDishResponse>.Fail(message);
            }
            var body = await response.Content.ReadAsStringAsync();
            var dish = JsonSerializer.Deserialize<SideDishResponse>(body, JsonConfiguration.DefaultOptions);
            return dish != null
                ? ApiResult<SideDishResponse>.Ok(dish)
                : ApiResult<SideDishResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<SideDishResponse>.Fail($"Erro ao atualizar grupo. {ErrorText.Of(ex)}");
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
                // Delete keeps the same field-error handling as create and update, even though it
                // sends no body.
                var (message, fields) = await ExtractErrorDetailAsync(response);
                return fields is { Count: > 0 }
                    ? ApiResult<bool>.FailWithFields(message, fields)
                    : ApiResult<bool>.Fail(message);
            }
            // On success the response body is not read; the result is always Ok(true).
            return ApiResult<bool>.Ok(true);
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail($"Erro ao excluir grupo. {ErrorText.Of(ex)}");
        }
    }
}
