/*
 * Positional record for a saved address; only a flag tells whether a complement exists.
 */
namespace RalriVan.Shared.Models.Menu
{
    public record MenuSavedAddressResponse(
    string Street,
    string Number,
    Guid NeighborhoodId,
    string District,
    bool HasComplement);

}
