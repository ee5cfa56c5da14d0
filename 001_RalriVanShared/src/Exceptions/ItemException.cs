/*
 * Throw helpers for item options. A missing option is NotFound, a duplicate name or an option
 * already used in orders is Conflict, and a bad name is BadRequest. Every method throws a
 * UserFriendlyException and never returns.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class ItemException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowItemNotFound()
    {
        const string message = "Opção não encontrada.";
        throw new UserFriendlyException(ErrorCode.NotFound, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowItemAlreadyExists()
    {
        const string message = "Já existe uma opção com este nome.";
        throw new UserFriendlyException(ErrorCode.Conflict, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowItemInUse()
    {
        // The text steers the user toward deactivating the option, because deletion is refused
        // once orders refer to it.
        const string message = "Esta opção já foi usada em pedidos. Desative em vez de excluir.";
        throw new UserFriendlyException(ErrorCode.Conflict, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowItemInvalidName()
    {
        const string message = "Nome da opção inválido.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }
}
