namespace RalriVan.Shared.Models.Customer;

/// <summary>Resposta com os dados de um cliente.</summary>
public record CustomerResponse(
    Guid Id,
    string Name,
    string Phone,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt);
