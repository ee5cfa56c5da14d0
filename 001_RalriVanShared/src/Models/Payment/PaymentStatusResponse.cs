/*
 * Reports just a payment's id and status, without amounts or gateway details.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Payment;

public record PaymentStatusResponse(
    Guid Id,
    PaymentStatus Status);
