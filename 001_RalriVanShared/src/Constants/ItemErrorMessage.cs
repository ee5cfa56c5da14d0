/*
 * Portuguese messages for option items; an item already used in orders should be deactivated
 * rather than deleted.
 */
namespace RalriVan.Shared.Constants;

public static class ItemErrorMessage
{
    public const string ItemNotFound = "Opção não encontrada.";
    public const string ItemAlreadyExists = "Já existe uma opção com este nome.";
    public const string ItemInUse = "Esta opção já foi usada em pedidos. Desative em vez de excluir.";
    public const string InvalidItemName = "Nome da opção inválido.";
}
