/*
 * Same shape as IFoodPriceRuleRequest, except MarginPercent is also nullable here.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodPriceRuleChangeRequest(
    Guid? ProductId,
    Guid? CategoryId,
    decimal? MarginPercent
);
