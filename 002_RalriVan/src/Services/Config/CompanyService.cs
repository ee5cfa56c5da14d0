/*
 * Wraps the company's HTTP API for the client app: the public menu, the company profile and its
 * individual settings, logo and cover images, Pix and monthly billing, and menu banners. Each call
 * gets a named client from the factory, the token-free one only for the public menu, and builds a
 * JSON or multipart body. Most write calls share one pattern: a non-success status becomes a Fail
 * built from the base class's error extraction, the body is deserialized with
 * JsonConfiguration.DefaultOptions, and any thrown exception becomes a Fail with a per-operation
 * message. The two private form helpers write the multipart field names that the server binds.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Banner;
using RalriVan.Shared.Models.Billing;
using RalriVan.Shared.Models.Company;
using RalriVan.Utilities;

namespace RalriVan.Services.Config;

/// <summary>
/// Keeps no state between calls: every method asks the factory for a fresh client, so calls do not
/// depend on each other or on call order.
/// </summary>
public class CompanyService(IHttpClientFactory httpClientFactory) : BaseService, ICompanyService
{
    /// <summary>
    /// Base route for banners; the paged list, create, update (with "/{id}") and delete all start
    /// from it.
    /// </summary>
    private const string BannerUrl = "/api/v1/banner";
    /// <summary>
    /// Base route for the company profile; the thermal logo path and the image uploads are built by
    /// appending to it.
    /// </summary>
    private const string CompanyUrl = "/api/v1/company";
    private const string StoreUrl = "/api/v1/menu/company";

    /// <summary>
    /// Cardápio da empresa -- público, sem token.
    /// </summary>
    public Task<Shared.Models.Menu.MenuCompanyResponse?> GetStoreAsync()
    {
        // Uses the no-auth named client because the public menu is read without a logged-in user;
        // every other method uses the authenticated ClientName client.
        var client = httpClientFactory.CreateClient(NoAuthClientName);
        return GetJsonAsync<Shared.Models.Menu.MenuCompanyResponse>(client, StoreUrl);
    }

    public async Task<CompanyResponse?> GetCompanyAsync()
    {
        // Unlike the write methods there is no try/catch here, so network or JSON errors reach the
        // caller as exceptions, while any non-success status returns null.
        var client = httpClientFactory.CreateClient(ClientName);
        var response = await client.GetAsync(CompanyUrl);
        if (!response.IsSuccessStatusCode) return null;

        var json = await response.Content.ReadAsStringAsync();
        // Can also return null when the body is the JSON literal null, so callers cannot tell that
        // case from an HTTP failure.
        return JsonSerializer.Deserialize<CompanyResponse>(json, JsonConfiguration.DefaultOptions);
    }

    /// <summary>
    /// Sends the whole profile as multipart form data with PATCH, so an optional logo can travel in
    /// the same request as the text fields.
    /// </summary>
    public async Task<ApiResult<CompanyResponse>> UpdateCompanyAsync(UpdateCompanyRequest request, Stream? logoStream = null, string? logoFileName = null, string? logoContentType = null)
    {
        try
        {
            var client = httpClientFactory.CreateClient(ClientName);
            using var form = new MultipartFormDataContent();

            // Text fields go into the form first; null string fields are left out entirely (see
            // AddCompanyFields).
            AddCompanyFields(form, request);

            if (logoStream is not null)
            {
                // Rewinds a seekable stream that was already read, for example for a preview;
                // without this the upload would start mid-stream or be empty. A non-seekable
                // stream is sent from wherever it currently is.
                if (logoStream.CanSeek)
                    logoStream.Position = 0;

                var logoContent = new StreamContent(logoStream);
                // Falls back to image/png and "logo.png" when the caller gives no type or name;
                // the form part is named "Logo", which differs from the lowercase "logo" part used
                // by UpdateCompanyLogoAsync.
                logoContent.Headers.ContentType = new MediaTypeHeaderValue(logoContentType ?? "image/png");
                form.Add(logoContent, "Logo", logoFileName ?? "logo.png");
            }

            var response = await client.PatchAsync(CompanyUrl, form);

            if (!response.IsSuccessStatusCode)
            {
                // Only this method keeps the per-field errors from the error detail, so a form can
                // mark the offending inputs; the other update methods discard them and keep only
                // the message.
                var (message, fields) = await ExtractErrorDetailAsync(response);
                return fields is not null
                    ? ApiResult<CompanyResponse>.FailWithFields(message, fields)
                    : ApiResult<CompanyResponse>.Fail(message);
            }

            var json = await response.Content.ReadAsStringAsync();
            var company = JsonSerializer.Deserialize<CompanyResponse>(json, JsonConfiguration.DefaultOptions);

            // A success status with a body that deserializes to null is still treated as a failure
            // with a generic retry message.
            return company is not null
                ? ApiResult<CompanyResponse>.Ok(company)
                : ApiResult<CompanyResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            // Any exception, including connection failures and malformed JSON, is turned into a
            // Fail whose text is the fixed prefix followed by ErrorText.Of(ex), so this method
            // does not throw for those.
            return ApiResult<CompanyResponse>.Fail($"Erro ao atualizar informações da empresa. {ErrorText.Of(ex)}");
        }
    }

    public async Task<ApiResult<CompanyResponse>> UpdateCompanyColorAsync(string? primaryColor)
    {
        try
        {
            var client = httpClientFactory.CreateClient(ClientName);

            // Serializes an anonymous object without DefaultOptions, so the JSON key is exactly
            // "primaryColor" as spelled here; a null color is sent as {"primaryColor":null}.
            var body = JsonSerializer.Serialize(new { primaryColor });
            using var content = new StringContent(body, Encoding.UTF8, "application/json");

            var response = await client.PatchAsync("/api/v1/company/color", content);

            if (!response.IsSuccessStatusCode)
            {
                // Field errors are dropped here; only the message reaches the caller.
                var (message, _) = await ExtractErrorDetailAsync(response);
                return ApiResult<CompanyResponse>.Fail(message);
            }

            var resultJson = await response.Content.ReadAsStringAsync();
            var company = JsonSerializer.Deserialize<CompanyResponse>(resultJson, JsonConfiguration.DefaultOptions);

            return company is not null
                ? ApiResult<CompanyResponse>.Ok(company)
                : ApiResult<CompanyResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<CompanyResponse>.Fail($"Erro ao salvar a cor. {ErrorText.Of(ex)}");
        }
    }

    /// <summary>Logo pronta para a impressora térmica, na largura pedida.</summary>
    public Task<ThermalImageResponse?> GetThermalLogoAsync(int width)
    {
        var client = httpClientFactory.CreateClient(ClientName);

        // The width goes straight into the query string, e.g. width 384 requests
        // "/api/v1/company/logo/thermal?width=384"; no range check is made on this side.
        return GetJsonAsync<ThermalImageResponse>(client,$"{CompanyUrl}/logo/thermal?width={width}");
    }

    public Task<ApiResult<CompanyPixResponse>> GetPixAsync()
    {
        var client = httpClientFactory.CreateClient(ClientName);
        // GetResultAsync returns an ApiResult, so the given text is the message used when loading
        // fails, unlike the nullable GetJsonAsync calls.
        return GetResultAsync<CompanyPixResponse>(client, "/api/v1/company/pix", "Erro ao carregar a chave Pix.");
    }

    /// <summary>Situação da mensalidade desta empresa.</summary>
    public Task<ApiResult<BillingStatusResponse>> GetBillingAsync()
    {
        var client = httpClientFactory.CreateClient(ClientName);
        return GetResultAsync<BillingStatusResponse>(client, "/api/v1/company/billing", "Erro ao consultar a mensalidade.");
    }

    /// <summary>Gera o Pix da mensalidade. Manda um corpo JSON vazio.</summary>
    public Task<ApiResult<BillingPixResponse>> CreateBillingPixAsync()
    {
        var client = httpClientFactory.CreateClient(ClientName);
        // new { } serializes to the empty object {}, so the POST carries a JSON body even though
        // there is nothing to send.
        return SendJsonAsync<BillingPixResponse>(client, HttpMethod.Post, "/api/v1/company/billing/pix", new { }, "Erro ao gerar o Pix da mensalidade.");
    }

    public Task<ApiResult<CompanyPixResponse>> UpdatePixAsync(UpdateCompanyPixRequest request)
    {
        var client = httpClientFactory.CreateClient(ClientName);
        return SendJsonAsync<CompanyPixResponse>(client, HttpMethod.Put, "/api/v1/company/pix", request, "Erro ao salvar a chave Pix.");
    }

    public Task<ApiResult<CompanyResponse>> UpdateMenuProductOrderAsync(MenuProductOrder order)
    {
        var client = httpClientFactory.CreateClient(ClientName);
        // Wraps the order value in its request record so the server receives an object rather than
        // a bare value.
        var request = new UpdateCompanyMenuOrderRequest(order);
        return SendJsonAsync<CompanyResponse>(client, HttpMethod.Patch, "/api/v1/company/menu-order", request, "Erro ao salvar a ordem dos produtos.");
    }

    public Task<ApiResult<CompanyResponse>> UpdateOpeningHoursAsync(UpdateOpeningHoursRequest request)
    {
        var client = httpClientFactory.CreateClient(ClientName);
        return SendJsonAsync<CompanyResponse>(client, HttpMethod.Put, "/api/v1/company/opening-hours", request, "Erro ao salvar o horário de funcionamento.");
    }

    public async Task<ApiResult<CompanyResponse>> UpdateClosedAsync(bool closed)
    {
        try
        {
            var client = httpClientFactory.CreateClient(ClientName);

            // Serialized with DefaultOptions, so property names and casing in the body follow
            // those shared options rather than the record's C# names as written.
            var request = new UpdateCompanyClosedRequest(closed);
            var json = JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PatchAsync("/api/v1/company/closed", content);

            if (!response.IsSuccessStatusCode)
            {
                var (message, _) = await ExtractErrorDetailAsync(response);
                return ApiResult<CompanyResponse>.Fail(message);
            }

            var resultJson = await response.Content.ReadAsStringAsync();
            var company = JsonSerializer.Deserialize<CompanyResponse>(resultJson, JsonConfiguration.DefaultOptions);

            return company is not null
                ? ApiResult<CompanyResponse>.Ok(company)
                : ApiResult<CompanyResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<CompanyResponse>.Fail($"Erro ao salvar o fechamento de hoje. {ErrorText.Of(ex)}");
        }
    }

    public async Task<ApiResult<CompanyResponse>> UpdateCashAutoCloseAsync(TimeOnly? time)
    {
        try
        {
            var client = httpClientFactory.CreateClient(ClientName);

            // A null time is put into the request as is; how a null is written in the body depends
            // on DefaultOptions.
            var request = new UpdateCashAutoCloseRequest(time);
            var json = JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PatchAsync("/api/v1/company/cash-auto-close", content);

            if (!response.IsSuccessStatusCode)
            {
                var (message, _) = await ExtractErrorDetailAsync(response);
                return ApiResult<CompanyResponse>.Fail(message);
            }

            var resultJson = await response.Content.ReadAsStringAsync();
            var company = JsonSerializer.Deserialize<CompanyResponse>(resultJson, JsonConfiguration.DefaultOptions);

            return company is not null
                ? ApiResult<CompanyResponse>.Ok(company)
                : ApiResult<CompanyResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<CompanyResponse>.Fail($"Erro ao salvar o fechamento automático do caixa. {ErrorText.Of(ex)}");
        }
    }

    public async Task<ApiResult<CompanyResponse>> UpdateCashAutoOpenAsync(bool autoOpen)
    {
        try
        {
            var client = httpClientFactory.CreateClient(ClientName);

            var request = new UpdateCashAutoOpenRequest(autoOpen);
            var json = JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PatchAsync("/api/v1/company/cash-auto-open", content);

            if (!response.IsSuccessStatusCode)
            {
                var (message, _) = await ExtractErrorDetailAsync(response);
                return ApiResult<CompanyResponse>.Fail(message);
            }

            var resultJson = await response.Content.ReadAsStringAsync();
            var company = JsonSerializer.Deserialize<CompanyResponse>(resultJson, JsonConfiguration.DefaultOptions);

            return company is not null
                ? ApiResult<CompanyResponse>.Ok(company)
                : ApiResult<CompanyResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<CompanyResponse>.Fail($"Erro ao salvar a abertura automática do caixa. {ErrorText.Of(ex)}");
        }
    }

    public async Task<ApiResult<CompanyResponse>> UpdateAutoAcceptOrdersAsync(bool autoAcceptOrders)
    {
        try
        {
            var client = httpClientFactory.CreateClient(ClientName);

            // Same anonymous-object pattern as the color update, so the key is literally
            // "autoAcceptOrders" regardless of DefaultOptions.
            var body = JsonSerializer.Serialize(new { autoAcceptOrders });
            using var content = new StringContent(body, Encoding.UTF8, "application/json");

            var response = await client.PatchAsync("/api/v1/company/auto-accept", content);

            if (!response.IsSuccessStatusCode)
            {
                var (message, _) = await ExtractErrorDetailAsync(response);
                return ApiResult<CompanyResponse>.Fail(message);
            }

            var resultJson = await response.Content.ReadAsStringAsync();
            var company = JsonSerializer.Deserialize<CompanyResponse>(resultJson, JsonConfiguration.DefaultOptions);

            return company is not null
                ? ApiResult<CompanyResponse>.Ok(company)
                : ApiResult<CompanyResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<CompanyResponse>.Fail($"Erro ao salvar o aceite automático. {ErrorText.Of(ex)}");
        }
    }

    public Task<ApiResult<CompanyResponse>> UpdateCompanyLogoAsync(Stream logoStream, string fileName, string contentType)
    {
        // The "logo" field name becomes both the form part name and the URL segment, giving PUT
        // /api/v1/company/logo.
        return UploadImageAsync("logo", logoStream, fileName, contentType, "Erro ao salvar a logo.");
    }

    public Task<ApiResult<CompanyResponse>> UpdateCoverAsync(Stream coverStream, string fileName, string contentType)
    {
        // With "cover" the request becomes PUT /api/v1/company/cover with a part named "cover".
        return UploadImageAsync("cover", coverStream, fileName, contentType, "Erro ao salvar a capa.");
    }

    public Task<ApiResult<bool>> RemoveCoverAsync()
    {
        var client = httpClientFactory.CreateClient(ClientName);
        // DeleteJsonAsync yields an ApiResult<bool>, so success carries no updated company;
        // callers that show the cover must refresh it themselves.
        return DeleteJsonAsync(client, "/api/v1/company/cover", "Erro ao remover a capa.");
    }

    public Task<ApiResult<CompanyResponse>> UpdateCoverFocusAsync(UpdateCompanyCoverFocusRequest request)
    {
        var client = httpClientFactory.CreateClient(ClientName);
        return SendJsonAsync<CompanyResponse>(client, HttpMethod.Patch, "/api/v1/company/cover/focus", request, "Erro ao salvar o ajuste da capa.");
    }

    public Task<ApiResult<CompanyResponse>> UpdateMenuNoticeAsync(string? notice)
    {
        var client = httpClientFactory.CreateClient(ClientName);
        // A null notice is passed through inside the request record rather than being rejected
        // here.
        var request = new UpdateCompanyNoticeRequest(notice);
        return SendJsonAsync<CompanyResponse>(client, HttpMethod.Patch, "/api/v1/company/notice", request, "Erro ao salvar o aviso.");
    }

    /// <summary>
    /// Shared upload path for logo and cover: field names the multipart part and the route segment,
    /// and failure is the message prefix used when an exception is caught.
    /// </summary>
    private async Task<ApiResult<CompanyResponse>> UploadImageAsync(string field, Stream stream, string fileName, string contentType, string failure)
    {
        try
        {
            var client = httpClientFactory.CreateClient(ClientName);
            using var form = new MultipartFormDataContent();

            // Rewinds seekable streams for the same reason as in UpdateCompanyAsync; a
            // non-seekable stream is sent from its current position.
            if (stream.CanSeek) stream.Position = 0;

            var content = new StreamContent(stream);
            // Unlike UpdateCompanyAsync there is no default content type, so the caller's
            // contentType string is used directly in the header.
            content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            form.Add(content, field, fileName);

            // PUT replaces the image; the response is the whole updated company, deserialized
            // below like the other updates.
            var response = await client.PutAsync($"{CompanyUrl}/{field}", form);

            if (!response.IsSuccessStatusCode)
            {
                var (message, _) = await ExtractErrorDetailAsync(response);
                return ApiResult<CompanyResponse>.Fail(message);
            }

            var json = await response.Content.ReadAsStringAsync();
            var company = JsonSerializer.Deserialize<CompanyResponse>(json, JsonConfiguration.DefaultOptions);

            return company is not null
                ? ApiResult<CompanyResponse>.Ok(company)
                : ApiResult<CompanyResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<CompanyResponse>.Fail($"{failure} {ErrorText.Of(ex)}");
        }
    }

    /// <summary>
    /// Maps the profile request onto multipart parts named after its properties via nameof, so
    /// renaming a property also renames the field the server receives.
    /// </summary>
    private static void AddCompanyFields(MultipartFormDataContent form, UpdateCompanyRequest r)
    {
        // Local helper that skips null values, so a null string is omitted from the form rather
        // than sent as an empty part.
        void Add(string name, string? value)
        {
            if (value is not null)
                form.Add(new StringContent(value), name);
        }

        Add(nameof(r.Name), r.Name);
        Add(nameof(r.TradeName), r.TradeName);
        Add(nameof(r.CGC), r.CGC);
        Add(nameof(r.Phone), r.Phone);
        Add(nameof(r.Email), r.Email);
        Add(nameof(r.Instagram), r.Instagram);
        Add(nameof(r.Facebook), r.Facebook);
        Add(nameof(r.Address), r.Address);
        Add(nameof(r.AddressNumber), r.AddressNumber);
        Add(nameof(r.AddressDistrict), r.AddressDistrict);
        Add(nameof(r.AddressComplement), r.AddressComplement);
        Add(nameof(r.ZipCode), r.ZipCode);
        // CityId is only sent when it has a value; a missing city leaves the field out rather than
        // sending an empty string.
        if (r.CityId.HasValue) Add(nameof(r.CityId), r.CityId.Value.ToString());
        // Formats with the invariant culture so a fee of 5.5 is sent as "5.5"; under a pt-BR
        // culture plain ToString would give "5,5".
        Add(nameof(r.DeliveryFee), r.DeliveryFee.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Add(nameof(r.MinimumOrderValue), r.MinimumOrderValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Add(nameof(r.EstimatedDeliveryTimeMinutes), r.EstimatedDeliveryTimeMinutes.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // Writes lowercase "true"/"false" literals, since bool.ToString would give "True"/"False".
        Add(nameof(r.IsDeliveryEnabled), r.IsDeliveryEnabled ? "true" : "false");
        Add(nameof(r.UseFreeDeliveryAboveMinimum), r.UseFreeDeliveryAboveMinimum ? "true" : "false");
        Add(nameof(r.FreeDeliveryMinimumValue), r.FreeDeliveryMinimumValue.ToString(System.Globalization.CultureInfo.InvariantCulture));

        // Adds one part per method, all under the same name, so the server receives a repeated
        // field; each value is the item's ToString text. A null list and an empty list both send
        // no part at all.
        if (r.PayOnDeliveryMethods is not null)
        {
            foreach (var method in r.PayOnDeliveryMethods)
                form.Add(new StringContent(method.ToString()), nameof(r.PayOnDeliveryMethods));
        }

        // Closed is optional on this request: when it has no value the field is left out of the
        // form.
        if (r.Closed.HasValue)
            Add(nameof(r.Closed), r.Closed.Value ? "true" : "false");
    }

    /// <summary>
    /// Pages start at 1 by default, so the defaults request
    /// "/api/v1/banner?pageIndex=1&amp;pageSize=20"; the values are not range-checked here.
    /// </summary>
    public async Task<PaginationResult<BannerResponse>?> GetBannersAsync(int pageIndex = 1, int pageSize = 20)
    {
        var client = httpClientFactory.CreateClient(ClientName);
        var response = await client.GetAsync($"{BannerUrl}?pageIndex={pageIndex}&pageSize={pageSize}");
        // Like GetCompanyAsync, a non-success status gives null, while thrown exceptions are not
        // caught.
        if (!response.IsSuccessStatusCode) return null;

        var json = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<PaginationResult<BannerResponse>>(json, JsonConfiguration.DefaultOptions);
    }

    public async Task<ApiResult<BannerResponse>> CreateBannerAsync(CreateBannerRequest request)
    {
        // Creating a banner requires an image, so a missing stream fails right away without any
        // request being made.
        if (request.ImageStream is null)
            return ApiResult<BannerResponse>.Fail("Selecione uma imagem para o banner.");

        try
        {
            var client = httpClientFactory.CreateClient(ClientName);
            using var formData = new MultipartFormDataContent();

            // Writes title, subtitle, order, dates, caption flag and linked product before the
            // file part.
            AddBannerCommonFields(formData, request.Title, request.Subtitle, request.Order, request.StartDate, request.EndDate, request.ShowCaption, request.LinkedProductId);

            if (request.ImageStream.CanSeek) request.ImageStream.Position = 0;
            var fileContent = new StreamContent(request.ImageStream);
            // Falls back to image/jpeg and "banner.jpg" when the request has no type or file name;
            // the part is always named "ImageFile".
            fileContent.Headers.ContentType = new MediaTypeHeaderValue(request.ContentType ?? "image/jpeg");
            formData.Add(fileContent, "ImageFile", request.FileName ?? "banner.jpg");

            var response = await client.PostAsync(BannerUrl, formData);

            if (!response.IsSuccessStatusCode)
            {
                // Banner calls use the message-only error extraction, so no per-field errors are
                // returned.
                var error = await ExtractErrorMessageAsync(response);
                return ApiResult<BannerResponse>.Fail(error);
            }

            var json = await response.Content.ReadAsStringAsync();
            var banner = JsonSerializer.Deserialize<BannerResponse>(json, JsonConfiguration.DefaultOptions);

            return banner is not null
                ? ApiResult<BannerResponse>.Ok(banner)
                : ApiResult<BannerResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<BannerResponse>.Fail($"Erro ao criar banner. {ErrorText.Of(ex)}");
        }
    }

    public async Task<ApiResult<BannerResponse>> UpdateBannerAsync(long id, UpdateBannerRequest request)
    {
        try
        {
            var client = httpClientFactory.CreateClient(ClientName);
            using var formData = new MultipartFormDataContent();

            AddBannerCommonFields(formData, request.Title, request.Subtitle, request.Order, request.StartDate, request.EndDate, request.ShowCaption, request.LinkedProductId);
            // Active is only sent on update; bool.ToString gives "True", so ToLower turns it into
            // "true" to match the other boolean fields.
            formData.Add(new StringContent(request.Active.ToString().ToLower()), nameof(request.Active));

            // On update the image is optional: with no stream, no ImageFile part is sent.
            if (request.ImageStream is not null)
            {
                if (request.ImageStream.CanSeek) request.ImageStream.Position = 0;
                var fileContent = new StreamContent(request.ImageStream);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(request.ContentType ?? "image/jpeg");
                formData.Add(fileContent, "ImageFile", request.FileName ?? "banner.jpg");
            }

            // PATCHes the banner by id, e.g. id 7 goes to "/api/v1/banner/7".
            var response = await client.PatchAsync($"{BannerUrl}/{id}", formData);

            if (!response.IsSuccessStatusCode)
            {
                var error = await ExtractErrorMessageAsync(response);
                return ApiResult<BannerResponse>.Fail(error);
            }

            var json = await response.Content.ReadAsStringAsync();
            var banner = JsonSerializer.Deserialize<BannerResponse>(json, JsonConfiguration.DefaultOptions);

            return banner is not null
                ? ApiResult<BannerResponse>.Ok(banner)
                : ApiResult<BannerResponse>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.");
        }
        catch (Exception ex)
        {
            return ApiResult<BannerResponse>.Fail($"Erro ao atualizar banner. {ErrorText.Of(ex)}");
        }
    }

    public async Task<ApiResult<bool>> DeleteBannerAsync(long id)
    {
        try
        {
            var client = httpClientFactory.CreateClient(ClientName);
            var response = await client.DeleteAsync($"{BannerUrl}/{id}");

            if (!response.IsSuccessStatusCode)
            {
                var error = await ExtractErrorMessageAsync(response);
                return ApiResult<bool>.Fail(error);
            }

            // Success is based on the status code alone; the response body is not read.
            return ApiResult<bool>.Ok(true);
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail($"Erro ao remover banner. {ErrorText.Of(ex)}");
        }
    }

    /// <summary>
    /// Shared by create and update so both send the same field names for the banner's common data.
    /// </summary>
    private static void AddBannerCommonFields(MultipartFormDataContent formData, string title, string? subtitle, int order, DateOnly startDate, DateOnly? endDate, bool showCaption, Guid? linkedProductId)
    {
        formData.Add(new StringContent(title), "Title");
        // A null subtitle is sent as an empty string rather than omitted, unlike the nullable
        // fields of the company form.
        formData.Add(new StringContent(subtitle ?? string.Empty), "Subtitle");
        formData.Add(new StringContent(order.ToString()), "Order");
        // The "O" round-trip format of a DateOnly gives year-month-day text that does not depend
        // on the current culture.
        formData.Add(new StringContent(startDate.ToString("O")), "StartDate");
        formData.Add(new StringContent(showCaption ? "true" : "false"), "ShowCaption");
        // The linked product and end date are added only when present, so an absent value means
        // the field is missing from the form rather than empty.
        if (linkedProductId.HasValue) formData.Add(new StringContent(linkedProductId.Value.ToString()), "LinkedProductId");
        if (endDate.HasValue) formData.Add(new StringContent(endDate.Value.ToString("O")), "EndDate");
    }
}
