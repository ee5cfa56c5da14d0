/*
 * Portuguese messages requiring a page index and page size greater than zero.
 */
namespace RalriVan.Shared.Constants;

public static class PaginationErrorMessage
{
    public const string InvalidPageIndex = "O índice da página deve ser maior que zero.";
    public const string InvalidPageSize = "O tamanho da página deve ser maior que zero.";
}
