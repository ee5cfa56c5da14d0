/*
 * Holds texts for Uber Direct problems: missing store or customer data, credential and account
 * issues, refunds, limits on tips and edits, refused addresses or data, courier availability,
 * quote expiry, cancellation, and invalid notifications.
 */
namespace RalriVan.Shared.Constants;

/// <summary>
/// Mensagens na voz do usuário para problemas com a Uber Direct.
/// </summary>
public static class UberErrorMessage
{
    public const string MissingCustomerPhoneMessage =
        "Informe o telefone do cliente para chamar a Uber.";

    /// <summary>
    /// As the texts direct, store address, phone and email are set in Configurações, and the Uber
    /// keys in Integrações.
    /// </summary>
    public const string MissingStoreDataMessage =
        "Preencha endereço e telefone da loja em Configurações para chamar a Uber.";

    /// <summary>
    /// Names the three store keys to check: Customer ID, Client ID and Client Secret.
    /// </summary>
    public const string InvalidCredentialsMessage =
        "A Uber recusou as chaves da loja. Confira Customer ID, Client ID e Client Secret em Integrações › Uber Entregas.";

    public const string AccountBlockedMessage =
        "A conta Uber Direct da loja tem pendência (cadastro ou cobrança). Resolva no painel da Uber Direct.";

    public const string NotConfiguredMessage =
        "Configure a Uber Entregas em Integrações para chamar a Uber.";

    public const string MissingSecretMessage =
        "Informe o Client Secret.";

    /// <summary>
    /// A refund request needs the store email to be filled in.
    /// </summary>
    public const string MissingEmailMessage =
        "Preencha o e-mail da loja em Configurações para pedir reembolso à Uber.";

    public const string RefundRejectedMessage =
        "A Uber não aceitou o pedido de reembolso. Confira no painel da Uber Direct.";

    /// <summary>
    /// Refunds apply only to completed or cancelled Uber deliveries and can be requested once per
    /// delivery.
    /// </summary>
    public const string RefundAlreadySentMessage =
        "O reembolso desta entrega já foi pedido.";

    /// <summary>
    /// A tip may only be raised, never lowered.
    /// </summary>
    public const string TipDecreaseMessage =
        "A gorjeta só pode aumentar.";

    /// <summary>
    /// Covers a delivery that can no longer be changed.
    /// </summary>
    public const string NotEditableMessage =
        "Esta entrega não pode mais ser alterada.";

    public const string RefundNotAllowedMessage =
        "Só dá para pedir reembolso de entrega Uber concluída ou cancelada.";

    public const string AddressUndeliverableMessage =
        "A Uber não entrega nesse endereço.";

    public const string InvalidDataMessage =
        "A Uber recusou os dados do pedido. Confira o endereço e o telefone do cliente.";

    /// <summary>
    /// Used when no Uber courier is free; it asks the user to retry in a few minutes.
    /// </summary>
    public const string CouriersBusyMessage =
        "Nenhum entregador da Uber disponível agora. Tente de novo em alguns minutos.";

    public const string QuoteExpiredMessage = "A cotação da Uber expirou. Chame de novo.";

    public const string CannotCancelMessage = "A Uber não permite cancelar esta entrega agora.";

    public const string UnavailableMessage = "Não foi possível falar com a Uber agora. Tente de novo.";

    /// <summary>
    /// Covers a notification from Uber that is not valid.
    /// </summary>
    public const string InvalidWebhookMessage = "Aviso da Uber inválido.";
}
