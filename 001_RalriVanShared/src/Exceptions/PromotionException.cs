/*
 * Throws UserFriendlyExceptions when a promotion, or a product or category it refers to, cannot be
 * found.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class PromotionException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowPromotionNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Promoção não encontrada.", "Promoção não encontrada.");

    /// <summary>
    /// A missing product or category referenced by a promotion is reported as BadRequest, unlike a
    /// missing promotion, which is NotFound.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowProductNotFound()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Um dos produtos da promoção não foi encontrado.", "Um dos produtos da promoção não foi encontrado.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowCategoryNotFound()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Uma das categorias da promoção não foi encontrada.", "Uma das categorias da promoção não foi encontrada.");
}
