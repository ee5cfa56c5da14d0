/*
 * Gathers the authentication and account failures as static helpers that each throw a
 * UserFriendlyException built from an ErrorCode and two text arguments. Every method is marked
 * DoesNotReturn and throws unconditionally, so its UserFriendlyException return type is never
 * produced; it only lets a call stand where an expression is expected, and the attribute tells
 * flow analysis that code after the call is unreachable. Most helpers pass the same fixed
 * Portuguese message twice, while those taking a string pass a fixed summary first and the
 * caller's text second. The class holds no state, and ExcludeFromCodeCoverage keeps it out of
 * coverage reports.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class AuthException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowTokenNotActive()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "O token especificado não está ativo.",
            "O token especificado não está ativo.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowAccountDoesNotExist()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "A conta não existe.",
            "A conta não existe.");
    }

    /// <summary>
    /// Uses one message for a wrong username and a wrong password alike, so the thrown text does
    /// not say which of the two failed.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowLoginUnsuccessful()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Usuário ou senha inválidos.",
            "Usuário ou senha inválidos.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowTooManyLoginAttempts()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Muitas tentativas erradas. Tente de novo em alguns minutos.",
            "Muitas tentativas erradas. Tente de novo em alguns minutos.");
    }

    /// <summary>
    /// The only helper here with ErrorCode.AccountDisabled, giving callers a code distinct from the
    /// BadRequest of a failed login.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowAccountDisabled()
    {
        throw new UserFriendlyException(
            ErrorCode.AccountDisabled,
            "Seu acesso está desativado. Fale com o administrador.",
            "Seu acesso está desativado. Fale com o administrador.");
    }

    /// <summary>
    /// Reports the username as unavailable, under ErrorCode.NotFound.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowUsernameAvailable()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "O nome de usuário não está disponível.",
            "O nome de usuário não está disponível.");
    }

    /// <summary>
    /// The errors string is passed through as given in the second text position; null or empty is
    /// not checked here.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowRegisterUnsuccessful(string errors)
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "O registro não foi bem-sucedido.",
            errors);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowUserNotExist()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "O usuário não existe.",
            "O usuário não existe.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowUpdateUnsuccessful(string errors)
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "A operação de atualização não foi bem-sucedida.",
            errors);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowSetPasswordUnsuccessful(string errors)
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Não foi possível definir a senha do usuário.",
            errors);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowRoleNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Uma ou mais roles informadas não existem no sistema.",
            "Uma ou mais roles informadas não existem no sistema.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowRoleAssignUnsuccessful(string errors)
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Não foi possível atualizar as roles do usuário.",
            errors);
    }
}
