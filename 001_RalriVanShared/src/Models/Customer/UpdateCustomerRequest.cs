namespace RalriVan.Shared.Models.Customer;

/// <summary>Dados para atualizar um cliente.</summary>
public record UpdateCustomerRequest(string Name, int? BirthDay = null, int? BirthMonth = null);
