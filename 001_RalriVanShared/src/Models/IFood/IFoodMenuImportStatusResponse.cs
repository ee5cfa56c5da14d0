/*
 * Single flag telling the caller whether a menu import is allowed.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodMenuImportStatusResponse(
    bool CanImport
);
