/*
 * Portuguese messages for product lookup, duplicate names, a missing category or option group, and
 * deletion blocked by existing orders.
 */
namespace RalriVan.Shared.Constants;

public static class ProductErrorMessage
{
    public const string ProductNotFound = "Produto não encontrado.";
    public const string ProductAlreadyExists = "Já existe um produto com este nome.";
    public const string CategoryNotFound = "Categoria não encontrada.";
    public const string SideDishNotFound = "Grupo de opções não encontrado.";
    public const string CannotDeleteProductWithOrders = "Não é possível excluir um produto que possui pedidos associados.";
    /// <summary>
    /// {0} takes whatever a price adjustment would leave without a price.
    /// </summary>
    public const string AdjustedPriceInvalid = "O ajuste deixaria sem preço: {0}.";
    /// <summary>
    /// A product already listed on 99 cannot become a pizza; a new product has to be created.
    /// </summary>
    public const string PizzaOnFood99 = "Este produto já está na 99. Crie um produto novo para a pizza.";
}
