namespace RalriVan.Shared.Models.Menu;

/// <summary>
/// Identifica o cliente por telefone para reidratar dados já salvos
/// na abertura do checkout pelo cardápio público.
/// </summary>
public record MenuCustomerRequest(string Phone);
