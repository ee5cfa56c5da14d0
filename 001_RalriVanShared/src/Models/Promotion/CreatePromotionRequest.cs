/*
 * Immutable record of a new promotion's name, kind, value, channels, weekdays, optional time and
 * date bounds, and targeted product and category IDs.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Promotion;

public record CreatePromotionRequest(
    string Name,
    PromotionKind Kind,
    decimal Value,
    PromotionChannel Channels,
    List<DayOfWeek> Days,
    TimeSpan? StartTime,
    TimeSpan? EndTime,
    DateOnly? StartDate,
    DateOnly? EndDate,
    List<Guid> ProductIds,
    List<Guid> CategoryIds) : IPromotionRequest;
