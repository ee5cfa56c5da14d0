namespace RalriVan.Shared.Models.Customer;

/// <summary>
/// Request to create a new customer. Birthday fields are optional.
/// </summary>
public record CreateCustomerRequest(
    string Name,
    string Phone,
    int? BirthDay = null,
    int? BirthMonth = null);
