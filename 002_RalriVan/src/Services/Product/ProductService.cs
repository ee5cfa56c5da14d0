/*
 * Wraps the product endpoints of the HTTP API; each method creates a named client from the
 * injected factory and sends one request under /api/v1/product. Search and list return the
 * deserialized body, or null on a non-success status, and they do not catch exceptions. Create and
 * update build multipart forms so an optional image can travel with the fields. Those two and
 * delete turn error statuses and thrown exceptions into ApiResult failures, and they keep
 * per-field errors when the error parser returns any. The remaining operations pass a verb, a
 * route, an optional body and a Portuguese failure message to SendJsonAsync.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Shared.Models.Product;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components.Forms;

namespace RalriVan.Services.Product
{
    public class ProductService : BaseService, IProductService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Root path for product routes. SearchAsync, ListAllAsync and AdjustPricesAsync spell
        /// their URLs out in full instead of building on it.
        /// </summary>
        private const string BaseUrl = "/api/v1/product";

        public ProductService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task<PaginationResult<ProductResponse>?> SearchAsync(ProductFilterRequest filter)
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            // The filter is serialized with the same JsonConfiguration.DefaultOptions later used
            // to read the response, then posted as a UTF-8 JSON body.
            var content = new StringContent(JsonSerializer.Serialize(filter, JsonConfiguration.DefaultOptions), Encoding.UTF8, "application/json");
            var response = await client.PostAsync($"/api/v1/product/search", content);

            // Any non-success status yields null, so a caller cannot tell an HTTP error from a
            // body of literal JSON null. Network and parsing exceptions are not caught here and
            // reach the caller.
            if (!response.IsSuccessStatusCode) return null;

            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<PaginationResult<ProductResponse>>(json, JsonConfiguration.DefaultOptions);
        }

        public async Task<List<ProductResponse>?> ListAllAsync()
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var response = await client.GetAsync($"/api/v1/product/all");

            // Same contract as SearchAsync: null on a non-success status, and exceptions
            // propagate.
            if (!response.IsSuccessStatusCode) return null;

            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<List<ProductResponse>>(json, JsonConfiguration.DefaultOptions);
        }

        public async Task<ApiResult<ProductResponse>> CreateAsync(CreateProductRequest request, IBrowserFile? imageFile)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);

                // Disposing the form at method exit also disposes the parts added to it, including
                // the image StreamContent and its stream. The stream therefore stays open until
                // PostAsync has finished.
                using var formData = new MultipartFormDataContent();
                formData.Add(new StringContent(request.Name), "Name");
                formData.Add(new StringContent(request.Description ?? ""), "Description");
                // Invariant culture keeps '.' as the decimal separator, so 12.5 is sent as "12.5"
                // even when the current culture would write "12,5".
                formData.Add(new StringContent(request.Price.ToString(System.Globalization.CultureInfo.InvariantCulture)), "Price");
                formData.Add(new StringContent(request.CategoryId.ToString()), "CategoryId");
                // bool.ToString() gives "True" or "False", and lowering it sends "true" or
                // "false".
                formData.Add(new StringContent(request.SendToKitchen.ToString().ToLowerInvariant()), "SendToKitchen");
                // The enum is sent as its integer value, not its name.
                formData.Add(new StringContent(((int)request.SaleChannels).ToString(System.Globalization.CultureInfo.InvariantCulture)), "SaleChannels");

                // Items are posted under the names SideDish[0], SideDish[1], and so on, each
                // holding its element's ToString(). A null or empty list sends no SideDish field
                // at all.
                if (request.SideDish != null && request.SideDish.Count > 0)
                {
                    for (int i = 0; i < request.SideDish.Count; i++)
                    {
                        formData.Add(new StringContent(request.SideDish[i].ToString()), $"SideDish[{i}]");
                    }
                }

                if (imageFile != null)
                {
                    // 5242880 is 5 × 1024 × 1024 bytes. A larger file makes the read throw, and
                    // the catch below turns that into a failure result.
                    var stream = imageFile.OpenReadStream(maxAllowedSize: 5242880); 
                    var content = new StreamContent(stream);
                    // The part's content type is the type the browser reported for the file. A
                    // string the header parser rejects throws and also ends in the catch.
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(imageFile.ContentType); 
                    formData.Add(content, "ImageFile", imageFile.Name);
                }

                // A POST to the bare BaseUrl creates the product.
                var response = await client.PostAsync(BaseUrl, formData);

                if (!response.IsSuccessStatusCode)
                {
                    // The error parser returns a message plus optional field errors. A non-null,
                    // non-empty field collection selects FailWithFields, and otherwise a plain
                    // Fail is returned.
                    var (error, fields) = await ExtractErrorDetailAsync(response);
                    return fields is { Count: > 0 }
                        ? ApiResult<ProductResponse>.FailWithFields(error, fields)
                        : ApiResult<ProductResponse>.Fail(error);
                }

                var json = await response.Content.ReadAsStringAsync();
                // A body that deserializes to null becomes a failure with a generic retry message,
                // so the result is never an Ok that holds null.
                var product = JsonSerializer.Deserialize<ProductResponse>(json, JsonConfiguration.DefaultOptions);
                return product != null
                    ? ApiResult<ProductResponse>.Ok(product)
                    : ApiResult<ProductResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex)
            {
                // Any exception, including an oversized image or a network failure, becomes a
                // failure whose text is this prefix followed by ErrorText.Of(ex).
                return ApiResult<ProductResponse>.Fail("Erro ao criar produto. " + ErrorText.Of(ex));
            }
        }

        /// <summary>
        /// Mirrors CreateAsync but adds an Active field and sends a PATCH to the product's own URL.
        /// Passing a null imageFile simply leaves the ImageFile part out of the form.
        /// </summary>
        public async Task<ApiResult<ProductResponse>> UpdateAsync(Guid id, UpdateProductRequest request, IBrowserFile? imageFile)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);

                using var formData = new MultipartFormDataContent();
                formData.Add(new StringContent(request.Name), "Name");
                formData.Add(new StringContent(request.Description ?? ""), "Description");
                formData.Add(new StringContent(request.Price.ToString(System.Globalization.CultureInfo.InvariantCulture)), "Price");
                formData.Add(new StringContent(request.Active.ToString().ToLowerInvariant()), "Active");
                formData.Add(new StringContent(request.CategoryId.ToString()), "CategoryId");
                formData.Add(new StringContent(request.SendToKitchen.ToString().ToLowerInvariant()), "SendToKitchen");
                formData.Add(new StringContent(((int)request.SaleChannels).ToString(System.Globalization.CultureInfo.InvariantCulture)), "SaleChannels");

                if (request.SideDish != null && request.SideDish.Count > 0)
                {
                    for (int i = 0; i < request.SideDish.Count; i++)
                    {
                        formData.Add(new StringContent(request.SideDish[i].ToString()), $"SideDish[{i}]");
                    }
                }

                if (imageFile != null)
                {
                    var stream = imageFile.OpenReadStream(maxAllowedSize: 5242880);
                    var content = new StreamContent(stream);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(imageFile.ContentType);
                    formData.Add(content, "ImageFile", imageFile.Name);
                }

                // The id is formatted into the path, giving /api/v1/product/{id}.
                var response = await client.PatchAsync($"{BaseUrl}/{id}", formData);

                if (!response.IsSuccessStatusCode)
                {
                    var (error, fields) = await ExtractErrorDetailAsync(response);
                    return fields is { Count: > 0 }
                        ? ApiResult<ProductResponse>.FailWithFields(error, fields)
                        : ApiResult<ProductResponse>.Fail(error);
                }

                var json = await response.Content.ReadAsStringAsync();
                var product = JsonSerializer.Deserialize<ProductResponse>(json, JsonConfiguration.DefaultOptions);
                return product != null
                    ? ApiResult<ProductResponse>.Ok(product)
                    : ApiResult<ProductResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
            }
            catch (Exception ex)
            {
                return ApiResult<ProductResponse>.Fail("Erro ao atualizar produto. " + ErrorText.Of(ex));
            }
        }

        /// <summary>
        /// Deletes via /api/v1/product/{id} and uses the same error mapping as create and update.
        /// </summary>
        public async Task<ApiResult<bool>> DeleteAsync(Guid id)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(ClientName);
                var response = await client.DeleteAsync($"{BaseUrl}/{id}");
                if (!response.IsSuccessStatusCode)
                {
                    var (error, fields) = await ExtractErrorDetailAsync(response);
                    return fields is { Count: > 0 }
                        ? ApiResult<bool>.FailWithFields(error, fields)
                        : ApiResult<bool>.Fail(error);
                }
                // Success carries true, and any response body is ignored.
                return ApiResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                return ApiResult<bool>.Fail("Erro ao excluir produto. " + ErrorText.Of(ex));
            }
        }

        /// <summary>
        /// Each operation from here on gets a fresh named client and passes SendJsonAsync the verb,
        /// a sub-route of the product, the body and its failure message.
        /// </summary>
        public Task<ApiResult<ProductResponse>> UpdateSaleHoursAsync(Guid id, UpdateSaleHoursRequest request) =>
            SendJsonAsync<ProductResponse>(
                _httpClientFactory.CreateClient(ClientName),
                HttpMethod.Put,
                $"{BaseUrl}/{id}/sale-hours",
                request,
                "Erro ao salvar o horário de venda.");
        
        public Task<ApiResult<ProductResponse>> SavePizzaAsync(Guid id, SavePizzaRequest request) =>
            SendJsonAsync<ProductResponse>(
                _httpClientFactory.CreateClient(ClientName),
                HttpMethod.Put,
                $"{BaseUrl}/{id}/pizza",
                request,
                "Não foi possível salvar a pizza.");

        /// <summary>
        /// Sends a DELETE with a null body, yet the result is still typed as a ProductResponse.
        /// </summary>
        public Task<ApiResult<ProductResponse>> RemovePizzaAsync(Guid id) =>
            SendJsonAsync<ProductResponse>(
                _httpClientFactory.CreateClient(ClientName),
                HttpMethod.Delete,
                $"{BaseUrl}/{id}/pizza",
                null,
                "Não foi possível desligar a pizza.");

        /// <summary>
        /// Bulk price change. The URL equals BaseUrl + "/prices", and the result is a list of
        /// products rather than a single one.
        /// </summary>
        public Task<ApiResult<List<ProductResponse>>> AdjustPricesAsync(AdjustPricesRequest request) =>
            SendJsonAsync<List<ProductResponse>>(
                _httpClientFactory.CreateClient(ClientName), HttpMethod.Post, "/api/v1/product/prices", request,
                "Não foi possível ajustar os preços.");

        /// <summary>
        /// Pause, feature and suggest each wrap their single flag in its own request record and
        /// PATCH a sub-route. For example, PauseAsync(id, true) sends PauseProductRequest(true) to
        /// /api/v1/product/{id}/pause.
        /// </summary>
        public Task<ApiResult<ProductResponse>> PauseAsync(Guid id, bool paused) =>
            SendJsonAsync<ProductResponse>(
                _httpClientFactory.CreateClient(ClientName),
                HttpMethod.Patch,
                $"{BaseUrl}/{id}/pause",
                new PauseProductRequest(paused),
                "Não foi possível alterar o esgotado do produto.");

        public Task<ApiResult<ProductResponse>> FeatureAsync(Guid id, bool featured) =>
            SendJsonAsync<ProductResponse>(
                _httpClientFactory.CreateClient(ClientName),
                HttpMethod.Patch,
                $"{BaseUrl}/{id}/featured",
                new FeatureProductRequest(featured),
                "Não foi possível alterar o destaque do produto.");

        public Task<ApiResult<ProductResponse>> SuggestAsync(Guid id, bool suggested) =>
            SendJsonAsync<ProductResponse>(
                _httpClientFactory.CreateClient(ClientName),
                HttpMethod.Patch,
                $"{BaseUrl}/{id}/cart-suggestion",
                new SuggestProductRequest(suggested),
                "Não foi possível alterar a sugestão ao finalizar.");
    }
}
