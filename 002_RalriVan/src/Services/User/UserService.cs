using RalriVan.Models;
using RalriVan.Services.User.Interfaces;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.User;

namespace RalriVan.Services.User;

/// <summary>
/// Client for the user administration calls of the users page, one path under BaseUrl each.
/// </summary>
public class UserService(IHttpClientFactory httpClientFactory) : BaseService, IUserService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;

    private const string BaseUrl = "/api/v1/user";

    private HttpClient Client => _httpClientFactory.CreateClient(ClientName);

    /// <summary>
    /// Returns null when the call fails; the grid then shows an empty page.
    /// </summary>
    public Task<PaginationResult<ApplicationUserResponse>?> SearchAsync(ApplicationUserFilterRequest filter)
        => SearchJsonAsync<ApplicationUserResponse>(Client, $"{BaseUrl}/search", filter);

    public Task<ApiResult<bool>> RegisterAsync(RegisterRequest request)
        => SendJsonAsync<bool>(Client, HttpMethod.Post, BaseUrl, request, "Erro ao cadastrar o usuário.");

    public Task<ApiResult<bool>> UpdateAsync(ApplicationUserUpdateRequest request)
        => SendJsonAsync<bool>(Client, HttpMethod.Put, BaseUrl, request, "Erro ao atualizar o usuário.");

    public Task<ApiResult<bool>> AssignRoleAsync(RoleAssignRequest request)
        => SendJsonAsync<bool>(Client, HttpMethod.Put, $"{BaseUrl}/roles", request, "Erro ao salvar as funções do usuário.");

    public Task<ApiResult<bool>> SetPasswordAsync(SetUserPasswordRequest request)
        => SendJsonAsync<bool>(Client, HttpMethod.Put, $"{BaseUrl}/password", request, "Erro ao alterar a senha do usuário.");
}
