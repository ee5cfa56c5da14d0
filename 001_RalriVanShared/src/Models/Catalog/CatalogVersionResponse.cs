/*
 * Wraps the catalog version number in a record as a 64-bit long.
 */
namespace RalriVan.Shared.Models.Catalog;

public record CatalogVersionResponse(long Version);
