/*
 * Raises the Uber delivery integration's errors, one helper per case, each throwing a
 * UserFriendlyException whose message and user-facing message are the same Portuguese text.
 * DoesNotReturn tells flow analysis that code after a call is unreachable. The
 * UserFriendlyException return type lets callers write throw UberException.ThrowX() where an
 * expression is needed, though the exception is raised inside the helper before anything returns.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

/// <summary>
/// Erros da integração Uber Entregas (Direct API) e do webhook.
/// </summary>
[ExcludeFromCodeCoverage]
public static class UberException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowMissingCustomerPhone()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Informe o telefone do cliente para chamar a Uber.",
            "Informe o telefone do cliente para chamar a Uber.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowMissingStoreData()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Preencha endereço e telefone da loja em Configurações para chamar a Uber.",
            "Preencha endereço e telefone da loja em Configurações para chamar a Uber.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNotConfigured()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Configure a Uber Entregas em Integrações para chamar a Uber.",
            "Configure a Uber Entregas em Integrações para chamar a Uber.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowMissingSecret()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Informe o Client Secret.",
            "Informe o Client Secret.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidCredentials()
    {
        // This uses BadRequest even though Uber refused the call, and the text points the user to
        // the stored Customer ID, Client ID and Client Secret.
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "A Uber recusou as chaves da loja. Confira Customer ID, Client ID e Client Secret em Integrações › Uber Entregas.",
            "A Uber recusou as chaves da loja. Confira Customer ID, Client ID e Client Secret em Integrações › Uber Entregas.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidWebhook()
    {
        // This is the only helper here with ErrorCode.Unauthorized, and its text says the Uber
        // notice is invalid.
        throw new UserFriendlyException(
            ErrorCode.Unauthorized,
            "Aviso da Uber inválido.",
            "Aviso da Uber inválido.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowMissingEmail()
    {
        // The store email is named as required only for refund requests.
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Preencha o e-mail da loja em Configurações para pedir reembolso à Uber.",
            "Preencha o e-mail da loja em Configurações para pedir reembolso à Uber.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowUnavailable()
    {
        // ExternalServiceError, shared with ThrowRefundRejected and ThrowRejected, goes with texts
        // saying Uber could not be reached or did not accept the request.
        throw new UserFriendlyException(
            ErrorCode.ExternalServiceError,
            "Não foi possível falar com a Uber agora. Tente de novo.",
            "Não foi possível falar com a Uber agora. Tente de novo.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNotEditable()
    {
        // The text says the delivery can no longer be changed.
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Esta entrega não pode mais ser alterada.",
            "Esta entrega não pode mais ser alterada.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowTipDecrease()
    {
        // The text states that a tip may only go up.
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "A gorjeta só pode aumentar.",
            "A gorjeta só pode aumentar.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowRefundNotAllowed()
    {
        // Refunds are described as allowed only for completed or cancelled Uber deliveries, and
        // ThrowRefundAlreadySent covers a repeated request.
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Só dá para pedir reembolso de entrega Uber concluída ou cancelada.",
            "Só dá para pedir reembolso de entrega Uber concluída ou cancelada.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowRefundAlreadySent()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "O reembolso desta entrega já foi pedido.",
            "O reembolso desta entrega já foi pedido.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowRefundRejected()
    {
        throw new UserFriendlyException(
            ErrorCode.ExternalServiceError,
            "A Uber não aceitou o pedido de reembolso. Confira no painel da Uber Direct.",
            "A Uber não aceitou o pedido de reembolso. Confira no painel da Uber Direct.");
    }

    /// <summary>
    /// It passes the caller's text unchanged as both messages, so that text must already be
    /// readable by the user, and no Portuguese fallback is added.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowRejected(string message)
        => throw new UserFriendlyException(ErrorCode.ExternalServiceError, message, message);
}
