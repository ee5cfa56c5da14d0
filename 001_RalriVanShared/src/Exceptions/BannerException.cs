/*
 * Static helpers that throw UserFriendlyException for banner lookups, duplicate titles and bad
 * date ranges; each is DoesNotReturn and passes one fixed message twice.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class BannerException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowBannerNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Banner não encontrado.",
            "Banner não encontrado.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowBannerAlreadyExists()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Já existe um banner com este título.",
            "Já existe um banner com este título.");
    }

    /// <summary>
    /// No dates are compared here; it only throws the message that the end date must come after the
    /// start date.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowBannerInvalidDateRange()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "A data de término deve ser posterior à data de início.",
            "A data de término deve ser posterior à data de início.");
    }
}
