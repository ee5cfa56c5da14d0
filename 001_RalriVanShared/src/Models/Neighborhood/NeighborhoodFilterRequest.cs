using System;

namespace RalriVan.Shared.Models.Neighborhood;

/// <summary>
/// Filtro de listagem de bairros. Todos os campos opcionais: PageIndex/PageSize
/// default 1/10.
/// </summary>
/// <param name="PageIndex">Número da página (default 1)</param>
/// <param name="PageSize">Tamanho da página (default 10)</param>
/// <param name="Name">Filtra por nome</param>
/// <param name="CreatedFrom">Filtra bairros criados a partir desta data</param>
/// <param name="CreatedTo">Filtra bairros criados até esta data</param>
public record NeighborhoodFilterRequest(
    int PageIndex = 1,
    int PageSize = 10,
    string? Name = null,
    DateTimeOffset? CreatedFrom = null,
    DateTimeOffset? CreatedTo = null);
