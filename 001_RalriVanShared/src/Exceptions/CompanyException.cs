/*
 * Holds one helper that throws a UserFriendlyException with NotFound when the company information
 * is missing; it never returns.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class CompanyException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowCompanyNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Informações da empresa não encontradas",
            "Informações da empresa não encontradas");
    }
}
