/*
 * Portuguese messages for payments. They cover setup and failures for Mercado Pago, SumUp and
 * InfinitePay, amount limits, which online and on-delivery methods are available, status rules for
 * refund, confirm and cancel, and webhook signatures.
 */
namespace RalriVan.Shared.Constants;

public static class PaymentErrorMessage
{
    public const string MercadoPagoNotConfiguredMessage = "MercadoPago não configurado";
    public const string PaymentNotFoundMessage = "Pagamento não encontrado";
    public const string MercadoPagoApiErrorMessage = "O Mercado Pago não aceitou o pagamento. Confira os dados ou use outra forma de pagamento.";
    public const string OrderAlreadyPaid = "Este pedido já possui um pagamento aprovado";
    public const string InvalidCardType = "Tipo de cartão inválido.";
    /// <summary>
    /// Giving cash back to a customer requires an open cash register.
    /// </summary>
    public const string CashRefundNeedsOpenRegisterMessage = "Abra o caixa para devolver o dinheiro ao cliente.";
    public const string SumUpNotConfiguredMessage = "SumUp sem chave de API. Informe a chave em Pagamentos.";
    /// <summary>
    /// SumUp accepts only PIX and card, as worded.
    /// </summary>
    public const string SumUpMethodNotSupportedMessage = "O SumUp aceita só PIX e cartão.";
    public const string SumUpCheckoutFailedMessage = "Não foi possível criar a cobrança no SumUp.";
    public const string SumUpInvalidKeyMessage = "A chave de API do SumUp é inválida. Confira em Pagamentos.";
    public const string SumUpNotAllowedMessage = "Sua conta SumUp não está liberada para pagamentos online.";
    public const string SumUpErrorMessage = "O SumUp não aceitou o pagamento agora. Tente de novo ou use outra forma de pagamento.";
    public const string OnlineMethodUnavailable = "Método de pagamento online indisponível.";
    /// <summary>
    /// Takes the attempted amount in {0} and the remaining order value in {1}, with no format
    /// specifier, so numbers appear in their default culture form.
    /// </summary>
    public const string AmountExceedsRemaining = "Valor do pagamento ({0}) ultrapassa o valor restante do pedido ({1}).";
    public const string InvalidAmount = "Valor do pagamento deve ser maior que zero.";
    /// <summary>
    /// Says the payment stays with the platform that delivers the order.
    /// </summary>
    public const string PlatformCollects = "O pagamento deste pedido fica com a plataforma, que faz a entrega.";
    /// <summary>
    /// Reports that the order exists even though the online payment could not be generated.
    /// </summary>
    public const string CheckoutPaymentFailed = "Pedido criado, mas não foi possível gerar o pagamento online agora.";
    public const string PayOnDeliveryUnavailable = "Essa forma de pagamento na entrega não está disponível.";
    public const string PixKeyUpfrontUnavailable = "O pagamento com PIX pelo cardápio não está disponível. Escolha outra forma.";
    /// <summary>
    /// {0} takes the payment method that has no gateway configured.
    /// </summary>
    public const string NoGatewayForMethod = "Nenhum gateway de pagamento configurado para {0}.";
    public const string TableNotInformed = "Mesa não informada.";
    /// <summary>
    /// Each status rule puts the current status in {0}: a refund needs an approved payment, and
    /// confirming or cancelling needs a pending one.
    /// </summary>
    public const string OnlyApprovedCanBeRefunded = "Apenas pagamentos aprovados podem ser estornados. Status atual: {0}.";
    public const string OnlyPendingCanBeConfirmed = "Apenas pagamentos pendentes podem ser confirmados. Status atual: {0}.";
    public const string OnlyPendingCanBeCancelled = "Apenas pagamentos pendentes podem ser cancelados. Status atual: {0}.";
    /// <summary>
    /// The signature texts tell an invalid signature apart from a missing one.
    /// </summary>
    public const string InvalidWebhookSignature = "Assinatura do webhook inválida.";
    public const string MissingWebhookSignature = "Assinatura do webhook ausente.";
    /// <summary>
    /// InfinitePay setup needs a handle entered under Gateways.
    /// </summary>
    public const string InfinitePayNotConfigured = "InfinitePay não configurado (informe o handle em Gateways).";
    public const string InfinitePayLinkFailed = "Não foi possível gerar o link de pagamento InfinitePay.";
    public const string InfinitePayChargeFailed = "O InfinitePay não gerou a cobrança. Tente de novo ou use outra forma de pagamento.";
}
