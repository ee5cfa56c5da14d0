using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Promotion;

/// <summary>
/// Dados de uma promoção enviados pelo formulário de promoções.
/// </summary>
public interface IPromotionRequest
{
    /// <summary>
    /// Channels is a bit mask. A null StartTime or EndTime, and a null StartDate or EndDate, means
    /// that bound is not set.
    /// </summary>
    string Name { get; }
    PromotionKind Kind { get; }
    decimal Value { get; }
    PromotionChannel Channels { get; }
    List<DayOfWeek> Days { get; }
    TimeSpan? StartTime { get; }
    TimeSpan? EndTime { get; }
    DateOnly? StartDate { get; }
    DateOnly? EndDate { get; }
    List<Guid> ProductIds { get; }
    List<Guid> CategoryIds { get; }
}
