/*
 * Reports five integer counts: categories, products, groups, options and photos.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodMenuImportResponse(
    int Categories,
    int Products,
    int Groups,
    int Options,
    int Photos
);
