namespace RalriVan.Shared.Rules;

/// <summary>
/// Como o cliente recebe o pedido.
/// </summary>
public enum CustomerOrderKind { Delivery, Pickup, Table }
