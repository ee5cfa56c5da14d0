using RalriVan.Shared.Enums;

namespace RalriVan.Services.Tap.Interfaces;

/// <summary>
/// Cobrança do pedido pelo app do gateway de pagamento. O resultado volta por URL e é
/// processado por <see cref="ITapPaymentService.HandleResult"/>.
/// </summary>
public interface ITapPaymentService
{
    /// <summary>
    /// Check this before calling ChargeAsync; on some platforms there is no gateway app.
    /// </summary>
    bool IsSupported { get; }

    /// <summary>
    /// The amount is in whole cents, so 12.50 is passed as 1250.
    /// </summary>
    Task<TapResult> ChargeAsync(GatewayType provider, long amountCents, string paymentMethod, int installments, string orderId);

    /// <summary>Chamado quando o gateway devolve o resultado da cobrança.</summary>
    void HandleResult(Uri uri);
}

/// <summary>
/// Resultado da cobrança no app do gateway. Warning traz o motivo quando não foi concluída; Nsu
/// identifica a transação aprovada.
/// </summary>
public sealed record TapResult(bool Success, string? Warning, string? Nsu);
