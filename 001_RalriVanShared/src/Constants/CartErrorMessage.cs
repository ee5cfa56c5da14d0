/*
 * Portuguese cart errors; unlike most texts here, these end without a period.
 */
namespace RalriVan.Shared.Constants;

public static class CartErrorMessage
{
    public const string CartNotFoundMessage = "Carrinho não encontrado";
    public const string CartProductNotFoundMessage = "Produto do carrinho não encontrado";
    public const string InvalidQuantityMessage = "A quantidade deve ser maior que zero";
}
