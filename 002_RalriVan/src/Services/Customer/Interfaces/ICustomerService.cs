/*
 * Declares customer search and upkeep. Search returns a page of CustomerListItemResponse, a
 * different type from the CustomerResponse that create and update return.
 */
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Models.Customer;

namespace RalriVan.Services.Customer.Interfaces;

public interface ICustomerService
{
    Task<PaginationResult<CustomerListItemResponse>> SearchAsync(CustomerFilterRequest filter);
    Task<ApiResult<CustomerResponse>> CreateAsync(CreateCustomerRequest request);
    Task<ApiResult<CustomerResponse>> UpdateAsync(System.Guid id, UpdateCustomerRequest request);
    Task<ApiResult<bool>> DeleteAsync(System.Guid id);
}
