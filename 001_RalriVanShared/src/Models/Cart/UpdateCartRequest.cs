/*
 * Wraps the requested product lines; Products starts as an empty list rather than null.
 */
namespace RalriVan.Shared.Models.Cart;

public class UpdateCartRequest
{
    public List<UpdateCartProductRequest> Products { get; set; } = [];
}
