/*
 * Turns payment-flow failures into UserFriendlyExceptions, from gateway setup and external
 * responses to amount checks, payment status rules and webhook signatures. Each public helper
 * throws, and the UserFriendlyException return type only lets a call stand where an expression is
 * needed. Fixed sentences go in as both texts. Helpers that take values format them first,
 * rendering amounts as currency through BrazilCulture.Value and statuses and methods through their
 * Names classes.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Rules;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class PaymentException
{
    /// <summary>
    /// Internal rather than BadRequest marks missing MercadoPago setup as a server-side
    /// configuration gap, not a problem with the request.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowPaymentMercadoPagoNotConfigured()
        => throw new UserFriendlyException(ErrorCode.Internal, "MercadoPago não configurado", "MercadoPago não configurado");
    
    /// <summary>
    /// The constructor receives detail first and message second, the reverse of this method's own
    /// parameter order, so position decides which text lands in which slot.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowSumUp(string message, string detail)
        => throw new UserFriendlyException(ErrorCode.BadRequest, detail, message);

    /// <summary>
    /// CashRegisterClosed is a dedicated code for a cash refund attempted while no register is
    /// open.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCashRefundNeedsOpenRegister()
        => throw new UserFriendlyException(ErrorCode.CashRegisterClosed, "Abra o caixa para devolver o dinheiro ao cliente.", "Abra o caixa para devolver o dinheiro ao cliente.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowPaymentNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Pagamento não encontrado", "Pagamento não encontrado");
    
    /// <summary>
    /// ExternalServiceError keeps a refusal by Mercado Pago apart from this application's own
    /// validation errors.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowPaymentMercadoPagoApiError()
        => throw new UserFriendlyException(ErrorCode.ExternalServiceError, "O Mercado Pago não aceitou o pagamento. Confira os dados ou use outra forma de pagamento.", "O Mercado Pago não aceitou o pagamento. Confira os dados ou use outra forma de pagamento.");
    
    [DoesNotReturn]
    public static UserFriendlyException ThrowOnlineMethodUnavailable()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Método de pagamento online indisponível.", "Método de pagamento online indisponível.");

    /// <summary>
    /// AmountExceedsRemaining is called twice, once per text argument, and both calls yield the
    /// same sentence; amount 50 with remaining 30 names both values as currency.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowAmountExceedsRemaining(decimal amount, decimal remaining)
        => throw new UserFriendlyException(ErrorCode.BadRequest, AmountExceedsRemaining(amount, remaining), AmountExceedsRemaining(amount, remaining));

    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidAmount()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Valor do pagamento deve ser maior que zero.", "Valor do pagamento deve ser maior que zero.");
    
    [DoesNotReturn]
    public static UserFriendlyException ThrowPayOnDeliveryUnavailable()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Essa forma de pagamento na entrega não está disponível.", "Essa forma de pagamento na entrega não está disponível.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowPixKeyUpfrontUnavailable()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "O pagamento com PIX pelo cardápio não está disponível. Escolha outra forma.", "O pagamento com PIX pelo cardápio não está disponível. Escolha outra forma.");

    /// <summary>
    /// The text says the platform, which handles the delivery, collects this order's payment, so
    /// the store cannot take it.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowPlatformCollects()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "O pagamento deste pedido fica com a plataforma, que faz a entrega.", "O pagamento deste pedido fica com a plataforma, que faz a entrega.");

    /// <summary>
    /// PaymentMethodNames.Full supplies the method's name, and the interpolation runs once per text
    /// argument.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowNoGatewayForMethod(PaymentMethod method)
        => throw new UserFriendlyException(ErrorCode.BadRequest, $"Nenhum gateway de pagamento configurado para {PaymentMethodNames.Full(method)}.", $"Nenhum gateway de pagamento configurado para {PaymentMethodNames.Full(method)}.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowTableNotInformed()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Mesa não informada.", "Mesa não informada.");

    /// <summary>
    /// The three status helpers below share one shape: fixed text names the required status, and
    /// PaymentStatusNames.Of appends the current one.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowOnlyApprovedCanBeRefunded(PaymentStatus status)
        => throw new UserFriendlyException(ErrorCode.BadRequest, $"Apenas pagamentos aprovados podem ser estornados. Status atual: {PaymentStatusNames.Of(status)}.", $"Apenas pagamentos aprovados podem ser estornados. Status atual: {PaymentStatusNames.Of(status)}.");
    
    [DoesNotReturn]
    public static UserFriendlyException ThrowOnlyPendingCanBeConfirmed(PaymentStatus status)
        => throw new UserFriendlyException(ErrorCode.BadRequest, $"Apenas pagamentos pendentes podem ser confirmados. Status atual: {PaymentStatusNames.Of(status)}.", $"Apenas pagamentos pendentes podem ser confirmados. Status atual: {PaymentStatusNames.Of(status)}.");
    
    [DoesNotReturn]
    public static UserFriendlyException ThrowOnlyPendingCanBeCancelled(PaymentStatus status)
        => throw new UserFriendlyException(ErrorCode.BadRequest, $"Apenas pagamentos pendentes podem ser cancelados. Status atual: {PaymentStatusNames.Of(status)}.", $"Apenas pagamentos pendentes podem ser cancelados. Status atual: {PaymentStatusNames.Of(status)}.");
    
    /// <summary>
    /// An invalid and a missing webhook signature both map to Unauthorized but get separate texts.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidWebhookSignature()
        => throw new UserFriendlyException(ErrorCode.Unauthorized, "Assinatura do webhook inválida.", "Assinatura do webhook inválida.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowMissingWebhookSignature()
        => throw new UserFriendlyException(ErrorCode.Unauthorized, "Assinatura do webhook ausente.", "Assinatura do webhook ausente.");

    /// <summary>
    /// Like ThrowSumUp, detail goes to the constructor before message, the reverse of the parameter
    /// order.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowInfinitePay(string message, string detail)
        => throw new UserFriendlyException(ErrorCode.BadRequest, detail, message);

    /// <summary>
    /// Private formatter used only by ThrowAmountExceedsRemaining; the "C" format under
    /// BrazilCulture.Value prints each value with that culture's currency symbol and decimal
    /// digits.
    /// </summary>
    private static string AmountExceedsRemaining(decimal amount, decimal remaining)
        => $"Valor do pagamento ({amount.ToString("C", BrazilCulture.Value)}) ultrapassa o valor restante do pedido ({remaining.ToString("C", BrazilCulture.Value)}).";
    
    /// <summary>
    /// Conflict signals an order that already holds an approved payment.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderAlreadyPaid()
        => throw new UserFriendlyException(ErrorCode.Conflict, "Este pedido já possui um pagamento aprovado", "Este pedido já possui um pagamento aprovado");
}
