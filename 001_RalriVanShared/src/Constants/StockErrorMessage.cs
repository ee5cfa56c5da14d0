/*
 * Portuguese messages for stock items, stock entries and recipes (technical sheets).
 */
namespace RalriVan.Shared.Constants;

public static class StockErrorMessage
{
    public const string StockItemNotFound = "Insumo não encontrado.";
    public const string QuantityMustBePositive = "A quantidade deve ser maior que zero.";
    public const string CountCannotBeNegative = "A contagem não pode ser negativa.";
    /// <summary>
    /// The entry types are entry, count or loss; a count equal to the current balance leaves
    /// nothing to adjust.
    /// </summary>
    public const string InvalidEntryType = "Use entrada, contagem ou perda.";
    public const string CountUnchanged = "A contagem é igual ao saldo atual. Nada para ajustar.";
    public const string RecipeQuantityMustBePositive = "A quantidade de cada insumo na ficha técnica deve ser maior que zero.";
    public const string RecipeStockItemNotFound = "Um dos insumos da ficha técnica não foi encontrado.";
    /// <summary>
    /// In RecipeRepeatedFormat {0} names the repeated stock item; in OutOfStockFormat it names what
    /// is out of stock.
    /// </summary>
    public const string RecipeRepeatedFormat = "O insumo {0} aparece duas vezes na ficha técnica.";
    /// <summary>
    /// Company data must exist before stock can be set up.
    /// </summary>
    public const string CompanyRequired = "Cadastre os dados da empresa antes de configurar o estoque.";
    public const string OutOfStockFormat = "Sem estoque: {0}.";
}
