/*
 * Code-behind for a Blazor user administration page: a Syncfusion grid of users with name and
 * active filters, plus modals for creating a user, editing profile and password, and assigning a
 * single role, and an inline active toggle. Filters become parameters on a fresh Query, and each
 * successful change refreshes the grid. The create, edit and role saves share one isSaving flag
 * that blocks re-entry. Creation is two service calls, register and then role assignment, and a
 * failed assignment still counts as a created user.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Grids;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.User.Interfaces;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.User;

namespace RalriVan.Components.Pages.Users;

public partial class Users : ComponentBase
{
    [Inject]
    private IToastService Toast { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IAuthService AuthService { get; set; } = null!;

    [Inject]
    private IUserService UserService { get; set; } = null!;

    /// <summary>
    /// Replaced rather than mutated by ApplySearch, which then refreshes the grid.
    /// </summary>
    private Query _query = new();
    /// <summary>
    /// Checked for null before every Refresh, since the component reference is only set once the
    /// grid has rendered.
    /// </summary>
    private SfGrid<ApplicationUserResponse> _grid = null!;
    private readonly int[] _pageSizes = [10, 20, 50, 100];
    /// <summary>
    /// Set once from RoleAccess.EnsureAsync during initialization; isLoading stays true until that
    /// call returns.
    /// </summary>
    private bool _authorized;
    private bool isLoading = true;

    private string? filterName;
    /// <summary>
    /// Null means no active filter; true and false match the two ActiveOptions entries.
    /// </summary>
    private bool? filterActive;

    // New user modal
    private bool showNewModal;
    private string newUserName = string.Empty;
    private string newName = string.Empty;
    private string newPassword = string.Empty;
    private string newPasswordConfirm = string.Empty;
    private string? newTaxId;
    private string? newAddress;
    /// <summary>
    /// Defaults to "Waiter" each time the new-user modal opens.
    /// </summary>
    private string newSelectedRole = "Waiter";

    // Edit modal
    private bool showEditModal;
    private string formUserName = string.Empty;
    private string? formTaxId;
    private string? formAddress;
    private string formName = string.Empty;
    private bool formActive;

    // Role modal
    private bool showRoleModal;
    private string roleUserName = string.Empty;
    private string selectedRole = "Waiter";

    /// <summary>
    /// Only these three roles can be assigned; "developer" has a label in RoleLabel but never
    /// appears in a role request.
    /// </summary>
    private static readonly string[] AvailableRoles = ["Admin", "Waiter", "Chef"];

    /// <summary>
    /// Case-insensitive mapping to display labels: "ADMIN" gives "Administrador", an unknown role
    /// is returned unchanged, and null gives "-".
    /// </summary>
    private static string RoleLabel(string role) => role?.ToLowerInvariant() switch
    {
        "admin" => "Administrador",
        "waiter" => "Garçom",
        "chef" => "Cozinheiro",
        "developer" => "Desenvolvedor",
        _ => role ?? "-"
    };

    // Password fields (edit user modal)
    private string editPwNew = string.Empty;
    private string editPwConfirm = string.Empty;
    /// <summary>
    /// Filled from a failed service result's FieldErrors and cleared when a modal opens or a create
    /// or edit save starts.
    /// </summary>
    private Dictionary<string, string>? fieldErrors;
    /// <summary>
    /// Shared by SaveNewUser, SaveUser and SaveRoles so only one of them runs at a time;
    /// ToggleActive does not check it.
    /// </summary>
    private bool isSaving;

    protected override async Task OnInitializedAsync()
    {
        _authorized = await RalriVan.Utilities.RoleAccess.EnsureAsync(AuthService, Navigation);
        isLoading = false;
    }

    // ── Search ───────────────────────────────────────────────────

    private async Task ApplySearch()
    {
        // A new Query is built each time so a cleared filter drops out. For example, filterName "
        // Ana " and filterActive false give the params name "Ana" and active false.
        var q = new Query();

        if (!string.IsNullOrWhiteSpace(filterName))
            q = q.AddParams("name", filterName.Trim());

        if (filterActive is not null)
            q = q.AddParams("active", filterActive.Value);

        _query = q;

        if (_grid is not null)
            await _grid.Refresh();
    }

    private async Task ClearSearch()
    {
        filterName = null;
        filterActive = null;
        await ApplySearch();
    }

    private async Task OnSearchKey(KeyboardEventArgs e)
    {
        // Both the main and keypad Enter keys trigger the search.
        if (e.Key is "Enter" or "NumpadEnter")
            await ApplySearch();
    }

    private record ActiveOption(string Text, bool? Value);

    private static readonly ActiveOption[] ActiveOptions =
    [
        new("Ativo", true),
        new("Inativo", false)
    ];

    // ── New user modal ────────────────────────────────────────────

    private void OpenNewUserModal()
    {
        newUserName = string.Empty;
        newName = string.Empty;
        newPassword = string.Empty;
        newPasswordConfirm = string.Empty;
        newTaxId = null;
        newAddress = null;
        newSelectedRole = "Waiter";
        fieldErrors = null;
        showNewModal = true;
    }

    /// <summary>
    /// Validation stops at the first problem: username and name, then password, then confirmation.
    /// Username and name are trimmed, but the password and the optional tax ID and address are sent
    /// as typed.
    /// </summary>
    private async Task SaveNewUser()
    {
        if (isSaving) return;

        if (string.IsNullOrWhiteSpace(newUserName) || string.IsNullOrWhiteSpace(newName))
        {
            Toast.Warning("Informe usuário e nome.");
            return;
        }

        if (string.IsNullOrWhiteSpace(newPassword))
        {
            Toast.Warning("Informe a senha.");
            return;
        }

        if (newPassword != newPasswordConfirm)
        {
            Toast.Warning("As senhas não conferem.");
            return;
        }

        isSaving = true;
        fieldErrors = null;
        // Forces a render so the saving state shows before the awaited service call.
        StateHasChanged();

        try
        {
            var creation = await UserService.RegisterAsync(new RegisterRequest(newUserName.Trim(), newName.Trim(), newPassword, newTaxId, newAddress));
            if (!creation.Success)
            {
                Toast.Error(creation.ErrorMessage ?? "Não foi possível registrar o usuário.");
                fieldErrors = creation.FieldErrors;
                return;
            }

            // Sends every available role with a flag, only the chosen one true. For example,
            // newSelectedRole "chef" gives Admin false, Waiter false, Chef true.
            var assignment = await UserService.AssignRoleAsync(new RoleAssignRequest(
                newUserName.Trim(),
                AvailableRoles.Select(r => new SelectItem(r, string.Equals(r, newSelectedRole, StringComparison.OrdinalIgnoreCase))).ToList()));

            // A failed assignment only warns: the success toast still follows, the modal closes
            // and the grid refreshes.
            if (!assignment.Success)
            {
                Toast.Warning($"Usuário criado, mas não foi possível atribuir a função: {assignment.ErrorMessage}");
            }

            Toast.Success("Usuário criado com sucesso.");
            showNewModal = false;

            if (_grid is not null)
                await _grid.Refresh();
        }
        finally
        {
            // Runs on early return and on exception alike, so the flag never stays stuck.
            isSaving = false;
            StateHasChanged();
        }
    }

    // ── Edit modal ───────────────────────────────────────────────

    private void OpenEditModal(ApplicationUserResponse user)
    {
        formUserName = user.UserName ?? string.Empty;
        formName = user.FullName ?? string.Empty;
        formTaxId = user.TaxId;
        formAddress = user.Address;
        // A null Active opens the form as inactive.
        formActive = user.Active ?? false;
        editPwNew = string.Empty;
        editPwConfirm = string.Empty;
        fieldErrors = null;
        showEditModal = true;
    }

    private void CloseEditModal() => showEditModal = false;

    private async Task SaveUser()
    {
        if (isSaving) return;

        if (string.IsNullOrWhiteSpace(formName))
        {
            Toast.Warning("O nome é obrigatório.");
            return;
        }

        // A blank new password skips the password change, and the confirmation field is then
        // ignored.
        if (!string.IsNullOrWhiteSpace(editPwNew) && editPwNew != editPwConfirm)
        {
            Toast.Warning("As senhas não conferem.");
            return;
        }

        isSaving = true;
        fieldErrors = null;
        StateHasChanged();

        try
        {
            // Sends the username unchanged; it identifies the user and is not edited in this
            // modal.
            var request = new ApplicationUserUpdateRequest(formUserName, formName, formActive, formTaxId, formAddress);

            var result = await UserService.UpdateAsync(request);

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                fieldErrors = result.FieldErrors;
                return;
            }

            // Submit password change if any (admin-forced, no current-password check)
            if (!string.IsNullOrWhiteSpace(editPwNew))
            {
                // Runs only after the profile update succeeds. If it fails, the method returns
                // with the modal still open, though the profile is already saved.
                var pwResult = await UserService.SetPasswordAsync(
                    new SetUserPasswordRequest(formUserName, editPwNew));

                if (!pwResult.Success)
                {
                    Toast.Error(pwResult.ErrorMessage ?? "Usuário salvo, mas não foi possível alterar a senha.");
                    return;
                }
            }

            Toast.Success("Usuário atualizado com sucesso.");
            CloseEditModal();

            if (_grid is not null)
                await _grid.Refresh();
        }
        finally
        {
            isSaving = false;
            StateHasChanged();
        }
    }

    // ── Toggle active ─────────────────────────────────────────────

    private async Task ToggleActive(ApplicationUserResponse user)
    {
        // Null Active counts as false, so toggling a null user sets it to true. The other fields
        // are sent back as loaded so the update keeps them.
        var active = !(user.Active ?? false);
        var request = new ApplicationUserUpdateRequest(user.UserName ?? string.Empty, user.FullName ?? string.Empty, active, user.TaxId, user.Address);

        var result = await UserService.UpdateAsync(request);

        if (!result.Success)
        {
            Toast.Error(result.ErrorMessage ?? "Não foi possível alterar o status.");
            return;
        }

        if (_grid is not null)
            await _grid.Refresh();

        // Shown only after the update succeeds and the grid has refreshed.
        Toast.Success(active ? "Usuário ativado." : "Usuário desativado.");
    }

    // ── Roles ─────────────────────────────────────────────────────

    private void OpenRoleModal(ApplicationUserResponse user)
    {
        roleUserName = user.UserName ?? string.Empty;
        // Picks the user's first role that is one of AvailableRoles, ignoring case, or "Waiter" if
        // none matches. The user's own casing is kept; SaveRoles compares it case-insensitively.
        selectedRole = user.UserRoles?.FirstOrDefault(r =>
            AvailableRoles.Contains(r, StringComparer.OrdinalIgnoreCase)) ?? "Waiter";
        showRoleModal = true;
    }

    private void CloseRoleModal() => showRoleModal = false;

    private async Task SaveRoles()
    {
        // Unlike the other saves, this does not clear fieldErrors, and a failure shows only a
        // toast.
        if (isSaving) return;
        isSaving = true;
        StateHasChanged();

        try
        {
            // Uses the same one-true-flag list as SaveNewUser, so saving replaces the selection
            // with exactly one of the three roles.
            var request = new RoleAssignRequest(
                roleUserName,
                AvailableRoles.Select(r => new SelectItem(r, string.Equals(r, selectedRole, StringComparison.OrdinalIgnoreCase))).ToList());

            var result = await UserService.AssignRoleAsync(request);

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                return;
            }

            Toast.Success("Função atualizada com sucesso.");
            CloseRoleModal();

            if (_grid is not null)
                await _grid.Refresh();
        }
        finally
        {
            isSaving = false;
            StateHasChanged();
        }
    }
}
