/*
 * Fee is a whole number of cents; duration and expiry can be null.
 */
using System;

namespace RalriVan.Shared.Models.Uber
{
    public record UberQuote(
        string Id,
        long FeeCents,
        int? DurationMinutes,
        DateTimeOffset? ExpiresAt);
}
