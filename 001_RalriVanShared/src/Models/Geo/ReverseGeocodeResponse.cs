/*
 * Holds an address split into six string parts, from street to postal code.
 */
namespace RalriVan.Shared.Models.Geo;

public record ReverseGeocodeResponse(
    string Street,
    string Number,
    string Neighborhood,
    string City,
    string State,
    string PostalCode);
