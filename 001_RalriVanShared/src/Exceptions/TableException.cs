/*
 * Throws UserFriendlyExceptions for table registration: a missing table, a duplicate table number,
 * and a number that is not above zero.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class TableException
{
    /// <summary>
    /// NotFound here, while OrderException reports the same text under TableUnavailable.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowTableNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Mesa não encontrada.", "Mesa não encontrada.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowTableAlreadyExists()
        => throw new UserFriendlyException(ErrorCode.Conflict, "Já existe uma mesa com este número.", "Já existe uma mesa com este número.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowTableValidationError()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Informe um número de mesa maior que zero.", "Informe um número de mesa maior que zero.");
}
