/*
 * Talks to the customer endpoints of the server API with hand-written HttpClient calls instead of
 * the inherited send helpers. Each request is serialized with JsonConfiguration.DefaultOptions,
 * sent, and its response body is decoded with the same options. Search returns null on a
 * non-success status and lets exceptions reach the caller. Create, update and delete catch every
 * exception and turn both HTTP failures and exceptions into a failed ApiResult. On a failed
 * status, the inherited ExtractErrorDetailAsync supplies a message and optional per-field errors.
 */
using System.Text;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.Customer.Interfaces;
using RalriVan.Shared.Models.Customer;
using RalriVan.Utilities;

namespace RalriVan.Services.Customer;
public class CustomerService(IHttpClientFactory httpClientFactory) : BaseService, ICustomerService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;

    private const string BaseUrl = "/api/v1/customer";

    /// <summary>
    /// A null result means the server answered with a non-success status. A network or JSON failure
    /// throws instead, because nothing in this method catches it.
    /// </summary>
    public async Task<PaginationResult<CustomerListItemResponse>?> SearchAsync(CustomerFilterRequest filter)
    {
        var httpClient = _httpClientFactory.CreateClient(ClientName);

        var json = JsonSerializer.Serialize(filter, JsonConfiguration.DefaultOptions);
        var content = new StringContent(json, Encoding.UTF8, "application/json");

        var response = await httpClient.PostAsync("/api/v1/customer/search", content);

        if (!response.IsSuccessStatusCode)
            return null;

        var responseJson = await response.Content.ReadAsStringAsync();

        return JsonSerializer.Deserialize<PaginationResult<CustomerListItemResponse>>(
            responseJson,
            JsonConfiguration.DefaultOptions);
    }

    /// <summary>Cria um novo cliente no servidor</summary>
    /// <param name="request">Dados do cliente a criar</param>
    /// <returns>Resultado da criação</returns>
    public async Task<ApiResult<CustomerResponse>> CreateAsync(CreateCustomerRequest request)
    {
        try
        {
            var httpClient = _httpClientFactory.CreateClient(ClientName);
            var json = JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(BaseUrl, content);

            // When ExtractErrorDetailAsync returns at least one field error, the result keeps
            // those errors through FailWithFields. A null or empty field collection falls back to
            // a plain Fail that carries only the message.
            if (!response.IsSuccessStatusCode)
            {
                var (message, fields) = await ExtractErrorDetailAsync(response);
                return fields is { Count: > 0 } ? ApiResult<CustomerResponse>.FailWithFields(message, fields) : ApiResult<CustomerResponse>.Fail(message);
            }

            var result = JsonSerializer.Deserialize<CustomerResponse>(await response.Content.ReadAsStringAsync(), JsonConfiguration.DefaultOptions);
            // A success status whose body decodes to null, such as the literal JSON null, is
            // reported as a failure rather than as an Ok with no value.
            return result != null ? ApiResult<CustomerResponse>.Ok(result) : ApiResult<CustomerResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            // Exceptions from creating the client, serializing, sending or decoding all land here.
            // The failure text is the fixed prefix followed by whatever ErrorText.Of returns for
            // the exception.
            return ApiResult<CustomerResponse>.Fail($"Erro ao criar cliente. {ErrorText.Of(ex)}");
        }
    }

    /// <summary>Atualiza os dados de um cliente existente</summary>
    /// <param name="id">Identificador do cliente</param>
    /// <param name="request">Dados atualizados do cliente</param>
    /// <returns>Resultado da atualização</returns>
    public async Task<ApiResult<CustomerResponse>> UpdateAsync(Guid id, UpdateCustomerRequest request)
    {
        try
        {
            var httpClient = _httpClientFactory.CreateClient(ClientName);
            var json = JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            // Updates use PUT, with the id in the path and the whole request as the body, whereas
            // courier updates use PATCH.
            var response = await httpClient.PutAsync($"{BaseUrl}/{id}", content);

            if (!response.IsSuccessStatusCode)
            {
                var (message, fields) = await ExtractErrorDetailAsync(response);
                return fields is { Count: > 0 } ? ApiResult<CustomerResponse>.FailWithFields(message, fields) : ApiResult<CustomerResponse>.Fail(message);
            }

            var result = JsonSerializer.Deserialize<CustomerResponse>(await response.Content.ReadAsStringAsync(), JsonConfiguration.DefaultOptions);
            return result != null ? ApiResult<CustomerResponse>.Ok(result) : ApiResult<CustomerResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<CustomerResponse>.Fail($"Erro ao atualizar cliente. {ErrorText.Of(ex)}");
        }
    }

    /// <summary>Exclui um cliente no servidor</summary>
    /// <param name="id">Identificador do cliente</param>
    /// <returns>Resultado da exclusão</returns>
    public async Task<ApiResult<bool>> DeleteAsync(Guid id)
    {
        try
        {
            var httpClient = _httpClientFactory.CreateClient(ClientName);
            var response = await httpClient.DeleteAsync($"{BaseUrl}/{id}");

            if (!response.IsSuccessStatusCode)
            {
                var (message, fields) = await ExtractErrorDetailAsync(response);
                return fields is { Count: > 0 } ? ApiResult<bool>.FailWithFields(message, fields) : ApiResult<bool>.Fail(message);
            }

            // No response body is read: any success status counts as Ok(true), so the value is
            // never false on success.
            return ApiResult<bool>.Ok(true);
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail($"Erro ao excluir cliente. {ErrorText.Of(ex)}");
        }
    }

}
