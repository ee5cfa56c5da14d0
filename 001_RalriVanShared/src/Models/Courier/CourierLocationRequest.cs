/*
 * Immutable request carrying one coordinate pair as two doubles, with latitude placed before
 * longitude in positional order.
 */
namespace RalriVan.Shared.Models.Courier;

public record CourierLocationRequest(double Latitude, double Longitude);
