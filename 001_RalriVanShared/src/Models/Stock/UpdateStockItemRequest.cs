using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Stock;

/// <summary>
/// Requisição de atualização de item existente no estoque.
/// </summary>
/// <param name="Name">Novo nome do insumo.</param>
/// <param name="Unit">Nova unidade de medida.</param>
/// <param name="MinimumQuantity">Nova quantidade mínima.</param>
/// <param name="Cost">Novo custo por unidade.</param>
/// <param name="Active">Indica se o item deve permanecer ativo após a atualização.</param>
public record UpdateStockItemRequest(
    string    Name,
    StockUnit Unit,
    decimal   MinimumQuantity,
    decimal   Cost,
    bool      Active);
