/*
 * Holds paging and optional filters for a payment query: page 1 of size 10 by default, with each
 * filter left null unless set.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Payment;

public record PaymentFilterRequest(
    int PageIndex = 1,
    int PageSize = 10,
    PaymentStatus? Status = null,
    PaymentMethod? Method = null,
    Guid? OrderId = null,
    string? SearchTerm = null,
    DateTimeOffset? DateFrom = null,
    DateTimeOffset? DateTo = null);
