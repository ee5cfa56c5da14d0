/*
 * Immutable request record carrying a single boolean, Featured.
 */
namespace RalriVan.Shared.Models.Product
{
    public record FeatureProductRequest(bool Featured);
}
