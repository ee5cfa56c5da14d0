/*
 * An immutable record pairing a category's Guid identifier with its name.
 */
namespace RalriVan.Shared.Models.Menu;

public record MenuCategoryResponse(Guid Id, string Name);
