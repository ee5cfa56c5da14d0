/*
 * An immutable record with a city name; State defaults to an empty string when omitted.
 */
namespace RalriVan.Shared.Models.Menu;

public record MenuCityResponse(string Name, string State = "");
