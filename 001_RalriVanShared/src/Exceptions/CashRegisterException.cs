/*
 * Static helpers for cash-register failures: identifying the user, opening, counting, closing,
 * moving money and taking payment while no register is open. Each throws a UserFriendlyException
 * and never returns, passing one fixed message twice. Error codes differ by case: conflicts of
 * state use Conflict, bad amounts use BadRequest, and payment without an open register gets its
 * own CashRegisterClosed code.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class CashRegisterException
{
    /// <summary>
    /// Uses ErrorCode.Unauthorized, the only helper in this class that does, for a request with no
    /// identifiable user.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowUserNotIdentified()
    {
        throw new UserFriendlyException(
            ErrorCode.Unauthorized,
            "Usuário não identificado.",
            "Usuário não identificado.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowAlreadyOpen()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Já existe um caixa aberto. Feche-o antes de abrir outro.",
            "Já existe um caixa aberto. Feche-o antes de abrir outro.");
    }

    /// <summary>
    /// Both negative-amount helpers name negatives only, so a zero opening or counted amount fits
    /// their wording; movement amounts instead must be above zero per ThrowInvalidMovementAmount.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowNegativeOpeningAmount()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "O valor inicial não pode ser negativo.",
            "O valor inicial não pode ser negativo.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowAlreadyCounted()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Este caixa já foi conferido.",
            "Este caixa já foi conferido.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNothingToClose()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Não há caixa aberto para fechar.",
            "Não há caixa aberto para fechar.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNegativeCountedAmount()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "O valor contado não pode ser negativo.",
            "O valor contado não pode ser negativo.");
    }

    /// <summary>
    /// Covers the same no-open-register situation as ThrowClosedForPayment but reports BadRequest,
    /// whereas that one reports CashRegisterClosed; a client matching on the code sees the two
    /// differently.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowClosedForMovement()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Não há caixa aberto. Abra o caixa para movimentar.",
            "Não há caixa aberto. Abra o caixa para movimentar.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidMovementAmount()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "O valor da movimentação deve ser maior que zero.",
            "O valor da movimentação deve ser maior que zero.");
    }

    /// <summary>
    /// Reports NotFound for a missing register, distinct from ThrowNothingToClose, which is
    /// BadRequest when no register is open.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Caixa não encontrado.",
            "Caixa não encontrado.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowClosedForPayment()
    {
        throw new UserFriendlyException(
            ErrorCode.CashRegisterClosed,
            "Não há caixa aberto. Abra o caixa para registrar o pagamento.",
            "Não há caixa aberto. Abra o caixa para registrar o pagamento.");
    }
}
