/*
 * Calls the cash register API over a named HTTP client and turns the replies into results the
 * caller can branch on. GetCurrentAsync reports whether the server was reached apart from whether
 * a register is open, so a failed call is not read as "no register". Open, close, count and
 * movement all go through one private PostAsync helper that maps every failure to an ApiResult and
 * never throws.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Utilities;

namespace RalriVan.Services.CashRegister;

public class CashRegisterService : BaseService, ICashRegisterService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOutboxSyncService _outboxSync;
    private const string BaseUrl = "/api/v1/cashregister";

    public CashRegisterService(IHttpClientFactory httpClientFactory, IOutboxSyncService outboxSync)
    {
        _httpClientFactory = httpClientFactory;
        _outboxSync = outboxSync;
    }

    /// <summary>
    /// Never throws: any exception, including a JSON parse error, becomes (false, null). For
    /// example, 204 gives (true, null), 500 gives (false, null), and 200 with a register body gives
    /// (true, register).
    /// </summary>
    public async Task<CashRegisterLookup> GetCurrentAsync()
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var response = await client.GetAsync("/api/v1/cashregister/current");

            // 204 acessível, sem caixa aberto.
            if (response.StatusCode == HttpStatusCode.NoContent)
                return new CashRegisterLookup(true, null);

            if (!response.IsSuccessStatusCode)
                return new CashRegisterLookup(false, null);

            var content = await response.Content.ReadAsStringAsync();
            // A success reply with an empty or whitespace body is treated like 204: reachable,
            // with no open register.
            if (string.IsNullOrWhiteSpace(content))
                return new CashRegisterLookup(true, null);

            var current = JsonSerializer.Deserialize<CashRegisterResponse>(content, JsonConfiguration.DefaultOptions);
            return new CashRegisterLookup(true, current);
        }
        catch
        {
            return new CashRegisterLookup(false, null);
        }
    }

    public async Task<ApiResult<CashRegisterResponse>> OpenAsync(OpenCashRegisterRequest request)
    {
        var result = await PostAsync<OpenCashRegisterRequest, CashRegisterResponse>(
            "/api/v1/cashregister/open", request, "Erro ao abrir o caixa");

        // Abriu o caixa: sobe a venda offline.
        if (result.Success)
            _ = _outboxSync.SyncAsync();

        // The sync task is discarded, not awaited, so the open result is returned without waiting
        // for the sync, and the sync's outcome is not reflected in it.
        return result;
    }

    public Task<ApiResult<CashRegisterResponse>> CloseAsync(CloseCashRegisterRequest request)
        => PostAsync<CloseCashRegisterRequest, CashRegisterResponse>(
            "/api/v1/cashregister/close", request, "Erro ao fechar o caixa");

    /// <summary>
    /// Uses the register-specific route, for example /api/v1/cashregister/{id}/count, and sends the
    /// same request type as CloseAsync.
    /// </summary>
    public Task<ApiResult<CashRegisterResponse>> CountAsync(Guid id, CloseCashRegisterRequest request)
        => PostAsync<CloseCashRegisterRequest, CashRegisterResponse>(
            $"{BaseUrl}/{id}/count", request, "Erro ao conferir o caixa");

    public Task<ApiResult<CashMovementResponse>> AddMovementAsync(CashMovementRequest request)
        => PostAsync<CashMovementRequest, CashMovementResponse>(
            "/api/v1/cashregister/movement", request, "Erro ao registrar a movimentação");

    public async Task<PaginationResult<CashRegisterResponse>?> SearchAsync(CashRegisterFilterRequest filter)
    {
        var client = _httpClientFactory.CreateClient(ClientName);
        var jsonContent = new StringContent(JsonSerializer.Serialize(filter, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
        var response = await client.PostAsync("/api/v1/cashregister/search", jsonContent);
        // Search has no try/catch. A non-success status gives null, but a thrown exception reaches
        // the caller.
        if (!response.IsSuccessStatusCode) return null;

        var content = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<PaginationResult<CashRegisterResponse>>(content, JsonConfiguration.DefaultOptions);
    }

    /// <summary>
    /// fallbackError is used only when an exception is thrown, joined as fallbackError + ". " +
    /// exception text, for example "Erro ao abrir o caixa. &lt;text&gt;".
    /// </summary>
    private async Task<ApiResult<TResponse>> PostAsync<TRequest, TResponse>(string url, TRequest request, string fallbackError)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var jsonContent = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, jsonContent);

            if (!response.IsSuccessStatusCode)
            {
                var (message, fieldErrors) = await ExtractErrorDetailAsync(response);
                // Field errors are attached only when at least one came back. A null or empty set
                // falls to a plain Fail with the message.
                return fieldErrors is { Count: > 0 }
                    ? ApiResult<TResponse>.FailWithFields(message, fieldErrors)
                    : ApiResult<TResponse>.Fail(message);
            }

            var content = await response.Content.ReadAsStringAsync();
            var payload = JsonSerializer.Deserialize<TResponse>(content, JsonConfiguration.DefaultOptions);
            // A 2xx reply whose body deserializes to null, such as the JSON literal null, is still
            // reported as a failure, so Ok always carries a payload.
            return payload is not null
                ? ApiResult<TResponse>.Ok(payload)
                : ApiResult<TResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<TResponse>.Fail(fallbackError + ". " + ErrorText.Of(ex));
        }
    }
}
