/*
 * Contract for user management: a paged search whose result may be null, plus register, update,
 * role assignment and password set, each reporting its outcome as ApiResult<bool>.
 */
using RalriVan.Models;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.User;

namespace RalriVan.Services.User.Interfaces;

public interface IUserService
{
    Task<PaginationResult<ApplicationUserResponse>?> SearchAsync(ApplicationUserFilterRequest filter);
    Task<ApiResult<bool>> RegisterAsync(RegisterRequest request);
    Task<ApiResult<bool>> UpdateAsync(ApplicationUserUpdateRequest request);
    Task<ApiResult<bool>> AssignRoleAsync(RoleAssignRequest request);
    Task<ApiResult<bool>> SetPasswordAsync(SetUserPasswordRequest request);
}
