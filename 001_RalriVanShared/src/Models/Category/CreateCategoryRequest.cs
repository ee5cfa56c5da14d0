/*
 * Request record that carries only the name for a new category.
 */
namespace RalriVan.Shared.Models.Category;

public record CreateCategoryRequest(string Name);
