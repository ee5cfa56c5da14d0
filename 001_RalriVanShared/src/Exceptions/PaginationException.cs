/*
 * Throws BadRequest UserFriendlyExceptions for paging input, one for the page index and one for
 * the page size, each saying the value must be greater than zero.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class PaginationException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidPageIndex()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "O índice da página deve ser maior que zero.", "O índice da página deve ser maior que zero.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidPageSize()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "O tamanho da página deve ser maior que zero.", "O tamanho da página deve ser maior que zero.");
}
