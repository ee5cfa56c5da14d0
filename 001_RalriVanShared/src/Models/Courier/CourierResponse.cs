namespace RalriVan.Shared.Models.Courier;

using RalriVan.Shared.Enums;

/// <summary>
/// Courier response payload.
/// </summary>
/// <param name="Id">Courier unique identifier.</param>
/// <param name="Name">Courier name.</param>
/// <param name="Phone">Optional phone number.</param>
/// <param name="Vehicle">Vehicle description.</param>
/// <param name="Plate">Vehicle plate.</param>
/// <param name="Active">Whether the courier is active.</param>
/// <param name="Available">Whether the courier is available.</param>
/// <param name="PayMode">Payment mode.</param>
/// <param name="PayAmount">Payment amount.</param>
/// <param name="CreatedAt">Creation timestamp.</param>
/// <param name="UpdatedAt">Last update timestamp.</param>
public record CourierResponse(Guid Id, string Name, string? Phone, string? Vehicle, string? Plate, bool Active, bool Available, CourierPayMode PayMode, decimal PayAmount, DateTimeOffset CreatedAt, DateTimeOffset? UpdatedAt, int ActiveDeliveries = 0);
