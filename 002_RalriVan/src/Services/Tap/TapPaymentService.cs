using System.Collections.Concurrent;
using System.Web;
using Microsoft.Maui.ApplicationModel;
using RalriVan.Services.Tap.Interfaces;
using RalriVan.Shared.Enums;

namespace RalriVan.Services.Tap;

/// <summary>
/// Cobrança por aproximação no app do gateway instalado no aparelho. O app é aberto por link com o
/// valor, a forma (credit/debit), as parcelas e o id da cobrança; ao terminar ele abre o link de
/// retorno deste app com o mesmo id, o NSU e, se não concluiu, o aviso — que chega em
/// <see cref="HandleResult"/> e conclui a cobrança que espera por ele.
/// </summary>
public class TapPaymentService : ITapPaymentService
{
    /// <summary>Link de retorno que o app do gateway abre com o resultado.</summary>
    private const string ResultUrl = "degust://tap-result";

    /// <summary>Cobranças aguardando o retorno do app do gateway, pelo id enviado a ele.</summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<TapResult>> _pending = new();

    /// <summary>
    /// Os apps de gateway com Tap (o celular como maquininha) só existem no Android.
    /// </summary>
    public bool IsSupported => OperatingSystem.IsAndroid();

    public async Task<TapResult> ChargeAsync(GatewayType provider, long amountCents, string paymentMethod, int installments, string orderId)
    {
        if (!IsSupported)
            return new TapResult(false, "Pagamento por aproximação não está disponível neste aparelho.", null);

        var result = new TaskCompletionSource<TapResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending[orderId] = result;

        // Cada gateway atende no aparelho pelo esquema com o seu nome (ex.: infinitepay://tap).
        var link = $"{provider.ToString().ToLowerInvariant()}://tap"
                   + $"?amount={amountCents}"
                   + $"&payment_method={Uri.EscapeDataString(paymentMethod)}"
                   + $"&installments={installments}"
                   + $"&order_id={Uri.EscapeDataString(orderId)}"
                   + $"&result_url={Uri.EscapeDataString(ResultUrl)}";
        if (!await Launcher.Default.TryOpenAsync(link))
        {
            _pending.TryRemove(orderId, out _);
            return new TapResult(false, $"O app {provider} não está instalado neste aparelho.", null);
        }

        return await result.Task;
    }

    public void HandleResult(Uri uri)
    {
        var query = HttpUtility.ParseQueryString(uri.Query);
        // Um retorno sem id, ou de uma cobrança que já não espera, não tem a quem entregar.
        if (query["order_id"] is not { } orderId || !_pending.TryRemove(orderId, out var result))
            return;

        var nsu = query["nsu"];
        var warning = query["warning"];
        result.TrySetResult(new TapResult(
            string.IsNullOrEmpty(warning) && !string.IsNullOrEmpty(nsu),
            string.IsNullOrEmpty(warning) ? null : warning,
            string.IsNullOrEmpty(nsu) ? null : nsu));
    }
}
