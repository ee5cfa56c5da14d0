namespace RalriVan.Shared.Models.Courier;

/// <summary>Atribui um pedido a um entregador.</summary>
public record AssignCourierRequest(Guid OrderId, Guid CourierId);
