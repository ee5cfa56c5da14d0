/*
 * Declares cart searching: a filter goes in and one page of cart responses comes back.
 */
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.Cart;

namespace RalriVan.Services.Cart.Interfaces;

public interface ICartService
{
    Task<PaginationResult<CartResponse>> SearchAsync(CartFilterRequest filter);
}
