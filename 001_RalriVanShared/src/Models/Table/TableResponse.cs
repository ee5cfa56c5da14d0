/*
 * Returns a table's number, status, active flag, QR token and timestamps.
 */
namespace RalriVan.Shared.Models.Table;
public record TableResponse(
    Guid Id,
    int Number,
    Enums.TableStatus Status,
    bool Active,
    string QrToken,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt
);
