namespace RalriVan.Shared.Constants;

/// <summary>
/// Portuguese labels for iFood catalog entries: a paused category, item or complement, a missing
/// price, a required group with no options, and the pizza edge and crust defaults.
/// </summary>
public static class IFoodCatalogLabels
{
    public const string CategoryPaused = "Categoria pausada";
    public const string ItemPaused = "Item pausado";
    public const string ItemPriceMissing = "Item sem preço";
    public const string GroupWithoutOptions = "Grupo obrigatório sem opções disponíveis";
    public const string OptionPaused = "Complemento pausado";
    public const string PizzaNoEdge = "Sem borda";
    public const string PizzaDefaultCrust = "Tradicional";
}
