/*
 * Static helpers that throw UserFriendlyException for city lookups, duplicates, a missing name and
 * deletes blocked by neighborhoods or the company address; none returns or keeps state.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class CityException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowCityNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Cidade não encontrada.",
            "Cidade não encontrada.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCityAlreadyExists()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Já existe uma cidade com este nome.",
            "Já existe uma cidade com este nome.");
    }

    /// <summary>
    /// Its one message asks for the city name, under BadRequest.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCityValidationError()
    {
        throw new UserFriendlyException(
            ErrorCode.BadRequest,
            "Informe o nome da cidade.",
            "Informe o nome da cidade.");
    }

    /// <summary>
    /// ThrowCityHasNeighborhoods and ThrowCityUsedByCompany both use Conflict for a refused delete
    /// and differ only in which dependency the message names.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCityHasNeighborhoods()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Esta cidade tem bairros cadastrados e não pode ser excluída.",
            "Esta cidade tem bairros cadastrados e não pode ser excluída.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCityUsedByCompany()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Esta cidade está no endereço da empresa e não pode ser excluída.",
            "Esta cidade está no endereço da empresa e não pode ser excluída.");
    }
}
