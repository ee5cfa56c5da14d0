/*
 * Record for one status check listed in an operation's Checks, with its own state.
 */
using RalriVan.Shared.Enums;


namespace RalriVan.Shared.Models.IFood;

public record IFoodStatusCheckResponse(
    string Code,
    IFoodStoreState State,
    string Title,
    string Subtitle,
    string? Description = null
);
