/*
 * Names the winning promotion and the discount it takes off each unit.
 */
namespace RalriVan.Shared.Rules;

public sealed record PromotionPrice(Guid PromotionId, string PromotionName, decimal UnitDiscount);
