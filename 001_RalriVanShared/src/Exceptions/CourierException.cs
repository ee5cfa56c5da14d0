/*
 * Static helpers for courier failures: managing couriers, sending orders to them, stepping through
 * a delivery, settling their deliveries and registering their accounts. Each throws a
 * UserFriendlyException and never returns. Most pass one fixed message twice; ThrowRegisterFailed
 * alone takes text from the caller. ThrowCashRegisterClosed reuses ErrorCode.CashRegisterClosed,
 * the same code CashRegisterException.ThrowClosedForPayment uses, so both surface as one kind of
 * error.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class CourierException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Entregador não encontrado.",
            "Entregador não encontrado.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowPhoneInUse()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Já existe um usuário com este telefone.",
            "Já existe um usuário com este telefone.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowInactive()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Este entregador está desativado.",
            "Este entregador está desativado.");
    }

    /// <summary>
    /// Same situation as DeliveryException.ThrowNotDelivery, but with its own courier-specific
    /// message.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowNotDelivery()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Só pedidos de entrega podem ser enviados a um entregador.",
            "Só pedidos de entrega podem ser enviados a um entregador.");
    }

    /// <summary>
    /// Its message is word for word that of DeliveryException.ThrowInvalidStatus; changing one does
    /// not change the other.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidOrderStatus()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Chame o entregador quando o pedido estiver pronto.",
            "Chame o entregador quando o pedido estiver pronto.");
    }

    /// <summary>
    /// Conflict covers an order already assigned to a courier or handed to an outside delivery
    /// service, per its message.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowAlreadyAssigned()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Este pedido já está com um entregador ou com a Uber.",
            "Este pedido já está com um entregador ou com a Uber.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNotAssigned()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Este pedido não está com nenhum entregador.",
            "Este pedido não está com nenhum entregador.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowAssignmentNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Entrega não encontrada.",
            "Entrega não encontrada.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidStep()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Esta ação não vale para a entrega neste momento.",
            "Esta ação não vale para a entrega neste momento.");
    }

    /// <summary>
    /// Unauthorized, not NotFound, when the user is not a courier.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowNotCourier()
    {
        throw new UserFriendlyException(
            ErrorCode.Unauthorized,
            "Este usuário não é um entregador.",
            "Este usuário não é um entregador.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNothingToSettle()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Não há entregas pendentes de acerto para este entregador.",
            "Não há entregas pendentes de acerto para este entregador.");
    }

    /// <summary>
    /// The 62-day limit and the start-before-end rule live only in this message text; nothing here
    /// measures a period, so the text must stay in step with whatever check throws it.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidPeriod()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Escolha um período de até 62 dias, com a data inicial antes da final.",
            "Escolha um período de até 62 dias, com a data inicial antes da final.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderClosed()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Este pedido foi cancelado ou encerrado pela loja.",
            "Este pedido foi cancelado ou encerrado pela loja.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCashRegisterClosed()
    {
        throw new UserFriendlyException(
            ErrorCode.CashRegisterClosed,
            "Abra o caixa para fazer o acerto do entregador.",
            "Abra o caixa para fazer o acerto do entregador.");
    }

    /// <summary>
    /// Puts the caller's details in the first text position and a fixed password-rule message in
    /// the second, the reverse of AuthException's helpers that take errors; the rule named is at
    /// least 6 characters with an uppercase letter, a digit and a symbol.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowRegisterFailed(string details)
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            details,
            "A senha precisa ter pelo menos 6 caracteres, com uma letra maiúscula, um número e um símbolo.");
    }

    /// <summary>
    /// BadRequest for an order lacking the external delivery code its message refers to.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowNoDeliveryCode()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Este pedido não tem código de entrega do iFood.",
            "Este pedido não tem código de entrega do iFood.");
    }
}
