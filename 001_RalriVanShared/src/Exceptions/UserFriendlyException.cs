using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

/// <summary>
/// Erro de negócio, com mensagem pronta para mostrar ao usuário.
/// </summary>
public class UserFriendlyException : Exception
{
    /// <summary>
    /// This is the text shown to the user. Message from the base class holds the separate log text
    /// passed in the constructor.
    /// </summary>
    public string UserFriendlyMessage { get; }
    public ErrorCode ErrorCode { get; }

    /// <summary>
    /// innerException is optional so a wrapped lower-level failure can travel with the business
    /// error.
    /// </summary>
    public UserFriendlyException(
        ErrorCode errorCode,
        string message,
        string userFriendlyMessage,
        Exception? innerException = null) : base(message, innerException)
    {
        ErrorCode = errorCode;
        UserFriendlyMessage = userFriendlyMessage;
    }
}
