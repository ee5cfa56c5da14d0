/*
 * Loads the iFood integration connection state for this page, but only after
 * RoleAccess.EnsureAsync returns true. LoadAsync checks connectivity first, then fetches the
 * connection, and sets loadError when offline or when the response is null. OnConnectionChanged
 * swaps in an updated connection without calling the server.
 */
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.IFood;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Pages.IFood;

public partial class IFoodPage : ComponentBase
{
    [Inject]
    private IConnectivityService Connectivity { get; set; } = null!;

    [Inject]
    private IIFoodApiService IFoodService { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IAuthService AuthService { get; set; } = null!;

    private bool loading = true;
    private bool authorized;
    private string? loadError;
    private IFoodConnectionResponse? connection;

    protected override async Task OnInitializedAsync()
    {
        // When the check returns false, authorized stays false and no load is attempted.
        authorized = await RoleAccess.EnsureAsync(AuthService, Navigation);
        if (authorized)
        {
            await LoadAsync();
        }
    }

    private async Task LoadAsync()
    {
        // Resetting both fields first lets a repeated call clear an earlier error.
        loading = true;
        loadError = null;
        if (!Connectivity.IsOnline)
        {
            loadError = "Sem conexão com o servidor.";
        }
        else
        {
            connection = await IFoodService.GetConnectionAsync();
            // A null response counts as a failed call, not as an empty connection.
            if (connection is null)
            {
                loadError = "Não foi possível falar com o servidor da integração iFood agora. Tente de novo.";
            }
        }
        loading = false;
    }

    private void OnConnectionChanged(IFoodConnectionResponse updated)
    {
        connection = updated;
    }
}
