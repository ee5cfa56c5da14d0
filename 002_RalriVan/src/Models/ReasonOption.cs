namespace RalriVan.Models;

/// <summary>Item de um catálogo do backend (cancelamento / resolução de problema): código estável + descrição legível.</summary>
public record ReasonOption(string Code, string Description);
