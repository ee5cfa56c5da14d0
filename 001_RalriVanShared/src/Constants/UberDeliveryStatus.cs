namespace RalriVan.Shared.Constants;

/// <summary>
/// Situações da entrega Uber Direct (campo status da API, minúsculo).
/// </summary>
public static class UberDeliveryStatus
{
    /// <summary>
    /// Values are lowercase to match the API; compare exactly.
    /// </summary>
    public const string Pending = "pending";
    public const string Pickup = "pickup";
    public const string PickupComplete = "pickup_complete";
    public const string Dropoff = "dropoff";
    public const string Delivered = "delivered";
    /// <summary>
    /// Single-l spelling as the API sends it, unlike Cancelled in the enums.
    /// </summary>
    public const string Canceled = "canceled";
    public const string Returned = "returned";
}
