/*
 * Update payload for an option group that refers to its items by Guid rather than full objects;
 * Kind defaults to Ingredients.
 */
namespace RalriVan.Shared.Models.SideDish;

public record UpdateSideDishRequest(
    string Name,
    int MinSelection,
    int MaxSelection,
    bool Active,
    List<Guid> Items,
    bool Highlight = false,
    RalriVan.Shared.Enums.OptionGroupKind Kind = RalriVan.Shared.Enums.OptionGroupKind.Ingredients,
    bool RepeatOptions = false);
