/*
 * Wraps the item endpoints under /api/v1/item. Each call gets a named client from the factory,
 * sends JSON or multipart content, and reads the reply with the shared JsonConfiguration options.
 * The write calls all return an ApiResult. A non-success status becomes a failure built from
 * ExtractErrorDetailAsync. Where a body is expected, a null deserialization becomes a retry
 * message. A thrown exception becomes a failure with a message for that operation. GetAllAsync
 * instead returns null on a bad status and lets exceptions reach the caller. The two image calls
 * share ItemResultAsync to read the reply, and the other calls repeat the same logic inline.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services;
using RalriVan.Services.Item.Interfaces;
using RalriVan.Shared.Models.Item;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components.Forms;

namespace RalriVan.Services.Item
{
    public class ItemService : BaseService, IItemService
    {
        /// <summary>
        /// Only the factory is held, not a client, so the service keeps no HttpClient between calls
        /// and each method asks for its own client by ClientName.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Every route is built from this relative path, so the named client must have a base
        /// address or the requests cannot be sent.
        /// </summary>
        private const string BaseUrl = "/api/v1/item";

        public ItemService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task<List<ItemResponse>?> GetAllAsync()
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            // Fetches the whole list in one GET to /all, with no paging.
            var response = await client.GetAsync($"{BaseUrl}/all");

            // Callers cannot tell this null from a body that is JSON null. Network or JSON errors
            // are not caught here and reach the caller.
            if (!response.IsSuccessStatusCode)
                return null;

            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<List<ItemResponse>>(json, JsonConfiguration.DefaultOptions);
        }

        public async Task<ApiResult<ItemResponse>> CreateAsync(CreateItemRequest request)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                // The request is serialized with the same DefaultOptions used to read replies, so
                // property naming matches in both directions.
                var content = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(BaseUrl, content);

                if (!response.IsSuccessStatusCode)
                {
                    // FailWithFields is used only when the extracted detail reports at least one
                    // field. A null or empty Fields collection gives a plain Fail with just the
                    // message.
                    var detail = await ExtractErrorDetailAsync(response);
                    return detail.Fields != null && detail.Fields.Count > 0
                        ? ApiResult<ItemResponse>.FailWithFields(detail.Message, detail.Fields)
                        : ApiResult<ItemResponse>.Fail(detail.Message);
                }

                var json = await response.Content.ReadAsStringAsync();
                // A body that is literally JSON null deserializes to null and gets the retry
                // message below. An empty or malformed body throws JsonException instead, and the
                // catch turns that into a failure with the create prefix.
                var result = JsonSerializer.Deserialize<ItemResponse>(json, JsonConfiguration.DefaultOptions);
                return result != null
                    ? ApiResult<ItemResponse>.Ok(result)
                    : ApiResult<ItemResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex)
            {
                // Connection errors and serialization errors end here and come back as a failed
                // result instead of being rethrown.
                return ApiResult<ItemResponse>.Fail($"Erro ao criar complemento. {ErrorText.Of(ex)}");
            }
        }

        public async Task<ApiResult<ItemResponse>> UpdateAsync(Guid id, UpdateItemRequest request)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                var content = new StringContent(JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
                // Updates use PUT on the item's id. The reply is handled exactly as in
                // CreateAsync.
                var response = await client.PutAsync($"{BaseUrl}/{id}", content);

                if (!response.IsSuccessStatusCode)
                {
                    var detail = await ExtractErrorDetailAsync(response);
                    return detail.Fields != null && detail.Fields.Count > 0
                        ? ApiResult<ItemResponse>.FailWithFields(detail.Message, detail.Fields)
                        : ApiResult<ItemResponse>.Fail(detail.Message);
                }

                var json = await response.Content.ReadAsStringAsync();
                var result = JsonSerializer.Deserialize<ItemResponse>(json, JsonConfiguration.DefaultOptions);
                return result != null
                    ? ApiResult<ItemResponse>.Ok(result)
                    : ApiResult<ItemResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex)
            {
                return ApiResult<ItemResponse>.Fail($"Erro ao atualizar complemento. {ErrorText.Of(ex)}");
            }
        }

        /// <summary>
        /// Sobe (ou troca) a foto do complemento. 5 MB no máximo.
        /// </summary>
        public async Task<ApiResult<ItemResponse>> UpdateImageAsync(Guid id, IBrowserFile image)
        {
            // The stream limit is 5 * 1024 * 1024 = 5,242,880 bytes. A larger file makes the
            // stream throw, and the catch below reports that as a failed upload.
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                // Disposing the multipart content when the method ends also disposes the file
                // StreamContent added to it, which releases the browser file stream.
                using var formData = new MultipartFormDataContent();

                var fileContent = new StreamContent(image.OpenReadStream(maxAllowedSize: 5 * 1024 * 1024));
                // The part keeps the content type the browser reported for the file, not a generic
                // binary type.
                fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(image.ContentType);
                formData.Add(fileContent, "Image", image.Name);

                var response = await client.PutAsync($"{BaseUrl}/{id}/image", formData);
                // ItemResultAsync runs inside this try, so its JSON errors are caught here as
                // well.
                return await ItemResultAsync(response);
            }
            catch (Exception ex)
            {
                return ApiResult<ItemResponse>.Fail($"Erro ao enviar a foto do complemento. {ErrorText.Of(ex)}");
            }
        }

        public async Task<ApiResult<ItemResponse>> RemoveImageAsync(Guid id)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                // Only the image sub-route is deleted, yet the reply is still read as an
                // ItemResponse through ItemResultAsync.
                var response = await client.DeleteAsync($"{BaseUrl}/{id}/image");
                return await ItemResultAsync(response);
            }
            catch (Exception ex)
            {
                return ApiResult<ItemResponse>.Fail($"Erro ao remover a foto do complemento. {ErrorText.Of(ex)}");
            }
        }

        /// <summary>
        /// Reads replies for the image calls, using the same rules as CreateAsync for status, field
        /// errors and a null body. It has no try of its own, so its callers must wrap it.
        /// </summary>
        private async Task<ApiResult<ItemResponse>> ItemResultAsync(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                var detail = await ExtractErrorDetailAsync(response);
                return detail.Fields != null && detail.Fields.Count > 0
                    ? ApiResult<ItemResponse>.FailWithFields(detail.Message, detail.Fields)
                    : ApiResult<ItemResponse>.Fail(detail.Message);
            }

            var json = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<ItemResponse>(json, JsonConfiguration.DefaultOptions);
            return result != null
                ? ApiResult<ItemResponse>.Ok(result)
                : ApiResult<ItemResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }

        public async Task<ApiResult<bool>> DeleteAsync(Guid id)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                var response = await client.DeleteAsync($"{BaseUrl}/{id}");

                if (!response.IsSuccessStatusCode)
                {
                    var detail = await ExtractErrorDetailAsync(response);
                    return detail.Fields != null && detail.Fields.Count > 0
                        ? ApiResult<bool>.FailWithFields(detail.Message, detail.Fields)
                        : ApiResult<bool>.Fail(detail.Message);
                }

                // Any success status gives true without reading the body.
                return ApiResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                return ApiResult<bool>.Fail($"Erro ao excluir complemento. {ErrorText.Of(ex)}");
            }
        }
    }
}
