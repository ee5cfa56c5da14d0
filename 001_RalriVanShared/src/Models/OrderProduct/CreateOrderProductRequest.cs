using RalriVan.Shared.Models.SideDish;

namespace RalriVan.Shared.Models.OrderProduct;

/// <summary>Request para criar um produto do pedido</summary>
public record CreateOrderProductRequest(Guid ProductId, decimal Quantity, List<OptionChoice> Items, string? Observation = null, Guid? ExternalId = null);
