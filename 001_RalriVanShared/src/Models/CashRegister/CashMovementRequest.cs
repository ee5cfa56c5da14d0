/*
 * Input record for a cash movement; ClientRequestId can be omitted and then defaults to null.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.CashRegister;

public record CashMovementRequest(
    CashMovementType Type,
    decimal Amount,
    string Description,
    Guid? ClientRequestId = null);
