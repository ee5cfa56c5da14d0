/*
 * Throw helpers for delivery neighborhoods, each throwing a UserFriendlyException with one
 * Portuguese text used for both messages. Missing neighborhoods and cities are NotFound.
 * Duplicates and neighborhoods referenced by orders are Conflict. A blank name or an inactive
 * neighborhood is BadRequest.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class NeighborhoodException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowNeighborhoodNotFound()
    {
        const string message = "Bairro não encontrado.";
        throw new UserFriendlyException(ErrorCode.NotFound, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNeighborhoodAlreadyExists()
    {
        // The wording limits the clash to one city, so the same name in another city is not the
        // case this reports.
        const string message = "Já existe um bairro com este nome nesta cidade.";
        throw new UserFriendlyException(ErrorCode.Conflict, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNeighborhoodCityNotFound()
    {
        const string message = "Cidade não encontrada.";
        throw new UserFriendlyException(ErrorCode.NotFound, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNeighborhoodValidationError()
    {
        const string message = "Informe o nome do bairro.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNeighborhoodInactive()
    {
        // BadRequest rather than NotFound, because the neighborhood exists but is refused for
        // delivery.
        const string message = "Este bairro não está disponível para entrega.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNeighborhoodInUse()
    {
        const string message = "Este bairro já foi usado em pedidos e não pode ser excluído.";
        throw new UserFriendlyException(ErrorCode.Conflict, message, message);
    }
}
