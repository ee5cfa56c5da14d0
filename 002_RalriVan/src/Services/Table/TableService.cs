/*
 * Client for table endpoints under /api/v1/table: list, create, update, QR token regeneration and
 * paged search. The two reads, ListAllAsync and SearchAsync, return null on a non-success status
 * and have no exception handling. Create, update and regeneration return an ApiResult, and every
 * exception is turned into a failure message naming the action. A successful response whose body
 * deserializes to null becomes a fixed "unexpected response" failure rather than a success.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services;
using RalriVan.Services.Table.Interfaces;
using RalriVan.Shared.Models.Table;
using RalriVan.Utilities;

namespace RalriVan.Services.Table;

public class TableService : BaseService, ITableService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private const string BaseUrl = "/api/v1/table";

    public TableService(IHttpClientFactory httpClientFactory)
        => _httpClientFactory = httpClientFactory;

    /// <summary>
    /// Network errors and malformed JSON from the /all call propagate to the caller, because
    /// nothing here catches them.
    /// </summary>
    public async Task<List<TableResponse>?> ListAllAsync()
    {
        var client = _httpClientFactory.CreateClient(ClientName);
        var response = await client.GetAsync($"{BaseUrl}/all");
        if (!response.IsSuccessStatusCode) return null;
        var json = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<List<TableResponse>>(json, JsonConfiguration.DefaultOptions);
    }

    public async Task<ApiResult<TableResponse>> CreateAsync(CreateTableRequest request)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var json = JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions);
            var response = await client.PostAsync(BaseUrl, new StringContent(json, Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
            {
                // When the server supplies field errors, they are kept in FailWithFields so the
                // form can flag each field. Otherwise only the message is returned.
                var (message, fields) = await ExtractErrorDetailAsync(response);
                return fields is { Count: > 0 }
                    ? ApiResult<TableResponse>.FailWithFields(message, fields)
                    : ApiResult<TableResponse>.Fail(message);
            }
            var body = await response.Content.ReadAsStringAsync();
            var table = JsonSerializer.Deserialize<TableResponse>(body, JsonConfiguration.DefaultOptions);
            return table != null
                ? ApiResult<TableResponse>.Ok(table)
                : ApiResult<TableResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<TableResponse>.Fail($"Erro ao criar mesa. {ErrorText.Of(ex)}");
        }
    }

    public async Task<ApiResult<TableResponse>> UpdateAsync(Guid id, UpdateTableRequest request)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var json = JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions);
            // The Guid id is part of the route, and the request body holds the update fields
            // serialized with the shared JSON options.
            var response = await client.PutAsync($"{BaseUrl}/{id}", new StringContent(json, Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
            {
                var (message, fields) = await ExtractErrorDetailAsync(response);
                return fields is { Count: > 0 }
                    ? ApiResult<TableResponse>.FailWithFields(message, fields)
                    : ApiResult<TableResponse>.Fail(message);
            }
            var body = await response.Content.ReadAsStringAsync();
            var table = JsonSerializer.Deserialize<TableResponse>(body, JsonConfiguration.DefaultOptions);
            return table != null
                ? ApiResult<TableResponse>.Ok(table)
                : ApiResult<TableResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<TableResponse>.Fail($"Erro ao atualizar mesa. {ErrorText.Of(ex)}");
        }
    }

    public async Task<ApiResult<TableResponse>> RegenerateQrTokenAsync(Guid id)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            // The POST sends an empty JSON body, because the id in the path is the whole input.
            // The response is read as the updated TableResponse.
            var response = await client.PostAsync($"{BaseUrl}/{id}/qr/regenerate", new StringContent(string.Empty, Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
            {
                // Here any field errors are discarded and only the message is surfaced, unlike in
                // create and update.
                var (message, _) = await ExtractErrorDetailAsync(response);
                return ApiResult<TableResponse>.Fail(message);
            }
            var body = await response.Content.ReadAsStringAsync();
            var table = JsonSerializer.Deserialize<TableResponse>(body, JsonConfiguration.DefaultOptions);
            return table != null
                ? ApiResult<TableResponse>.Ok(table)
                : ApiResult<TableResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            // The catch also covers a failure to deserialize the returned table, not only
            // transport errors.
            return ApiResult<TableResponse>.Fail($"Erro ao regenerar QR. {ErrorText.Of(ex)}");
        }
    }

    /// <summary>
    /// The filter travels as a JSON POST body rather than as query parameters. A non-success status
    /// returns null, and exceptions are not caught.
    /// </summary>
    public async Task<PaginationResult<TableResponse>?> SearchAsync(TableFilterRequest filter)
    {
        var client = _httpClientFactory.CreateClient(ClientName);
        var json = JsonSerializer.Serialize(filter, JsonConfiguration.DefaultOptions);
        var response = await client.PostAsync($"{BaseUrl}/search", new StringContent(json, Encoding.UTF8, "application/json"));
        if (!response.IsSuccessStatusCode) return null;
        var body = await response.Content.ReadAsStringAsync();
        // The body is deserialized straight into the paginated wrapper. If the JSON is the literal
        // null, the method returns null just as it does for an error status.
        return JsonSerializer.Deserialize<PaginationResult<TableResponse>>(body, JsonConfiguration.DefaultOptions);
    }
}
