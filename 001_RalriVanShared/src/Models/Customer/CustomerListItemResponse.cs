namespace RalriVan.Shared.Models.Customer;

/// <summary>Resposta para listagem de clientes (resumida).</summary>
public record CustomerListItemResponse(
    Guid Id,
    string Name,
    string Phone,
    int? BirthDay,
    int? BirthMonth,
    string? Address,
    int OrderCount,
    decimal TotalSpent,
    DateTimeOffset? LastOrderAt,
    DateTimeOffset CreatedAt);
