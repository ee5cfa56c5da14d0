using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.IFood;

/// <summary>
/// Incoming pricing settings; the two channel margins and the pause list may be omitted and then
/// default to null.
/// </summary>
public record IFoodPricingRequest(
    decimal MarginPercent,
    PriceRounding Rounding,
    List<IFoodPriceRuleRequest> Rules,
    decimal? DigitalMenuMarginPercent = null,
    decimal? DineInMarginPercent = null,
    List<IFoodChannelPauseRequest>? Pauses = null
);

/// <summary>
/// Both ids are nullable, so a rule can name a product, a category, both or neither.
/// </summary>
public record IFoodPriceRuleResponse(
    Guid? ProductId,
    Guid? CategoryId,
    decimal MarginPercent
);

public record IFoodChannelPauseResponse(
    Guid? ProductId,
    Guid? OptionId,
    List<IFoodSalesChannel> Channels
);

/// <summary>
/// Same shape and defaults as the request, but holding response rule and pause records.
/// </summary>
public record IFoodPricingResponse(
    decimal MarginPercent,
    PriceRounding Rounding,
    List<IFoodPriceRuleResponse> Rules,
    decimal? DigitalMenuMarginPercent = null,
    decimal? DineInMarginPercent = null,
    List<IFoodChannelPauseResponse>? Pauses = null
);

/// <summary>
/// Score is nullable, so counts can be returned without a score.
/// </summary>
public record IFoodReviewSummaryResponse(
    int TotalReviewsCount,
    int ValidReviewsCount,
    decimal? Score
);
