/*
 * Loads the summary state of the integrations page. After a role check, and only while online, it
 * starts four backend requests, then awaits each result in turn. It stores the results in the
 * fields below. The loading flag is cleared on both the early exit and the full path.
 */
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Food99.Interfaces;
using RalriVan.Services.Gateway.Interfaces;
using RalriVan.Services.IFood.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Uber.Interfaces;
using RalriVan.Shared.Models.Food99;
using RalriVan.Shared.Models.IFood;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;

namespace RalriVan.Components.Pages.Integrations;

public partial class Integrations
{
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IUberApiService UberService { get; set; } = default!;
    [Inject] private IConnectivityService Connectivity { get; set; } = default!;
    [Inject] private IGatewayService GatewayService { get; set; } = default!;
    [Inject] private IFood99ApiService Food99Service { get; set; } = default!;
    [Inject] private IIFoodApiService IFoodService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;

    private bool loading = true;
    private bool authorized;

    // ---- estado das integrações (carregado do backend) ----
    private IFoodConnectionResponse? iFood;
    private Food99StoreResponse? food99;
    private int activeGateways;
    private bool uberConfigured;

    protected override async Task OnInitializedAsync()
    {
        authorized = await RoleAccess.EnsureAsync(AuthService, Navigation);
        // Unauthorized or offline visits skip every request but still clear loading.
        if (!authorized || !Connectivity.IsOnline)
        {
            loading = false;
            return;
        }

        // All four tasks start before any await, so the requests overlap even though their results
        // are awaited one by one.
        var ifoodTask = IFoodService.GetConnectionAsync();
        var gwTask = GatewayService.GetAllAsync(1, 100);
        var food99Task = Food99Service.GetStoreAsync();
        var uberTask = UberService.GetStatusAsync();

        iFood = await ifoodTask;

        var gw = await gwTask;
        // A null response or null Items gives 0, and only entries with Active set are counted.
        activeGateways = gw?.Items?.Count(g => g.Active) ?? 0;

        var f99 = await food99Task;
        // A failed response leaves food99 null.
        food99 = f99.Success ? f99.Data : null;

        var uber = await uberTask;
        // Configured must be exactly true, so null Data or a null value counts as not configured.
        uberConfigured = uber.Success && uber.Data?.Configured == true;

        loading = false;
    }

    /// <summary>
    /// For example, 3 gives "3 ativos", while 0 and 1 have fixed wording.
    /// </summary>
    private string GatewaysText => activeGateways switch
    {
        0 => "Nenhum ativo",
        1 => "1 ativo",
        _ => $"{activeGateways} ativos"
    };
}
