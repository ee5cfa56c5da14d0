/*
 * Static helpers that throw UserFriendlyException for a missing category, a duplicate name and
 * deleting a category still in use; each never returns.
 */
using RalriVan.Shared.Enums;
using System.Diagnostics.CodeAnalysis;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class CategoryException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowCategoryNotFound()
    {
        throw new UserFriendlyException(
            ErrorCode.NotFound,
            "Categoria não encontrada.",
            "Categoria não encontrada.");
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCategoryAlreadyExists()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Já existe uma categoria com este nome.",
            "Já existe uma categoria com este nome.");
    }

    /// <summary>
    /// Conflict, like ThrowCategoryAlreadyExists, marks a delete refused while products remain
    /// linked, per its message.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCategoryInUse()
    {
        throw new UserFriendlyException(
            ErrorCode.Conflict,
            "Não é possível excluir esta categoria pois ela possui produtos associados.",
            "Não é possível excluir esta categoria pois ela possui produtos associados.");
    }
}
