/*
 * Record for one option: name, integer quantity, total and a highlight flag.
 */
namespace RalriVan.Shared.Models.Order;

public record OrderCustomerOptionResponse(string Name, int Quantity, decimal Total, bool Highlight);
