/*
 * Static helpers for monthly-fee billing failures, each throwing a UserFriendlyException with one
 * fixed message repeated and never returning.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class BillingException
{
    /// <summary>
    /// Unavailable and PixUnavailable both use ErrorCode.ExternalServiceError, apart from
    /// NothingToPay's BadRequest, so callers can tell a failed outside query from having nothing
    /// open to pay.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowUnavailable()
    {
        throw new UserFriendlyException(
            ErrorCode.ExternalServiceError,
            "Não foi possível consultar a mensalidade agora. Tente de novo em instantes.",
            "Não foi possível consultar a mensalidade agora. Tente de novo em instantes.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowPixUnavailable()
    {
        throw new UserFriendlyException(
            ErrorCode.ExternalServiceError,
            "Não foi possível gerar o Pix da mensalidade agora. Tente de novo em instantes.",
            "Não foi possível gerar o Pix da mensalidade agora. Tente de novo em instantes.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNothingToPay()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Não há mensalidade em aberto.",
            "Não há mensalidade em aberto.");
    }
}
