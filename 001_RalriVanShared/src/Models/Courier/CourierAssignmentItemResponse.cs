namespace RalriVan.Shared.Models.Courier;

/// <summary>Item do pedido atribuído ao entregador.</summary>
public record CourierAssignmentItemResponse(string Name, decimal Quantity, string? Observation);
