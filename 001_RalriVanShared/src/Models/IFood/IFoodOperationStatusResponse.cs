/*
 * Record for one store operation's availability, state and display text; equality compares Checks
 * by list reference, not contents.
 */
using RalriVan.Shared.Enums;


namespace RalriVan.Shared.Models.IFood;

public record IFoodOperationStatusResponse(
    string Operation,
    bool Available,
    IFoodStoreState State,
    string Title,
    string Subtitle,
    bool? Reopenable,
    List<IFoodStatusCheckResponse> Checks,
    string? Description = null,
    string? ReopenableId = null
);
