using RalriVan.Shared.Models.SideDish;

namespace RalriVan.Shared.Models.Order;

/// <summary>Request para atualizar um produto do pedido</summary>
public record UpdateOrderProductRequest(Guid ProductId, decimal Quantity, List<OptionChoice> Items, string? Observation = null, Guid? Id = null);
