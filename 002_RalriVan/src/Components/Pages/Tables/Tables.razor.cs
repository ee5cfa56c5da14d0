/*
 * Shows the table list behind a role check, loading every table page by page into a list sorted by
 * number, which the view filters by number prefix and status view. Create and edit share one
 * modal: the open methods reset the form fields and SaveTable reads them. After any successful
 * create, update, toggle or QR token regeneration, the full list is reloaded. The QR dialog builds
 * its link from the server base URL and the table's token. The flags openingModal, isSaving and
 * busy make repeated calls return early while an operation is in progress.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Connection;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Table.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Table;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.Tables;

[Route("/table")]
public partial class Tables
{
    
    /// <summary>
    /// Stays false when the role check fails, and in that case nothing is loaded.
    /// </summary>
    private bool _authorized;
    private const int PageSize = 100;

    /// <summary>
    /// Cleared only after a successful load, so it stays true for an unauthorized user.
    /// </summary>
    private bool isLoading = true;

    private List<TableResponse> tables = [];

    private bool busy;
    private string? search;
    /// <summary>
    /// Null means no status filter; VisibleTables then falls through to its default branch and
    /// keeps every table.
    /// </summary>
    private TableView? view;

    private bool showModal;

    private bool openingModal;

    private bool isEditing;
    private Guid? editingId;

    private int formNumber;
    private TableStatus formStatus = TableStatus.Available;
    private bool formIsActive = true;
    private Dictionary<string, string>? fieldErrors;
    private bool isSaving;

    private enum TableView
    {
        Available,
        Occupied,
        Reserved,
        Inactive
    }

    private static readonly IReadOnlyList<(TableView View, string Label)> viewFilters =
    [
        (TableView.Available, "Disponíveis"),
        (TableView.Occupied, "Ocupadas"),
        (TableView.Reserved, "Reservadas"),
        (TableView.Inactive, "Inativas")
    ];

    [Inject]
    private IToastService Toast { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IServerEndpoint ServerEndpoint { get; set; } = default!;

    [Inject]
    private IAuthService AuthService { get; set; } = default!;

    private record StatusOption(TableStatus Value, string Text);

    /// <summary>
    /// Holds one option per TableStatus value, with its text taken from TableStatusNames.
    /// </summary>
    private readonly List<StatusOption> statusOptions =
        Enum.GetValues<TableStatus>().Select(s => new StatusOption(s, TableStatusNames.Of(s))).ToList();

    [Inject]
    private ITableService TableService { get; set; } = default!;

    /// <summary>
    /// Empty when the server has no base URL; ShowQr then produces no link.
    /// </summary>
    private string menuBaseUrl = "";
    private QrCodeDialog qrDialog = null!;
    private Guid qrTableId;
    private int qrTableNumber;
    private string? qrToken;
    private bool qrBusy;

    protected override async Task OnInitializedAsync()
    {
        _authorized = await RoleAccess.EnsureAsync(AuthService, Navigation);
        if (!_authorized)
            return;

        // The trailing slash is trimmed so that appending "/mesa/{token}" never yields a double
        // slash.
        menuBaseUrl = ServerEndpoint.BaseUrl?.TrimEnd('/') ?? "";
        await LoadAsync();
        isLoading = false;
    }

    /// <summary>
    /// Requests pages of PageSize starting at 1 and stops on a null or empty page or once the page
    /// reaches TotalPages. For example, 250 tables with TotalPages 3 take three requests. The
    /// tables field is replaced only after the loop ends.
    /// </summary>
    private async Task LoadAsync()
    {
        var all = new List<TableResponse>();
        var page = 1;

        while (true)
        {
            var result = await TableService.SearchAsync(new TableFilterRequest(PageIndex: page, PageSize: PageSize));
            var items = result?.Items;
            if (items == null || items.Count == 0)
                break;

            all.AddRange(items);

            // If TotalPages is 0 or 1, the loop stops after the first page.
            if (page >= result!.TotalPages)
                break;

            page++;
        }

        tables = all.OrderBy(t => t.Number).ToList();
    }

    /// <summary>
    /// The search matches leading digits with an ordinal comparison, so "1" matches tables 1, 10
    /// and 12 but not 21. Each status view requires Active, so an inactive table appears only under
    /// Inactive or with no view selected.
    /// </summary>
    private IEnumerable<TableResponse> VisibleTables =>
        tables
            .Where(t => string.IsNullOrWhiteSpace(search)
                        || t.Number.ToString().StartsWith(search.Trim(), StringComparison.Ordinal))
            .Where(t => view switch
            {
                TableView.Available => t.Active && t.Status == TableStatus.Available,
                TableView.Occupied => t.Active && t.Status == TableStatus.Occupied,
                TableView.Reserved => t.Active && t.Status == TableStatus.Reserved,
                TableView.Inactive => !t.Active,
                _ => true
            });

    private static string StatusText(TableResponse table)
    {
        if (!table.Active)
            return "Inativa";

        return TableStatusNames.Of(table.Status);
    }

    /// <summary>
    /// An inactive table gets no tag class. Occupied, and any status not named here, gets the
    /// danger class.
    /// </summary>
    private static string? TagCss(TableResponse table)
    {
        if (!table.Active)
            return null;

        return table.Status switch
        {
            TableStatus.Available => "pn-tag-ok",
            TableStatus.Reserved => "pn-tag-warn",
            _ => "pn-tag-danger"
        };
    }

    // ---- QR ----

    private void OpenQrModal(TableResponse t)
    {
        qrTableId = t.Id;
        qrTableNumber = t.Number;
        qrToken = t.QrToken;
        ShowQr();
    }

    private void ShowQr()
    {
        // No URL is built when either the token or the base URL is missing.
        var url = string.IsNullOrWhiteSpace(qrToken) || string.IsNullOrWhiteSpace(menuBaseUrl)
            ? null
            : $"{menuBaseUrl}/mesa/{qrToken}";

        // When the base URL is missing, its message takes precedence over the missing-token
        // message.
        qrDialog.Show(
            $"Mesa {qrTableNumber}",
            url,
            string.IsNullOrWhiteSpace(menuBaseUrl)
                ? "QR indisponível: endereço do cardápio não configurado no servidor."
                : "Esta mesa ainda não tem token.");
    }

    private async Task RegenerateQr()
    {
        qrBusy = true;
        // Renders qrBusy before the await so the busy state shows while the request runs.
        StateHasChanged();

        try
        {
            var result = await TableService.RegenerateQrTokenAsync(qrTableId);
            // On failure, qrToken keeps the old value and the dialog is left as it was.
            if (!result.Success || result.Data == null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível regerar o token.");
                return;
            }

            qrToken = result.Data.QrToken;
            // Refreshes the open dialog with the new token before reloading. The reload then
            // stores the new token in tables, so reopening the dialog shows it.
            ShowQr();

            await LoadAsync();
            Toast.Success("Novo QR gerado — o QR antigo deixou de valer.");
        }
        finally
        {
            qrBusy = false;
            StateHasChanged();
        }
    }

    private async Task OpenCreateModal()
    {
        // Blocks a second open while the list request is still awaiting.
        if (openingModal)
            return;

        openingModal = true;

        try
        {
            var all = await TableService.ListAllAsync() ?? [];
            isEditing = false;
            editingId = null;
            // Proposes the next number as the highest existing number plus one. With tables 3 and
            // 7 it proposes 8; with no tables it proposes 1.
            formNumber = all.Count > 0 ? all.Max(t => t.Number) + 1 : 1;
            formStatus = TableStatus.Available;
            formIsActive = true;
            fieldErrors = null;
            showModal = true;
        }
        finally
        {
            openingModal = false;
        }
    }

    private void OpenEditModal(TableResponse table)
    {
        isEditing = true;
        editingId = table.Id;
        // The number is loaded into the form, but an update never sends it.
        formNumber = table.Number;
        formStatus = table.Status;
        formIsActive = table.Active;
        fieldErrors = null;
        showModal = true;
    }

    private void CloseModal()
    {
        showModal = false;
    }

    private async Task SaveTable()
    {
        if (isSaving)
            return;

        if (formNumber <= 0)
        {
            Toast.Warning("O número da mesa deve ser maior que zero.");
            return;
        }

        // The success message uses the mode captured here, before any await.
        var wasEditing = isEditing;

        isSaving = true;
        fieldErrors = null;
        // Disables the form and clears earlier errors before the request.
        StateHasChanged();

        try
        {
            ApiResult<TableResponse> result;

            // An update sends only status and active flag. A create sends only the number.
            if (isEditing && editingId.HasValue)
            {
                var updateRequest = new UpdateTableRequest(formStatus, formIsActive);
                result = await TableService.UpdateAsync(editingId.Value, updateRequest);
            }
            else
            {
                var createRequest = new CreateTableRequest(formNumber);
                result = await TableService.CreateAsync(createRequest);
            }

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                // Server field errors are kept for the form, and the modal stays open.
                fieldErrors = result.FieldErrors;
                return;
            }

            Toast.Success(wasEditing ? "Mesa atualizada com sucesso." : "Mesa criada com sucesso.");

            CloseModal();

            await LoadAsync();
        }
        finally
        {
            isSaving = false;
            StateHasChanged();
        }
    }

    private async Task ToggleTableActive(TableResponse table)
    {
        if (busy)
            return;

        var deactivating = table.Active;
        // Deactivating keeps the current status, while reactivating resets the status to
        // Available.
        var request = new UpdateTableRequest(
            table.Active ? table.Status : TableStatus.Available,
            !table.Active);

        // Set before the confirmation so a second click is ignored while the dialog is open. A
        // cancel still passes through finally, which clears the flag.
        busy = true;

        try
        {
            if (!await Toast.ConfirmAsync($"{(deactivating ? "Desativar" : "Reativar")} a mesa \"{table.Number}\"?"))
                return;

            var result = await TableService.UpdateAsync(table.Id, request);

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível concluir a operação.");
                return;
            }

            Toast.Success(deactivating ? "Mesa desativada." : "Mesa reativada.");

            await LoadAsync();
        }
        finally
        {
            busy = false;
        }
    }
}
