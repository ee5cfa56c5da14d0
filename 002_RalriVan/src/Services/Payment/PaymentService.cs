/*
 * Sends payment operations to the server's payment endpoints through an HTTP client from the
 * factory, and wraps each outcome in an ApiResult instead of throwing. CreateAsync has an offline
 * path: when the device is offline and the request names an order, in-person methods go to the
 * offline queue and every other method is refused. RefundAsync and ConfirmAsync refuse to run
 * while offline. SearchAsync and CancelAsync never check connectivity. Client name and error
 * parsing come from BaseService.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using RalriVan.Models;
using RalriVan.Services.Offline;
using RalriVan.Services.Payment.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;

namespace RalriVan.Services.Payment;

public partial class PaymentService : BaseService, IPaymentService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConnectivityService _connectivity;
    private readonly IOfflineOrderService _offline;
    /// <summary>
    /// Relative route root: search, create, cancel, refund and confirm all build their paths from
    /// it.
    /// </summary>
    private const string BaseUrl = "/api/v1/payment";

    public PaymentService(IHttpClientFactory httpClientFactory, IConnectivityService connectivity, IOfflineOrderService offline)
    {
        _httpClientFactory = httpClientFactory;
        _connectivity = connectivity;
        _offline = offline;
    }

    /// <summary>Pagamentos feitos presencialmente, dentro da loja: enfileiráveis sem conexão (fila única,
    /// sincronizados na reconexão). O que exige internet (cartão/PIX: gateway/webhook) nunca entra.</summary>
    private static bool IsOfflinePayable(PaymentMethod m) => PaymentMethodRules.IsInPerson(m);

    /// <summary>Sem conexão: o pagamento presencial entra na fila offline; o que depende do gateway é recusado.</summary>
    private async Task<ApiResult<PaymentProviderResponse>> OfflineOutcomeAsync(CreatePaymentRequest request) =>
        IsOfflinePayable(request.Method)
            ? ApiResult<PaymentProviderResponse>.Ok(await _offline.QueuePaymentAsync(request))
            : ApiResult<PaymentProviderResponse>.Fail("Sem conexão — offline só é possível registrar pagamentos presenciais.");

    /// <summary>
    /// Serializes and deserializes with JsonConfiguration.DefaultOptions. Any non-success status
    /// returns null. There is no try/catch, so network exceptions reach the caller.
    /// </summary>
    public async Task<PaginationResult<PaymentResponse>?> SearchAsync(PaymentFilterRequest filter)
    {
        var client = _httpClientFactory.CreateClient(ClientName);
        var content = new StringContent(JsonSerializer.Serialize(filter, JsonConfiguration.DefaultOptions), System.Text.Encoding.UTF8, "application/json");
        var resp = await client.PostAsync($"{BaseUrl}/search", content);

        return resp.IsSuccessStatusCode
            ? JsonSerializer.Deserialize<PaginationResult<PaymentResponse>>(await resp.Content.ReadAsStringAsync(), JsonConfiguration.DefaultOptions)
            : null;
    }

    /// <summary>
    /// Possible results: queued or refused while offline, Ok with the provider response, Fail with
    /// field errors, or Fail with a message.
    /// </summary>
    public async Task<ApiResult<PaymentProviderResponse>?> CreateAsync(CreatePaymentRequest request)
    {
        // Pagamento feito DEPOIS de a conexão dos aparelhos ter caído: continua no COMPUTADOR (a base),
        // que é quem registra/vende. Só pago presencialmente — fila única, sincronizado na volta.
        if (request.OrderId != Guid.Empty && !_connectivity.IsOnline) return await OfflineOutcomeAsync(request);

        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            // Uses the JSON extension's own serializer settings rather than
            // JsonConfiguration.DefaultOptions, which SearchAsync uses.
            var resp = await client.PostAsJsonAsync(BaseUrl, request);

            if (resp.IsSuccessStatusCode)
            {
                var data = await resp.Content.ReadFromJsonAsync<PaymentProviderResponse>();
                // A success status with an empty or null body is still reported as a failure.
                return data != null ? ApiResult<PaymentProviderResponse>.Ok(data) : ApiResult<PaymentProviderResponse>.Fail("Registro inválido.");
            }

            var err = await ExtractErrorDetailAsync(resp);
            // Keeps per-field validation errors when the server returned any; otherwise only the
            // message is passed on.
            return err.Fields is { Count: > 0 } ? ApiResult<PaymentProviderResponse>.FailWithFields(err.Message, err.Fields) : ApiResult<PaymentProviderResponse>.Fail(err.Message);
        }
        catch (Exception ex)
        {
            // Any exception, such as a timeout or a network failure, becomes a Fail with this
            // prefix and the exception text.
            return ApiResult<PaymentProviderResponse>.Fail("Erro ao registrar pagamento. " + ErrorText.Of(ex));
        }
    }

    public async Task<ApiResult<bool>> CancelAsync(Guid externalId)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            // Cancels with a DELETE to BaseUrl/{externalId} and keeps field errors like
            // CreateAsync does.
            var resp = await client.DeleteAsync($"{BaseUrl}/{externalId}");
            if (resp.IsSuccessStatusCode) return ApiResult<bool>.Ok(true);
            var err = await ExtractErrorDetailAsync(resp);
            return err.Fields is { Count: > 0 } ? ApiResult<bool>.FailWithFields(err.Message, err.Fields) : ApiResult<bool>.Fail(err.Message);
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail("Erro ao cancelar pagamento. " + ErrorText.Of(ex));
        }
    }

    public async Task<ApiResult<bool>> RefundAsync(Guid externalId)
    {
        // Estorno exige conexão com o servidor (sem fila).
        if (!_connectivity.IsOnline)
            return ApiResult<bool>.Fail("Estorno só pode ser feito com conexão com o servidor.");

        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            var resp = await client.PostAsync($"{BaseUrl}/{externalId}/refund", null);
            // Checked before the success test so that a 503 from the server gets the same message
            // as a local offline state.
            if (resp.StatusCode == HttpStatusCode.ServiceUnavailable)
                return ApiResult<bool>.Fail("Estorno só pode ser feito com conexão com o servidor.");
            if (resp.IsSuccessStatusCode) return ApiResult<bool>.Ok(true);
            var err = await ExtractErrorDetailAsync(resp);
            // Unlike create and cancel, field errors are dropped here and only the message is
            // returned.
            return ApiResult<bool>.Fail(err.Message);
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail("Erro ao estornar pagamento. " + ErrorText.Of(ex));
        }
    }

    public async Task<ApiResult<bool>> ConfirmAsync(Guid externalId)
    {
        if (!_connectivity.IsOnline)
            return ApiResult<bool>.Fail("Sem conexão com o servidor.");

        try
        {
            var client = _httpClientFactory.CreateClient(ClientName);
            // Confirms with a body-less POST to BaseUrl/{externalId}/confirm.
            var resp = await client.PostAsync($"{BaseUrl}/{externalId}/confirm", null);
            if (resp.IsSuccessStatusCode) return ApiResult<bool>.Ok(true);
            var err = await ExtractErrorDetailAsync(resp);
            return ApiResult<bool>.Fail(err.Message);
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail("Erro ao confirmar pagamento. " + ErrorText.Of(ex));
        }
    }
}
