/*
 * Option group as returned, with full items, selection limits and flags.
 */
namespace RalriVan.Shared.Models.SideDish;

/// <summary>
/// Omitted trailing arguments default to zero limits, Ingredients kind and a null PizzaPart.
/// </summary>
public record SideDishResponse(
    Guid Id,
    string Name,
    bool Active,
    List<Item.ItemResponse> Items,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    int MinSelection = 0,
    int MaxSelection = 0,
    bool Highlight = false,
    RalriVan.Shared.Enums.OptionGroupKind Kind = RalriVan.Shared.Enums.OptionGroupKind.Ingredients,
    bool RepeatOptions = false,
    RalriVan.Shared.Enums.PizzaPart? PizzaPart = null);
