/*
 * Immutable record describing a fee by type, description and decimal value.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodOrderFeeResponse(
    string Type,
    string Description,
    decimal Value
);
