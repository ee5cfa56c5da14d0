namespace RalriVan.Shared.Models.SideDish;

/// <summary>
/// Parâmetros de filtro e paginação para a listagem de grupos de acompanhamentos.
/// </summary>
/// <param name="PageIndex">Página atual (padrão 1).</param>
/// <param name="PageSize">Quantidade de registros por página.</param>
/// <param name="Name">Filtro por nome do grupo.</param>
/// <param name="CreatedFrom">Data de criação mínima para o filtro.</param>
/// <param name="CreatedTo">Data de criação máxima para o filtro.</param>
public record SideDishFilterRequest(
    int              PageIndex   = 1,
    int              PageSize    = 10,
    string?          Name        = null,
    DateTimeOffset?  CreatedFrom = null,
    DateTimeOffset?  CreatedTo   = null);
