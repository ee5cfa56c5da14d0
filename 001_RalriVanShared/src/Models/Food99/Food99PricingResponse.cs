/*
 * Carries 99 pricing settings: a margin percentage, a rounding mode and price rules.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Food99;

public record Food99PricingResponse(
    decimal                   MarginPercent,
    PriceRounding             Rounding,
    List<Food99PriceRuleDto>  Rules
);
