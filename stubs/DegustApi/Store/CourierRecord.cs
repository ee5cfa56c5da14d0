// Stand-in for the backend API, written for RalriVan: one of the store's own couriers.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Courier;

namespace DegustApi.Store;

/// <summary>
/// The password (for the courier app, not this one) is kept only as a
/// <see cref="Security.PasswordHasher"/> hash. Deliveries are the orders that name the courier.
/// </summary>
public sealed class CourierRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public string Phone { get; set; } = "";
    public string? Vehicle { get; set; }
    public string? Plate { get; set; }
    public string PasswordHash { get; set; } = "";
    public bool Active { get; set; } = true;
    public bool Available { get; set; } = true;
    public CourierPayMode PayMode { get; set; } = CourierPayMode.FixedPerDelivery;
    public decimal PayAmount { get; set; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    public CourierResponse ToResponse(int activeDeliveries) => new(
        Id, Name, Phone, Vehicle, Plate, Active, Available, PayMode, PayAmount, CreatedAt, UpdatedAt, activeDeliveries);
}

/// <summary>
/// A settlement made with a courier: the deliveries it closed (by order id) and the totals of the
/// statement at that moment. A delivery in one is no longer in the courier's statement.
/// </summary>
public sealed record CourierSettlementRecord(
    Guid Id,
    Guid CourierId,
    List<Guid> OrderIds,
    decimal FeeTotal,
    decimal CashTotal,
    decimal Balance,
    bool PaidFromCashRegister,
    DateTimeOffset CreatedAt);
