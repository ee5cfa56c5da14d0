/*
 * Mutable class for one requested cart line; Quantity is 1 when the caller does not set it.
 */
using RalriVan.Shared.Models.SideDish;

namespace RalriVan.Shared.Models.Cart;

public class UpdateCartProductRequest
{
    public Guid ProductId { get; set; }
    public decimal Quantity { get; set; } = 1;
    public List<OptionChoice>? Items { get; set; }
    public string? Observation { get; set; }
}
