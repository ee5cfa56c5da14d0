namespace RalriVan.Shared.Models.Courier;

using RalriVan.Shared.Enums;

/// <summary>
/// Ordered route plan for a courier, ready to be navigated.
/// </summary>
/// <param name="Stops">Ordered stops (first = next delivery).</param>
/// <param name="MapsUrl">Link opening a map with the full route.</param>
/// <param name="ByStreets">True when the route follows real streets; false when it is the straight-line fallback.</param>
/// <param name="PickupFirst">True when the courier picks up in the store before delivering.</param>
/// <param name="StoreMinutes">Driving time from the store to the first stop, when by streets.</param>
/// <param name="TotalMinutes">Driving time from the store through all stops, when by streets.</param>
/// <param name="TotalKm">Driving distance for the whole route; null when using the straight-line fallback.</param>
public record CourierRouteResponse(List<CourierRouteStopResponse> Stops, string MapsUrl, bool ByStreets, bool PickupFirst = false, int? StoreMinutes = null, int? TotalMinutes = null, double? TotalKm = null);

/// <summary>
/// A single stop in a courier route.
/// </summary>
/// <param name="AssignmentId">CourierAssignment unique identifier.</param>
/// <param name="OrderNumber">Delivery order code.</param>
/// <param name="Status">Current assignment status.</param>
/// <param name="Address">Delivery address.</param>
/// <param name="CustomerName">Customer contact name.</param>
/// <param name="Latitude">Destination latitude.</param>
/// <param name="Longitude">Destination longitude.</param>
/// <param name="Minutes">Driving time from the previous stop (or from the store for the first stop), when by streets.</param>
/// <param name="Km">Driving distance from the previous stop (or from the store for the first stop), when by streets.</param>
public record CourierRouteStopResponse(Guid AssignmentId, int OrderNumber, CourierAssignmentStatus Status, string Address, string CustomerName, double? Latitude, double? Longitude, int? Minutes = null, double? Km = null);
