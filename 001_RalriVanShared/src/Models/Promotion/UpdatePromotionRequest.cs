/*
 * Immutable record carrying the same promotion fields as the response except Id and the
 * timestamps, and implementing IPromotionRequest.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Promotion;

public record UpdatePromotionRequest(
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
    List<Guid> CategoryIds,
    bool Active) : IPromotionRequest;
