/*
 * Portuguese messages for sending an order through a partner delivery service, covering
 * availability, order eligibility, quotes, address changes and cancellation reasons.
 */
namespace RalriVan.Shared.Constants;

public static class DeliveryErrorMessage
{
    public const string PartnerUnavailableMessage = "Este serviço de entrega não está ativado para esta loja.";
    public const string NotDeliveryMessage = "Este pedido não pode ser enviado por um serviço de entrega.";
    /// <summary>
    /// Same text as CourierErrorMessage.InvalidOrderStatusMessage: call the courier once the order
    /// is ready.
    /// </summary>
    public const string InvalidStatusMessage = "Chame o entregador quando o pedido estiver pronto.";
    public const string AlreadyRequestedMessage = "Este pedido já tem uma entrega em andamento.";
    public const string NotRequestedMessage = "Este pedido não tem entrega em andamento.";
    public const string QuoteFailedMessage = "Não foi possível cotar agora. Tente de novo.";
    public const string NoAddressChangeMessage = "Não há mudança de endereço pendente neste pedido.";
    /// <summary>
    /// Address changes have a deadline for replying; this text reports that the deadline has
    /// passed.
    /// </summary>
    public const string AddressChangeExpiredMessage = "O prazo para responder a mudança de endereço terminou.";
    public const string InvalidCancelReasonMessage = "Motivo de cancelamento inválido.";
    public const string InvalidPartnerMessage = "Serviço de entrega inválido.";
    /// <summary>
    /// The quote texts cover three cases: no quote given, an invalid quote, and an expired quote
    /// that has to be requested again.
    /// </summary>
    public const string QuoteRequiredMessage = "Cotação não informada.";
    public const string InvalidQuoteMessage = "Cotação inválida.";
    public const string QuoteExpiredMessage = "A cotação expirou. Cote de novo.";
    public const string CancelReasonRequiredMessage = "Escolha o motivo do cancelamento da entrega.";
}
