/*
 * Raises an Internal UserFriendlyException when the application settings cannot be read.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class ProgramException
{
    /// <summary>
    /// Carries no [DoesNotReturn], so flow analysis treats a call as possibly returning.
    /// </summary>
    public static UserFriendlyException AppsettingNotSetException() =>
        throw new UserFriendlyException(ErrorCode.Internal, "Não foi possível obter as configurações da aplicação.", "Algo deu errado. Por favor, tente novamente mais tarde.");
}
