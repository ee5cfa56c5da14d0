/*
 * Paging values plus three optional filters: Status, From and To are nullable.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.CashRegister;

public record CashRegisterFilterRequest(
    int PageIndex,
    int PageSize,
    CashRegisterStatus? Status,
    DateTimeOffset? From,
    DateTimeOffset? To);
