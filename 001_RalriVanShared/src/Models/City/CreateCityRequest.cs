/*
 * Request record for a new city; Name and State have no defaults, so both must be given.
 */
namespace RalriVan.Shared.Models.City;

public record CreateCityRequest(string Name, string State);
