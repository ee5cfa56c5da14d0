namespace RalriVan.Shared.Enums;

/// <summary>Estados reportáveis do entregador disponibilizado pelo iFood.</summary>
public enum IFoodDriverStatus
{
    /// <summary>
    /// Values follow the order of a delivery run, from assignment to the return to the store.
    /// </summary>
    Assigned = 1,
    GoingToOrigin = 2,
    ArrivedAtOrigin = 3,
    Collected = 4,
    ArrivedAtDestination = 5,
    ReturningToOrigin = 6,
    ReturnedToOrigin = 7
}
