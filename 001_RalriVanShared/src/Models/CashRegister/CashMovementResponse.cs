/*
 * Immutable record of a stored cash movement; CreatedByName may be null, and CreatedAt keeps its
 * offset.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.CashRegister;

public record CashMovementResponse(
    Guid Id,
    CashMovementType Type,
    decimal Amount,
    string Description,
    string? CreatedByName,
    DateTimeOffset CreatedAt);
