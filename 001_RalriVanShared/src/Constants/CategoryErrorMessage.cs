namespace RalriVan.Shared.Constants;

/// <summary>
/// Portuguese messages for category lookup, duplicate names, and deletion blocked while products
/// still belong to the category.
/// </summary>
public static class CategoryErrorMessage
{
    public const string CategoryNotFound = "Categoria não encontrada.";
    public const string CategoryAlreadyExists = "Já existe uma categoria com este nome.";
    public const string CategoryInUse = "Não é possível excluir esta categoria pois ela possui produtos associados.";
}
