/*
 * Portuguese messages for checking choices made in option groups and in pizza size, flavor, edge
 * and crust.
 */
namespace RalriVan.Shared.Constants;

public static class OptionErrorMessage
{
    public const string OptionNotFound = "Uma ou mais opções não foram encontradas ou estão inativas.";
    public const string RepeatedChoice = "Uma opção foi escolhida mais de uma vez no mesmo grupo.";
    /// <summary>
    /// ChooseOneFormat fills {0}; the AtLeast and AtMost formats take {0} then {1}, so 2 and
    /// "Molhos" give "Escolha pelo menos 2 em Molhos.".
    /// </summary>
    public const string ChooseOneFormat = "Escolha uma opção de {0}.";
    public const string ChooseAtLeastFormat = "Escolha pelo menos {0} em {1}.";
    public const string ChooseAtMostFormat = "Escolha no máximo {0} em {1}.";
    public const string PizzaMissingSize = "Escolha o tamanho da pizza.";
    public const string PizzaMissingFlavor = "Escolha pelo menos 1 sabor.";
    /// <summary>
    /// The pizza checks need a size, at least 1 flavor, no more flavors than the size allows, and
    /// choices that exist in that size.
    /// </summary>
    public const string PizzaTooManyFlavors = "Esse tamanho não aceita tantos sabores.";
    public const string PizzaUnavailableInSize = "Um sabor, borda ou massa escolhido não existe nesse tamanho.";
}
