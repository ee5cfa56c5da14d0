/*
 * Client for the server's iFood integration endpoints under /api/v1/ifood. Each public method
 * creates a named HttpClient and builds a relative path. Caller-supplied string ids are escaped
 * with Uri.EscapeDataString, while Guid order ids are inserted as they are. Most methods then hand
 * the request to the shared helpers GetJsonAsync, GetResultAsync, SendJsonAsync or
 * DeleteJsonAsync, together with the user-facing failure text to use. GetDisputeEvidenceAsync does
 * its own download and wraps the file as a data URL, and the private PostAsync serves the dispute
 * actions that only need success or the server's error. No state is kept between calls.
 */
using System.Net.Http.Json;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Shared.Models.IFood;
using RalriVan.Utilities;

namespace RalriVan.Services.IFood;

public class IFoodApiService : BaseService, IIFoodApiService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private const string BaseUrl = "/api/v1/ifood";

    public IFoodApiService(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Returns the deserialized value directly rather than an ApiResult, so this call carries no
    /// failure message back to the caller.
    /// </summary>
    public async Task<IFoodConnectionResponse> GetConnectionAsync() =>
        await GetJsonAsync<IFoodConnectionResponse>(_httpClientFactory.CreateClient(ClientName), $"{BaseUrl}/connection");

    public Task<ApiResult<IFoodStoreResponse>> GetStoreAsync()
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return GetResultAsync<IFoodStoreResponse>(http, $"{BaseUrl}/store",
            "Não foi possível falar com o servidor da integração iFood agora. Tente de novo.");
    }

    public Task<ApiResult<IFoodPauseResponse>> PauseAsync(IFoodPauseRequest request)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return SendJsonAsync<IFoodPauseResponse>(http, HttpMethod.Post, $"{BaseUrl}/store/pauses", request,
            "Erro ao pausar a loja no iFood.");
    }

    /// <summary>
    /// The pause id is escaped so it stays a single path segment. For example, an id of a/b is sent
    /// as a%2Fb instead of adding a path level.
    /// </summary>
    public Task<ApiResult<bool>> ResumeAsync(string pauseId)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return DeleteJsonAsync(http, $"{BaseUrl}/store/pauses/{Uri.EscapeDataString(pauseId)}",
            "Erro ao remover a pausa no iFood.");
    }

    public async Task<IFoodPricingResponse> GetPricingAsync() =>
        await GetJsonAsync<IFoodPricingResponse>(_httpClientFactory.CreateClient(ClientName), $"{BaseUrl}/pricing");

    public Task<ApiResult<IFoodPricingResponse>> SavePricingAsync(IFoodPricingRequest request)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return SendJsonAsync<IFoodPricingResponse>(http, HttpMethod.Put, $"{BaseUrl}/pricing", request,
            "Erro ao salvar os preços do iFood.");
    }

    /// <summary>
    /// Sends PATCH to the rule sub-path, while SavePricingAsync sends PUT to /pricing. Both read
    /// back the whole IFoodPricingResponse.
    /// </summary>
    public Task<ApiResult<IFoodPricingResponse>> SetPriceRuleAsync(IFoodPriceRuleChangeRequest request)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return SendJsonAsync<IFoodPricingResponse>(http, HttpMethod.Patch, $"{BaseUrl}/pricing/rule", request,
            "Erro ao salvar a margem do iFood.");
    }

    public Task<ApiResult<IFoodMenuImportStatusResponse>> GetImportStatusAsync()
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        // Shares its path with ImportCatalogAsync: GET here reads the import status, and POST
        // there starts an import.
        return GetResultAsync<IFoodMenuImportStatusResponse>(http, $"{BaseUrl}/catalog/import",
            "Não foi possível falar com o servidor da integração iFood agora. Tente de novo.");
    }

    public Task<ApiResult<IFoodMenuImportResponse>> ImportCatalogAsync()
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        // The empty anonymous object serializes to {}, so the POST still carries a JSON body even
        // though no fields are needed.
        return SendJsonAsync<IFoodMenuImportResponse>(http, HttpMethod.Post, $"{BaseUrl}/catalog/import", new { },
            "Não foi possível ler o cardápio do iFood agora. Tente de novo em instantes.");
    }

    public Task<ApiResult<IFoodSyncResponse>> SyncCatalogAsync()
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return SendJsonAsync<IFoodSyncResponse>(http, HttpMethod.Post, $"{BaseUrl}/sync-catalog", new { },
            "Erro ao enviar o cardápio ao iFood.");
    }

    public Task<ApiResult<IFoodCatalogItemsResponse>> GetCatalogItemsAsync()
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return GetResultAsync<IFoodCatalogItemsResponse>(http, $"{BaseUrl}/catalog/items",
            "Erro ao buscar os itens no iFood.");
    }

    public Task<ApiResult<IFoodCatalogCheckResponse>> CheckCatalogAsync()
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return GetResultAsync<IFoodCatalogCheckResponse>(http, $"{BaseUrl}/catalog/check",
            "Erro ao conferir o cardápio no iFood.");
    }

    public Task<ApiResult<IFoodReviewSummaryResponse>> GetReviewSummaryAsync()
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return GetResultAsync<IFoodReviewSummaryResponse>(http, $"{BaseUrl}/reviews/summary",
            "Erro ao buscar a nota no iFood.");
    }

    public Task<ApiResult<IFoodReviewPageResponse>> GetReviewsAsync(IFoodReviewFilterRequest filter)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        // page and pageSize are always sent. Page 2 with size 20 and no dates gives
        // reviews?page=2&pageSize=20.
        var query = new List<string> { $"page={filter.Page}", $"pageSize={filter.PageSize}" };
        // Each date bound is added only when set. It is written in the round-trip "o" format and
        // escaped, because that text contains ':' characters that become %3A.
        if (filter.DateFrom is not null) query.Add($"dateFrom={Uri.EscapeDataString(filter.DateFrom.Value.ToString("o"))}");
        if (filter.DateTo is not null) query.Add($"dateTo={Uri.EscapeDataString(filter.DateTo.Value.ToString("o"))}");
        return GetResultAsync<IFoodReviewPageResponse>(http, $"{BaseUrl}/reviews?{string.Join('&', query)}",
            "Erro ao buscar as avaliações do iFood.");
    }

    public Task<ApiResult<IFoodReviewResponse>> GetReviewAsync(string reviewId)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return GetResultAsync<IFoodReviewResponse>(http, $"{BaseUrl}/reviews/{Uri.EscapeDataString(reviewId)}",
            "Erro ao abrir a avaliação.");
    }

    public Task<ApiResult<IFoodReviewResponse>> AnswerReviewAsync(string reviewId, string text)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return SendJsonAsync<IFoodReviewResponse>(http, HttpMethod.Post,
            $"{BaseUrl}/reviews/{Uri.EscapeDataString(reviewId)}/answers", new AnswerIFoodReviewRequest(text),
            "Erro ao responder a avaliação.");
    }

    public Task<ApiResult<bool>> ValidatePickupCodeAsync(Guid orderId, string code)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        // Uses SendJsonAsync with bool as the result type rather than PostAsync, whose Ok(true)
        // depends only on the status code.
        return SendJsonAsync<bool>(http, HttpMethod.Post, $"{BaseUrl}/orders/{orderId}/pickup-code",
            new ValidatePickupCodeRequest(code), "Erro ao validar o código de coleta.");
    }

    public async Task<List<RalriVan.Models.ReasonOption>> GetCancellationReasonsAsync(Guid orderId)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        // The ?? new() step turns a null result from the helper into an empty list.
        return await GetJsonAsync<List<RalriVan.Models.ReasonOption>>(http,
                   $"{BaseUrl}/orders/{orderId}/cancellation-reasons") ?? new();
    }

    public async Task<List<IFoodDisputeResponse>> GetOpenDisputesAsync()
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return await GetJsonAsync<List<IFoodDisputeResponse>>(http, $"{BaseUrl}/disputes") ?? new();
    }

    public Task<ApiResult<bool>> AcceptDisputeAsync(string disputeId, string reason)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        // Leaves the second argument of AcceptIFoodDisputeRequest null, so only the reason is
        // filled in.
        return PostAsync(http, $"{BaseUrl}/disputes/{Uri.EscapeDataString(disputeId)}/accept",
            new AcceptIFoodDisputeRequest(reason, null), "Erro ao aceitar a disputa.");
    }

    public Task<ApiResult<bool>> RejectDisputeAsync(string disputeId, string reason)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return PostAsync(http, $"{BaseUrl}/disputes/{Uri.EscapeDataString(disputeId)}/reject",
            new RejectIFoodDisputeRequest(reason), "Erro ao recusar a disputa.");
    }

    public async Task<ApiResult<DisputeEvidenceFile>> GetDisputeEvidenceAsync(string disputeId, string evidenceId)
    {
        try
        {
            var http = _httpClientFactory.CreateClient(ClientName);
            // The using declaration disposes the response when the method exits, after the body
            // has been read into the byte array.
            using var response = await http.GetAsync(
                $"{BaseUrl}/disputes/{Uri.EscapeDataString(disputeId)}/evidences/{Uri.EscapeDataString(evidenceId)}");
            if (!response.IsSuccessStatusCode)
                return ApiResult<DisputeEvidenceFile>.From(await ExtractErrorAsync(response));
            // Falls back to application/octet-stream when the server sends no Content-Type, so the
            // data URL always has a media type.
            var contentType = response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream";
            var bytes = await response.Content.ReadAsByteArrayAsync();
            // The whole body is held in memory and embedded as base64. For example, an image/png
            // body of bytes 1, 2, 3 becomes data:image/png;base64,AQID.
            return ApiResult<DisputeEvidenceFile>.Ok(new DisputeEvidenceFile(
                contentType, $"data:{contentType};base64,{Convert.ToBase64String(bytes)}"));
        }
        catch (Exception ex)
        {
            // Any exception from the request or the read becomes a failed result with the evidence
            // message prefix.
            return ApiResult<DisputeEvidenceFile>.Fail("Erro ao abrir a evidência. " + ErrorText.Of(ex));
        }
    }

    public Task<ApiResult<IFoodTrackingResponse>> GetTrackingAsync(Guid orderId)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return GetResultAsync<IFoodTrackingResponse>(http, $"{BaseUrl}/orders/{orderId}/tracking",
            "Erro ao consultar o rastreio.");
    }

    public Task<ApiResult<bool>> ProposeDisputeAlternativeAsync(string disputeId, IFoodDisputeAlternativeRequest request)
    {
        var http = _httpClientFactory.CreateClient(ClientName);
        return PostAsync(http, $"{BaseUrl}/disputes/{Uri.EscapeDataString(disputeId)}/alternative", request,
            "Erro ao enviar a contraproposta.");
    }

    /// <summary>
    /// Shared by accept, reject and the counterproposal. It serializes the body with
    /// PostAsJsonAsync using the shared options and treats any success status as Ok(true) without
    /// reading the reply. An error status goes through ExtractErrorAsync, and a thrown exception
    /// becomes the given failure text followed by the exception's text.
    /// </summary>
    private async Task<ApiResult<bool>> PostAsync(HttpClient http, string url, object body, string failure)
    {
        try
        {
            using var response = await http.PostAsJsonAsync(url, body, JsonConfiguration.DefaultOptions);
            return response.IsSuccessStatusCode
                ? ApiResult<bool>.Ok(true)
                : ApiResult<bool>.From(await ExtractErrorAsync(response));
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail(failure + " " + ErrorText.Of(ex));
        }
    }
}
