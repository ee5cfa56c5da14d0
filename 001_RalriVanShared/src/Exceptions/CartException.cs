/*
 * Static helpers that throw UserFriendlyException for a missing cart, a missing cart product and a
 * bad quantity; none returns and none holds state.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class CartException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowCartNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Carrinho não encontrado",
            "Carrinho não encontrado");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCartProductNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Produto do carrinho não encontrado",
            "Produto do carrinho não encontrado");
    }

    /// <summary>
    /// The message says the quantity must be greater than zero, so it covers zero as well as
    /// negatives; it checks nothing itself.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCartInvalidQuantity()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "A quantidade deve ser maior que zero",
            "A quantidade deve ser maior que zero");
    }
}
