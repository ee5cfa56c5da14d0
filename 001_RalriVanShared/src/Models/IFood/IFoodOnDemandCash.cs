/*
 * Single-value immutable record holding a decimal ChangeFor amount.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodOnDemandCash(
    decimal ChangeFor
);
