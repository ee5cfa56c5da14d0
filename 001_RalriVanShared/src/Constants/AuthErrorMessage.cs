/*
 * Holds Portuguese user-facing texts for failed sign-in, registration, user updates, password
 * setting and role assignment. Because these are const, each use is copied in when the calling
 * code is compiled.
 */
namespace RalriVan.Shared.Constants;

public static class AuthErrorMessage
{
    public const string TokenNotActiveMessage = "O token especificado não está ativo.";
    public const string AccountDoesNotExistMessage = "A conta não existe.";
    public const string LoginUnsuccessfulMessage = "Usuário ou senha inválidos.";
    /// <summary>
    /// Tells the user to wait a few minutes, without giving an exact lockout length.
    /// </summary>
    public const string TooManyLoginAttemptsMessage = "Muitas tentativas erradas. Tente de novo em alguns minutos.";
    public const string AccountDisabledMessage = "Seu acesso está desativado. Fale com o administrador.";
    /// <summary>
    /// The text says the username is not available.
    /// </summary>
    public const string UsernameAvailableMessage = "O nome de usuário não está disponível.";
    public const string RegisterUnsuccessfulMessage = "O registro não foi bem-sucedido.";
    public const string UserNotExistMessage = "O usuário não existe.";
    public const string UpdateUnsuccessfulMessage = "A operação de atualização não foi bem-sucedida.";
    public const string SetPasswordUnsuccessfulMessage = "Não foi possível definir a senha do usuário.";
    /// <summary>
    /// Refers to one or more of the given roles not existing in the system.
    /// </summary>
    public const string RoleNotFoundMessage = "Uma ou mais roles informadas não existem no sistema.";
    public const string RoleAssignUnsuccessfulMessage = "Não foi possível atualizar as roles do usuário.";
}
