/*
 * Throw helpers for payment gateway management. Each builds a message and throws a
 * UserFriendlyException with the same text in both message arguments. Missing gateways and links
 * map to NotFound, and a bad integration key maps to Unauthorized. Every other case, including a
 * duplicate link, maps to BadRequest.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class GatewayException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidIntegrationKey()
    {
        const string message = "Chave de integração inválida.";
        throw new UserFriendlyException(ErrorCode.Unauthorized, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNotFound()
    {
        const string message = "Gateway de pagamento não encontrado.";
        throw new UserFriendlyException(ErrorCode.NotFound, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowHasActiveMethods()
    {
        const string message = "Não é possível excluir um gateway com vínculos de métodos de pagamento ativos.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowMissingMercadoPagoToken()
    {
        const string message = "Access token do Mercado Pago ausente.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowMethodNotSupported(string gateway, string method)
    {
        // Both values are inserted as given, so gateway "A" and method "B" yield "A não aceita B."
        var message = $"{gateway} não aceita {method}.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowLinkAlreadyExists()
    {
        // A duplicate link is reported as BadRequest, not as Conflict the way the item and
        // neighborhood helpers report duplicates.
        const string message = "Já existe um vínculo entre este método de pagamento e este gateway.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowLinkNotFound()
    {
        const string message = "Vínculo de método de pagamento não encontrado.";
        throw new UserFriendlyException(ErrorCode.NotFound, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowProviderNotImplemented(GatewayType gatewayType)
    {
        const string message = "Provedor não implementado para o gateway {0}.";
        // string.Format puts the enum value's name into {0}. The formatting runs twice, once per
        // message argument, and gives identical text both times.
        throw new UserFriendlyException(ErrorCode.BadRequest, string.Format(message, gatewayType), string.Format(message, gatewayType));

    }
}
