// Stand-in for the backend API, written for RalriVan: /api/v1/user (staff accounts of the users
// page: create, edit, activate, roles, password).
using DegustApi.Security;
using DegustApi.Store;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Models.User;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// The same <see cref="UserRecord"/>s <see cref="SessionService"/> signs in: a user made here
/// signs in with the password given here and gets the roles assigned here. The writes answer a
/// JSON true (the app's UserService reads a bool). A password follows the staff rule
/// (CourierRules.IsStrongPassword); a user name is used once.
/// </summary>
public static class UserEndpoints
{
    private const string Required = "Obrigatório.";

    public static IEndpointRouteBuilder MapUserEndpoints(this IEndpointRouteBuilder app)
    {
        var user = app.MapGroup("/api/v1/user");

        user.MapPost("/search", (ApplicationUserFilterRequest filter, DataStore store) => store.Read(s =>
            Paging.Page(s.Users
                    .Where(u => filter.Active is null || u.Active == filter.Active)
                    .Where(u => string.IsNullOrWhiteSpace(filter.Name)
                        || u.Name.Contains(filter.Name.Trim(), StringComparison.OrdinalIgnoreCase)
                        || u.UserName.Contains(filter.Name.Trim(), StringComparison.OrdinalIgnoreCase))
                    .Where(u => filter.CreatedFrom is null || u.CreatedAt >= filter.CreatedFrom)
                    .Where(u => filter.CreatedTo is null || u.CreatedAt <= filter.CreatedTo)
                    .OrderByDescending(u => u.CreatedAt)
                    .Select(u => new ApplicationUserResponse(u.Name, u.UserName, u.Active, u.TaxId, u.Address, u.CreatedAt,
                        [.. u.Roles.Select(r => r.ToString())])),
                filter.PageIndex, filter.PageSize)));

        user.MapPost("", (RegisterRequest request, DataStore store, TimeProvider clock) =>
        {
            var errors = new List<ErrorDetail>();
            if (string.IsNullOrWhiteSpace(request.UserName))
                errors.Add(new(nameof(RegisterRequest.UserName), Required));
            else if (request.UserName.Trim().Any(char.IsWhiteSpace))
                errors.Add(new(nameof(RegisterRequest.UserName), "O usuário não pode ter espaços."));
            if (string.IsNullOrWhiteSpace(request.Name))
                errors.Add(new(nameof(RegisterRequest.Name), Required));
            if (!CourierRules.IsStrongPassword(request.Password))
                errors.Add(new(nameof(RegisterRequest.Password), CourierRules.PasswordRuleMessage));
            return store.Write(s =>
            {
                if (errors.Count == 0 && s.FindUser(request.UserName.Trim()) is not null)
                    errors.Add(new(nameof(RegisterRequest.UserName), "O nome de usuário não está disponível."));
                if (errors.Count > 0)
                    throw Invalid("Não foi possível cadastrar o usuário.", errors);
                s.Users.Add(new UserRecord
                {
                    UserName = request.UserName.Trim(),
                    Name = request.Name.Trim(),
                    PasswordHash = PasswordHasher.Hash(request.Password),
                    TaxId = Text(request.TaxId),
                    Address = Text(request.Address),
                    CreatedAt = clock.GetUtcNow(),
                });
                return true;
            });
        });

        user.MapPut("", (ApplicationUserUpdateRequest request, DataStore store) => store.Write(s =>
        {
            var u = Find(s, request.UserName);
            if (string.IsNullOrWhiteSpace(request.Name))
                throw Invalid("Não foi possível atualizar o usuário.", [new(nameof(ApplicationUserUpdateRequest.Name), Required)]);
            u.Name = request.Name.Trim();
            u.Active = request.Active;
            u.TaxId = Text(request.TaxId);
            u.Address = Text(request.Address);
            return true;
        }));

        user.MapPut("/roles", (RoleAssignRequest request, DataStore store) => store.Write(s =>
        {
            var u = Find(s, request.UserName);
            var roles = new List<(Role Role, bool Selected)>();
            foreach (var item in request.Roles ?? [])
            {
                if (!Enum.TryParse<Role>(item.Name, ignoreCase: true, out var role) || !Enum.IsDefined(role))
                    AuthException.ThrowRoleNotFound();
                roles.Add((role, item.Selected));
            }
            // Roles the request does not name (a developer's) stay as they are.
            u.Roles = [.. u.Roles.Where(r => roles.All(x => x.Role != r)).Concat(roles.Where(x => x.Selected).Select(x => x.Role)).Distinct()];
            return true;
        }));

        user.MapPut("/password", (SetUserPasswordRequest request, DataStore store) => store.Write(s =>
        {
            var u = Find(s, request.UserName);
            if (!CourierRules.IsStrongPassword(request.NewPassword))
                throw Invalid(CourierRules.PasswordRuleMessage, [new(nameof(SetUserPasswordRequest.NewPassword), CourierRules.PasswordRuleMessage)]);
            u.PasswordHash = PasswordHasher.Hash(request.NewPassword);
            // Sessions opened with the old password end.
            s.Sessions.RemoveAll(x => x.UserId == u.Id);
            return true;
        }));

        return app;
    }

    private static UserRecord Find(DataStore s, string? userName) =>
        (string.IsNullOrWhiteSpace(userName) ? null : s.FindUser(userName.Trim())) ?? throw AuthException.ThrowUserNotExist();

    /// <summary>One field wrong: its message is the headline too.</summary>
    private static ValidationException Invalid(string message, List<ErrorDetail> errors) =>
        new(new ErrorResponse(errors.Count == 1 ? errors[0].Message : message, ErrorRespondCode.BAD_REQUEST, errors));

    private static string? Text(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}
