/*
 * Throws UserFriendlyExceptions for product catalog rules: missing products, categories or option
 * groups, duplicate names, deletions blocked by existing orders, and price adjustments that would
 * leave products without a price.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class ProductException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowProductNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Produto não encontrado.", "Produto não encontrado.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowProductAlreadyExists()
        => throw new UserFriendlyException(ErrorCode.Conflict, "Já existe um produto com este nome.", "Já existe um produto com este nome.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowProductCategoryNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Categoria não encontrada.", "Categoria não encontrada.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowProductSideDishNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Grupo de opções não encontrado.", "Grupo de opções não encontrado.");

    /// <summary>
    /// Conflict, not BadRequest, because orders already referencing the product block its deletion.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCannotDeleteProductWithOrders()
        => throw new UserFriendlyException(ErrorCode.Conflict, "Não é possível excluir um produto que possui pedidos associados.", "Não é possível excluir um produto que possui pedidos associados.");

    /// <summary>
    /// The text says a product already on 99 cannot be turned into a pizza and a new product must
    /// be created instead.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowPizzaOnFood99()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Este produto já está na 99. Crie um produto novo para a pizza.", "Este produto já está na 99. Crie um produto novo para a pizza.");

    /// <summary>
    /// products is inserted verbatim, so the caller passes the affected names already joined.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowAdjustedPriceInvalid(string products)
        => throw new UserFriendlyException(ErrorCode.BadRequest, $"O ajuste deixaria sem preço: {products}.", $"O ajuste deixaria sem preço: {products}.");
}
