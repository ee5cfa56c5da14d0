/*
 * Carries the details needed to create a courier, including a password and pay terms.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Courier;

/// <summary>
/// If PayMode and PayAmount are omitted, they default to FixedPerDelivery and zero.
/// </summary>
public record CreateCourierRequest(
    string Name,
    string Phone,
    string Vehicle,
    string Plate,
    string Password,
    CourierPayMode PayMode = CourierPayMode.FixedPerDelivery,
    decimal PayAmount = 0);
