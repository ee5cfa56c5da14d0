/*
 * Category result record; both sync flags default to false and DisplayOrder defaults to 0.
 */
namespace RalriVan.Shared.Models.Category;

public record CategoryResponse(
    Guid Id,
    string Name,
    bool Active,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,
    bool IFoodSynced = false,
    bool Food99Synced = false,
    int DisplayOrder = 0
);
