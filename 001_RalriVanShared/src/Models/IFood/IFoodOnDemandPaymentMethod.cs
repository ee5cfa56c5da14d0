/*
 * Immutable record grouping method, type, decimal value and nested cash details.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodOnDemandPaymentMethod(
    string Method,
    string Type,
    decimal Value,
    IFoodOnDemandCash Cash
);
