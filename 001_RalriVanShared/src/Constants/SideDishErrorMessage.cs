/*
 * Portuguese messages for option groups; a group used in orders should be deactivated rather than
 * deleted.
 */
namespace RalriVan.Shared.Constants;

public static class SideDishErrorMessage
{
    public const string NotFound = "Grupo de opções não encontrado.";
    public const string ItemsNotFound = "Um ou mais itens selecionados não foram encontrados.";
    public const string CannotDeleteSideDishWithOrders = "Este grupo já foi usado em pedidos. Desative em vez de excluir.";
}
