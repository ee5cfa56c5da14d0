/*
 * One manifest line, with its price as a whole number of cents.
 */
namespace RalriVan.Shared.Models.Uber
{
    public record UberManifestItem(string Name, int Quantity, long PriceCents);
}
