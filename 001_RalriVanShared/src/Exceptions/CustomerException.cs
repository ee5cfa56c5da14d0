/*
 * Static helpers that throw UserFriendlyException for customer lookups, duplicate phone numbers,
 * deletes blocked by orders and a missing saved address; each passes one fixed message twice and
 * never returns.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class CustomerException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowCustomerNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Cliente não encontrado.",
            "Cliente não encontrado.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCustomerAlreadyExists()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Cliente já cadastrado com este telefone.",
            "Cliente já cadastrado com este telefone.");
    }

    /// <summary>
    /// Conflict, so a delete refused because of existing orders is told apart from a missing
    /// customer.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCustomerHasOrders()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Este cliente tem pedidos e não pode ser excluído.",
            "Este cliente tem pedidos e não pode ser excluído.");
    }

    /// <summary>
    /// BadRequest rather than NotFound, unlike ThrowCustomerNotFound, and the message tells the
    /// user to enter a delivery address instead.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowSavedAddressNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Endereço salvo não encontrado. Informe o endereço de entrega.",
            "Endereço salvo não encontrado. Informe o endereço de entrega.");
    }
}
