/*
 * Immutable record with optional product and category ids and required margin percent.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodPriceRuleRequest(
    Guid? ProductId,
    Guid? CategoryId,
    decimal MarginPercent
);
