/*
 * Code-behind for the iFood integration page: it refreshes the connection status, opens the
 * partner portal, and runs four catalog operations through IIFoodApiService (import, check, list
 * items, sync). Each network action first tests Connectivity.IsOnline and reports problems through
 * toasts. The check, items and catalog results share one display area: loading check or items
 * clears the other results first, and a sync clears all three. Import and sync test each other's
 * flag, so neither starts while the other is running. A refreshed connection goes to the parent
 * through OnChanged, and this component never assigns Connection itself.
 */
using RalriVan.Models;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.IFood;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel;

namespace RalriVan.Components.Pages.IFood;

public partial class IFoodIntegration : ComponentBase
{
    private const string PartnerPortalUrl = "https://portal.ifood.com.br";

    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IConnectivityService Connectivity { get; set; } = default!;
    [Inject] private IIFoodApiService IFoodService { get; set; } = default!;

    /// <summary>
    /// Owned by the parent. CheckAsync hands a fresh value back through OnChanged instead of
    /// setting this property.
    /// </summary>
    [Parameter] public IFoodConnectionResponse? Connection { get; set; }
    [Parameter] public EventCallback<IFoodConnectionResponse> OnChanged { get; set; }

    // Canais que um item pode ter no iFood.
    private static readonly (IFoodSalesChannel Id, string Name)[] ItemChannels =
    [
        (IFoodSalesChannel.Delivery, "Entrega"),
        (IFoodSalesChannel.DigitalMenu, "Cardápio Digital"),
        (IFoodSalesChannel.DineIn, "Consumo no local")
    ];

    private IFoodSyncResponse? catalog;
    private IFoodCatalogCheckResponse? check;
    private IFoodCatalogItemsResponse? items;
    private bool checking;
    private bool loadingItems;
    private string? catalogError;
    /// <summary>
    /// Tracks the connection status refresh in CheckAsync. The similarly named checking field
    /// tracks the catalog check instead.
    /// </summary>
    private bool isChecking;
    private bool syncing;
    private bool importing;
    /// <summary>
    /// True only when the page was online at start-up and the server allowed an import. It is
    /// cleared after a successful import.
    /// </summary>
    private bool canImport;

    /// <summary>
    /// A null Connection counts as not connected.
    /// </summary>
    private bool Connected => Connection?.Status == IFoodConnectionStatus.Connected;

    protected override async Task OnInitializedAsync()
    {
        // When the page starts offline, canImport stays false for the life of this component.
        if (!Connectivity.IsOnline) return;

        var result = await IFoodService.GetImportStatusAsync();
        // The == true comparison treats missing Data as not importable.
        canImport = result.Success && result.Data?.CanImport == true;
    }

    private async Task ImportCatalogAsync()
    {
        // Returns without a toast, so repeated taps during either operation are ignored.
        if (importing || syncing) return;

        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        // The flag is raised before the confirmation dialog, so a second tap while the dialog is
        // open is also ignored.
        importing = true;
        try
        {
            // Os preços vêm iguais aos do iFood, então a margem do iFood fica em zero.
            var confirmed = await Toast.ConfirmAsync(
                "Os preços vêm iguais aos do iFood e a margem do iFood fica em 0%.",
                "Importar cardápio",
                "Importar",
                "Voltar");
            if (!confirmed) return;

            // Forces a render so the busy state shows before the long import request is awaited.
            StateHasChanged();

            var result = await IFoodService.ImportCatalogAsync();
            if (!result.Success || result.Data == null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível ler o cardápio do iFood agora. Tente de novo em instantes.");
                return;
            }

            var data = result.Data;
            // A loja já recebeu o cardápio: esconde o botão.
            canImport = false;

            // Adds the note about photos arriving later only when at least one photo was imported.
            Toast.Success(data.Photos > 0
                ? $"{data.Products} produtos em {data.Categories} categorias importados. As fotos chegam em instantes."
                : $"{data.Products} produtos em {data.Categories} categorias importados.");
        }
        finally
        {
            // Reached on cancel, failure and success alike, so the flag never stays stuck.
            importing = false;
        }
    }

    private async Task CheckAsync()
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        isChecking = true;
        try
        {
            var connection = await IFoodService.GetConnectionAsync();
            // A null result means the server could not be reached. The parent is not notified in
            // that case.
            if (connection == null)
            {
                Toast.Error("Não foi possível falar com o servidor da integração iFood agora. Tente de novo.");
                return;
            }
            if (connection.Status != IFoodConnectionStatus.Connected)
            {
                Toast.Info("O iFood ainda não liberou a integração.");
            }

            // Runs even when the status is not Connected, so the parent always receives the latest
            // state.
            await OnChanged.InvokeAsync(connection);
        }
        finally
        {
            isChecking = false;
        }
    }

    private async Task OpenPartnerPortalAsync()
    {
        try
        {
            // Any exception from launching the system browser is caught and shown as a toast.
            await Browser.Default.OpenAsync(PartnerPortalUrl, BrowserLaunchMode.SystemPreferred);
        }
        catch (Exception ex)
        {
            Toast.Error("Não foi possível abrir o navegador. " + Utilities.ErrorText.Of(ex));
        }
    }

    private async Task CheckCatalogAsync()
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        checking = true;
        // Clears the other results so that only the check result is shown.
        items = null;
        catalog = null;
        catalogError = null;
        try
        {
            var result = await IFoodService.CheckCatalogAsync();
            // On failure the previous check result is dropped rather than left on screen.
            check = result.Success ? result.Data : null;
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível conferir o cardápio no iFood.");
            }
        }
        finally
        {
            checking = false;
        }
    }

    private async Task LoadItemsAsync()
    {
        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        loadingItems = true;
        catalog = null;
        check = null;
        catalogError = null;
        try
        {
            var result = await IFoodService.GetCatalogItemsAsync();
            // On failure the item list is set to null, so stale items are not shown.
            items = result.Success ? result.Data : null;
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível buscar os itens no iFood.");
            }
        }
        finally
        {
            loadingItems = false;
        }
    }

    private async Task SyncCatalogAsync()
    {
        if (syncing || importing) return;

        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        syncing = true;
        try
        {
            var confirmed = await Toast.ConfirmAsync(
                "O cardápio do PDV será publicado no iFood. Itens que estão só no iFood ficarão indisponíveis.",
                "Enviar cardápio",
                "Enviar",
                "Voltar");
            if (!confirmed) return;

            // Results are cleared only after confirmation, so choosing Voltar keeps the previous
            // results visible.
            items = null;
            catalog = null;
            check = null;
            catalogError = null;
            StateHasChanged();

            var result = await IFoodService.SyncCatalogAsync();
            if (result.Success && result.Data != null)
            {
                catalog = result.Data;
                // A partial success keeps the returned catalog for display and warns with the
                // failure count.
                if (catalog.Failures > 0)
                {
                    Toast.Warning($"Cardápio enviado com {catalog.Failures} falha(s).");
                }
                else
                {
                    Toast.Success("Cardápio enviado ao iFood.");
                }
            }
            else
            {
                // The error is stored for the page to display and is also shown as a toast.
                catalogError = result.ErrorMessage ?? "Falha ao enviar o cardápio.";
                Toast.Error(catalogError);
            }
        }
        finally
        {
            syncing = false;
        }
    }
}
