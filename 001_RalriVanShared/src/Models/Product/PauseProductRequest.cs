/*
 * Immutable request record carrying a single boolean, Paused.
 */
namespace RalriVan.Shared.Models.Product
{
    public record PauseProductRequest(bool Paused);
}
