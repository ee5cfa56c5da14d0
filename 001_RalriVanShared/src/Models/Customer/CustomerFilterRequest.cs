using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Customer;

/// <summary>
/// Request to filter customers by name, phone, segment or inactivity.
/// </summary>
public record CustomerFilterRequest(
    int PageIndex = 1,
    int PageSize = 10,
    string? Name = null,
    string? Phone = null,
    CustomerSegment? Segment = null,
    int? InactiveDays = null);
