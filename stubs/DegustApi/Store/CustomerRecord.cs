// Stand-in for the backend API, written for RalriVan: a customer of the store.
using RalriVan.Shared.Models.Customer;

namespace DegustApi.Store;

/// <summary>
/// One per phone (digits only). The orders endpoints add customers by phone when an order names
/// one; the list's totals come from those orders.
/// </summary>
public sealed class CustomerRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public string Phone { get; set; } = "";
    public int? BirthDay { get; set; }
    public int? BirthMonth { get; set; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    public CustomerResponse ToResponse() => new(Id, Name, Phone, CreatedAt, UpdatedAt);
}
