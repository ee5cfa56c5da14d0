/*
 * Same shape as the create request: Name and State, both without defaults.
 */
namespace RalriVan.Shared.Models.City;

public record UpdateCityRequest(string Name, string State);
