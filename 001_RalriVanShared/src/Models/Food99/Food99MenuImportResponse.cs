namespace RalriVan.Shared.Models.Food99;

// Resultado do "Importar cardapio da 99": quantidades aplicadas ao cardapio interno,
// conta por entidade.
public record Food99MenuImportResponse(
    int Categories,
    int Products,
    int Groups,
    int Options,
    int Photos
);
