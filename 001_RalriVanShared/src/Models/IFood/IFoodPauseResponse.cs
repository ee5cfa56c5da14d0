/*
 * Record for a store pause from Start to End, with an optional lock message.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodPauseResponse(
    string Id,
    string Description,
    DateTimeOffset Start,
    DateTimeOffset End,
    string? LockedMessage = null
);
