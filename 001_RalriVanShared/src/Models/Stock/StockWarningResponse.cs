using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

/// <summary>
/// Representa um item com estoque insuficiente no contexto do aviso do dashboard.
/// </summary>
/// <param name="Name">Nome do item de estoque.</param>
/// <param name="Quantity">Quantidade atual disponível.</param>
/// <param name="Unit">Unidade de medida do item.</param>
public record StockWarningResponse(
    string    Name,
    decimal   Quantity,
    StockUnit Unit);
