/*
 * Static helpers for requests to outside delivery services: partner availability, order
 * eligibility and status, an in-progress request, pending address changes, expired quotes and
 * cancel reasons. Each throws a UserFriendlyException and never returns, passing one fixed message
 * twice. Every helper uses BadRequest except ThrowAlreadyRequested, which uses Conflict.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class DeliveryException
{
    /// <summary>
    /// BadRequest when the chosen delivery service is not enabled for this store; it is not
    /// reported as an external-service failure.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowPartnerUnavailable()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Este serviço de entrega não está ativado para esta loja.",
            "Este serviço de entrega não está ativado para esta loja.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNotDelivery()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Este pedido não pode ser enviado por um serviço de entrega.",
            "Este pedido não pode ser enviado por um serviço de entrega.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidStatus()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Chame o entregador quando o pedido estiver pronto.",
            "Chame o entregador quando o pedido estiver pronto.");
    }

    /// <summary>
    /// ThrowAlreadyRequested and ThrowNotRequested pair up: one for asking again while a delivery
    /// is in progress, the other for acting on an order without one.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowAlreadyRequested()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Este pedido já tem uma entrega em andamento.",
            "Este pedido já tem uma entrega em andamento.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNotRequested()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Este pedido não tem entrega em andamento.",
            "Este pedido não tem entrega em andamento.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNoAddressChange()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Não há mudança de endereço pendente neste pedido.",
            "Não há mudança de endereço pendente neste pedido.");
    }

    /// <summary>
    /// Carries no time value; only the message says the quote must be requested again.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowQuoteExpired()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "A cotação expirou. Cote de novo.",
            "A cotação expirou. Cote de novo.");
    }

    /// <summary>
    /// Two cases kept apart: ThrowInvalidCancelReason for a reason given but not accepted,
    /// ThrowCancelReasonRequired for none chosen.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidCancelReason()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Motivo de cancelamento inválido.",
            "Motivo de cancelamento inválido.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCancelReasonRequired()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Escolha o motivo do cancelamento da entrega.",
            "Escolha o motivo do cancelamento da entrega.");
    }

    /// <summary>
    /// Distinct from ThrowNoAddressChange: here a change existed but the time to answer it ran out,
    /// per the message.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowAddressChangeExpired()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "O prazo para responder a mudança de endereço terminou.",
            "O prazo para responder a mudança de endereço terminou.");
    }
}
