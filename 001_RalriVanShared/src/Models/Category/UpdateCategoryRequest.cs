/*
 * Record carrying a category's new name and active flag for an update.
 */
namespace RalriVan.Shared.Models.Category;

public record UpdateCategoryRequest(string Name, bool Active);
