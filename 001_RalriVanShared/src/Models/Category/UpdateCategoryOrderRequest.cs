/*
 * Request record that carries category ids as a list, which keeps their order.
 */
namespace RalriVan.Shared.Models.Category;

public record UpdateCategoryOrderRequest(List<Guid> CategoryIds);
