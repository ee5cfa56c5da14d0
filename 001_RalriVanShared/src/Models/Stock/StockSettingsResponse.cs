using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

/// <summary>
/// Representa as configurações de controle de estoque de um estabelecimento.
/// </summary>
/// <param name="Mode">Modo de controle de estoque.</param>
/// <param name="LowCount">Contagem a partir da qual o estoque é considerado baixo.</param>
public record StockSettingsResponse(
    StockMode Mode,
    int       LowCount);
