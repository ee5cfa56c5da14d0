/*
 * Static helpers that throw UserFriendlyException for coupon lookup, duplicate codes, deletion of
 * used coupons and the redemption rules: validity, use limits, per-customer reuse, first order
 * only and allowed order kinds. Each never returns; all but one pass a fixed message twice.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class CouponException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowCouponNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Cupom não encontrado.",
            "Cupom não encontrado.");
    }

    /// <summary>
    /// Uses ErrorCode.ItemAlreadyExists where the other duplicate helpers in these files use
    /// Conflict.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCodeAlreadyExists()
    {
        throw new UserFriendlyException(
            ErrorCode.ItemAlreadyExists,
            "Já existe um cupom com esse código.",
            "Já existe um cupom com esse código.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCouponInUse()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Este cupom já foi usado em pedidos. Desative em vez de excluir.",
            "Este cupom já foi usado em pedidos. Desative em vez de excluir.");
    }

    /// <summary>
    /// An invalid or expired coupon is reported as NotFound, not BadRequest, so a client matching
    /// on the code sees it like a missing coupon.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalid()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Cupom inválido ou vencido.",
            "Cupom inválido ou vencido.");
    }

    /// <summary>
    /// The caller's message goes into both text positions unchanged, so both carry exactly the
    /// caller's wording; nothing here checks it for null or empty.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowRequirementNotMet(string message)
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            message,
            message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowUsesExhausted()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Este cupom já atingiu o limite de usos.",
            "Este cupom já atingiu o limite de usos.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowAlreadyUsedByCustomer()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Você já usou este cupom.",
            "Você já usou este cupom.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowFirstOrderOnly()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Este cupom vale só para o primeiro pedido.",
            "Este cupom vale só para o primeiro pedido.");
    }

    /// <summary>
    /// Its message limits coupons to delivery or pickup orders placed from the menu.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowNotAllowedHere()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Cupom vale só para pedidos de entrega ou retirada pelo cardápio.",
            "Cupom vale só para pedidos de entrega ou retirada pelo cardápio.");
    }
}
