/*
 * Immutable record describing a benefit by target, sponsor and decimal value.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodBenefitShareResponse(
    string Target,
    string Sponsor,
    decimal Value
);
