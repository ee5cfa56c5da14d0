/*
 * Immutable record describing a promotion: its kind and value, channels, weekdays, optional time
 * and date bounds, active flag, targeted products and categories, and timestamps.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Promotion;

public record PromotionResponse(
    Guid Id,
    string Name,
    PromotionKind Kind,
    decimal Value,
    PromotionChannel Channels,
    List<DayOfWeek> Days,
    TimeSpan? StartTime,
    TimeSpan? EndTime,
    DateOnly? StartDate,
    DateOnly? EndDate,
    bool Active,
    List<Guid> ProductIds,
    List<Guid> CategoryIds,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt);
