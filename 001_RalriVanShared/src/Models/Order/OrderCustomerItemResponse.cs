/*
 * Record holding one item's name, decimal quantity, optional observation and optional option list.
 */
namespace RalriVan.Shared.Models.Order;

public record OrderCustomerItemResponse(string Name, decimal Quantity, string? Observation = null, List<OrderCustomerOptionResponse>? Options = null);
