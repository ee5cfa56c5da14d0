using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.SideDish;

/// <summary>
/// Requisição de criação de um grupo de acompanhamentos.
/// </summary>
/// <param name="Name">Nome do grupo (ex.: "Escolha sua carne", "Tipo de Queijo").</param>
/// <param name="MinSelection">Seleção mínima obrigatória.</param>
/// <param name="MaxSelection">Seleção máxima permitida.</param>
/// <param name="Items">Ids dos itens que fazem parte da lista de escolha.</param>
/// <param name="Highlight">Define se o grupo é destacado.</param>
/// <param name="Kind">Tipo do grupo.</param>
/// <param name="RepeatOptions">Indica se a mesma opção pode ser escolhida mais de uma vez.</param>
public record CreateSideDishRequest(
    string           Name,
    int              MinSelection,
    int              MaxSelection,
    List<Guid>       Items,
    bool             Highlight = false,
    OptionGroupKind  Kind      = OptionGroupKind.Ingredients,
    bool             RepeatOptions = false);
