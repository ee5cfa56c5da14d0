/*
 * Portuguese messages for table lookup, duplicate numbers, and table numbers that must be greater
 * than zero.
 */
namespace RalriVan.Shared.Constants;

public static class TableErrorMessage
{
    public const string NotFoundMessage = "Mesa não encontrada.";
    public const string AlreadyExistsMessage = "Já existe uma mesa com este número.";
    public const string ValidationErrorMessage = "Informe um número de mesa maior que zero.";
}
