/*
 * Portuguese messages for a missing promotion, or a missing product or category that it refers to.
 */
namespace RalriVan.Shared.Constants;

public static class PromotionErrorMessage
{
    public const string PromotionNotFound = "Promoção não encontrada.";
    public const string ProductNotFound = "Um dos produtos da promoção não foi encontrado.";
    public const string CategoryNotFound = "Uma das categorias da promoção não foi encontrada.";
}
