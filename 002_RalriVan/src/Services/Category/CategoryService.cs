/*
 * Client for listing, ordering, creating, updating and deleting categories, using a fresh named
 * client from the factory on each call. The list read returns null on a non-success status. The
 * writes return an ApiResult that carries the server's message and any field errors, or a fixed
 * text plus exception text when the call throws. Create, update and delete repeat the same steps:
 * send JSON, extract error detail on failure, deserialize on success. Reordering delegates to the
 * base SendJsonAsync helper with a PUT.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RalriVan.Utilities;
using RalriVan.Models;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Shared.Models.Category;

namespace RalriVan.Services.Category;

public class CategoryService : BaseService, ICategoryService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private const string BaseUrl = "/api/v1/category";

    public CategoryService(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<List<CategoryResponse>?> GetAllAsync(bool includeInactive = false)
    {
        var client = _httpClientFactory.CreateClient(ClientName);
        // The query flag is added only when includeInactive is true. False sends the bare path
        // with no flag at all.
        var path = includeInactive ? "/api/v1/category/all?includeInactive=true" : "/api/v1/category/all";
        var response = await client.GetAsync(path);
        if (!response.IsSuccessStatusCode) return null;

        var content = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<List<CategoryResponse>>(content, JsonConfiguration.DefaultOptions);
    }

    /// <summary>
    /// The ids are wrapped in the given list order, and the task from SendJsonAsync is returned
    /// directly rather than awaited here.
    /// </summary>
    public Task<ApiResult<List<CategoryResponse>>> UpdateOrderAsync(List<Guid> categoryIds)
    {
        var client = _httpClientFactory.CreateClient(ClientName);
        var request = new UpdateCategoryOrderRequest(categoryIds);
        return SendJsonAsync<List<CategoryResponse>>(client, HttpMethod.Put, "/api/v1/category/order", request,
            "Erro ao salvar a ordem das categorias.");
    }

    public async Task<ApiResult<CategoryResponse>> CreateAsync(CreateCategoryRequest request)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var jsonContent = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(BaseUrl, jsonContent);
            if (!response.IsSuccessStatusCode)
            {
                var (message, fieldErrors) = await ExtractErrorDetailAsync(response);
                // Field errors are attached only when the server returned at least one. Otherwise
                // a plain failure carries just the extracted message.
                return fieldErrors is { Count: > 0 }
                    ? ApiResult<CategoryResponse>.FailWithFields(message, fieldErrors)
                    : ApiResult<CategoryResponse>.Fail(message);
            }

            var content = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<CategoryResponse>(content, JsonConfiguration.DefaultOptions);
            // A success status with a body that deserializes to null, such as the literal null,
            // still fails, so Ok always holds a category.
            return result is not null
                ? ApiResult<CategoryResponse>.Ok(result)
                : ApiResult<CategoryResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            // Exceptions, including JSON parse errors, end here. The caller gets "Erro ao criar
            // categoria. " followed by ErrorText.Of(ex).
            return ApiResult<CategoryResponse>.Fail("Erro ao criar categoria. " + ErrorText.Of(ex));
        }
    }

    public async Task<ApiResult<CategoryResponse>> UpdateAsync(Guid id, UpdateCategoryRequest request)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var jsonContent = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
            // Targets the item route, for example PUT /api/v1/category/{id}, with the id in Guid's
            // default string form.
            var response = await client.PutAsync($"{BaseUrl}/{id}", jsonContent);
            if (!response.IsSuccessStatusCode)
            {
                var (message, fieldErrors) = await ExtractErrorDetailAsync(response);
                return fieldErrors is { Count: > 0 }
                    ? ApiResult<CategoryResponse>.FailWithFields(message, fieldErrors)
                    : ApiResult<CategoryResponse>.Fail(message);
            }

            var content = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<CategoryResponse>(content, JsonConfiguration.DefaultOptions);
            return result is not null
                ? ApiResult<CategoryResponse>.Ok(result)
                : ApiResult<CategoryResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<CategoryResponse>.Fail("Erro ao atualizar categoria. " + ErrorText.Of(ex));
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

            // Any 2xx status counts as deleted, and the body is not read. A failure never yields
            // false; it comes back as a failed result instead.
            return ApiResult<bool>.Ok(true);
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail("Erro ao excluir categoria. " + ErrorText.Of(ex));
        }
    }
}
