/*
 * Throws UserFriendlyExceptions for option groups: a missing group, missing selected items, and
 * deleting a group that orders already use.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class SideDishException
{
    /// <summary>
    /// Same text and NotFound code as ProductException.ThrowProductSideDishNotFound.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowSideDishNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Grupo de opções não encontrado.", "Grupo de opções não encontrado.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowSideDishItemsNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Um ou mais itens selecionados não foram encontrados.", "Um ou mais itens selecionados não foram encontrados.");

    /// <summary>
    /// Conflict, and the text steers the user to deactivating the group instead of deleting it.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCannotDeleteSideDishWithOrders()
        => throw new UserFriendlyException(ErrorCode.Conflict, "Este grupo já foi usado em pedidos. Desative em vez de excluir.", "Este grupo já foi usado em pedidos. Desative em vez de excluir.");
}
