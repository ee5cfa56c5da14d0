/*
 * Shell layout that wires the app's service events to on-screen feedback: toasts, alert sounds,
 * the offline and back-online bars, the company block state and an optional prompt to open the
 * cash register. OnInitializedAsync subscribes every handler and Dispose removes the same set, so
 * the two lists must stay in step. Most handlers run on background events, so they marshal their
 * work through InvokeAsync before touching fields or calling StateHasChanged. Once the user is
 * authenticated, at startup or on a later auth change, the header is loaded and the background
 * services are started. The order data in the notifications flows straight into toast text built
 * here.
 */
using RalriVan.Components.Shared;
using RalriVan.Services.Auth;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Diagnostics.Interfaces;
using RalriVan.Services.Notification;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Services.Printing;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
namespace RalriVan.Components.Layout;

public partial class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] private ILogShareService LogShare { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ISessionGate SessionGate { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private INotificationHubService NotificationHub { get; set; } = null!;
    [Inject] private ICashRegisterService CashRegisterService { get; set; } = null!;
    [Inject] private IOutboxSyncService OutboxSync { get; set; } = null!;
    [Inject] private ICatalogCache CatalogCache { get; set; } = null!;
    [Inject] private ICompanyGate CompanyGate { get; set; } = null!;
    [Inject] private IConnectivityService Connectivity { get; set; } = null!;
    [Inject] private IDevicePushRegistration DevicePush { get; set; } = null!;
    [Inject] private IAutoPrintService AutoPrint { get; set; } = null!;
    [Inject] private ICompanyService ConfigService { get; set; } = null!;
    [Inject] private ISessionService Session { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    /// <summary>
    /// Render flags copied from the auth, connectivity and company-gate services, then refreshed by
    /// their change events.
    /// </summary>
    private bool isAuthenticated;
    private bool isOffline;
    private CompanyBlockReason? companyBlock;
    /// <summary>
    /// Default header title; LoadHeaderAsync replaces it only with a non-blank company name.
    /// </summary>
    private string brandName = "RalriVan";
    private bool showOnlineBar;
    /// <summary>
    /// Cancels the pending 3-second hide of the back-online bar when connectivity changes again
    /// before it runs out.
    /// </summary>
    private CancellationTokenSource? _onlineBarCts;

    private ErrorBoundary? errorBoundary;

    private bool sidebarOpen;
    private bool isAdmin;
    private string homeRoute = "/";
    private QuickSearch? quickSearch;

    /// <summary>
    /// Set before the cash-register lookup, so the prompt is tried at most once per layout
    /// instance, even when the lookup finds the server unreachable.
    /// </summary>
    private bool cashPromptShown;
    private bool showCashPrompt;
    /// <summary>
    /// Guard against a second OpenCashRegisterAsync while one request is still in flight.
    /// </summary>
    private bool openingCash;
    private decimal cashInitialAmount;
    /// <summary>
    /// Cleared when the company gate reports no block reason, or after OnOverduePaidAsync's
    /// refresh.
    /// </summary>
    private bool payingOverdue;

    private void ToggleSidebar()
    {
        sidebarOpen = !sidebarOpen;
    }

    private void CloseSidebar()
    {
        sidebarOpen = false;
    }

    private Task OpenSearchAsync()
    {
        sidebarOpen = false;
        // When the search component reference has not been captured yet, the method finishes as a
        // no-op.
        return quickSearch?.Open() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Loads roles and company data for the header; each part has its own try, so a failed role
    /// lookup still lets the brand name load.
    /// </summary>
    private async Task LoadHeaderAsync()
    {
        try
        {
            var roles = await AuthService.GetRolesAsync();
            isAdmin = RoleAccess.IsAdmin(roles);
            homeRoute = RoleAccess.LandingRoute(roles);
        }
        catch
        {
            // homeRoute keeps its previous value here; only the admin flag is reset.
            isAdmin = false;
        }

        try
        {
            var company = await ConfigService.GetCompanyAsync();
            // Name wins whenever it is non-null; TradeName is used only when Name is null. A blank
            // result leaves brandName unchanged.
            var name = company?.Name ?? company?.TradeName;
            if (!string.IsNullOrWhiteSpace(name)) brandName = name.Trim();

            // The prompt applies only to admins of a company with an auto-close time but no
            // auto-open. It is dispatched without awaiting, so the header load does not wait for
            // the cash-register lookup.
            if (isAdmin && company is not null
                && company.CashAutoCloseTime.HasValue && !company.CashAutoOpen)
                _ = InvokeAsync(PromptOpenCashRegisterAsync);
        }
        catch
        {
        }
    }

    private async Task PromptOpenCashRegisterAsync()
    {
        // Skips when already prompted, when offline, or when the user is already on the
        // cash-register page.
        if (cashPromptShown
            || !Connectivity.IsOnline
            || AppRoutes.IsIn(Navigation, "cashregister")) return;

        cashPromptShown = true;

        var lookup = await CashRegisterService.GetCurrentAsync();
        // No prompt when the server cannot be reached or a register is already open;
        // cashPromptShown stays true either way.
        if (!lookup.Reachable || lookup.Current is not null) return;

        cashInitialAmount = 0;
        showCashPrompt = true;
        StateHasChanged();
    }

    /// <summary>
    /// Sends the typed opening amount. On failure the dialog stays open with an error toast; on
    /// success it closes.
    /// </summary>
    private async Task OpenCashRegisterAsync()
    {
        if (openingCash) return;

        openingCash = true;
        StateHasChanged();
        try
        {
            var result = await CashRegisterService.OpenAsync(new OpenCashRegisterRequest(cashInitialAmount, null));
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível abrir o caixa.");
                return;
            }

            showCashPrompt = false;
            Toast.Success("Caixa aberto.");
        }
        finally
        {
            openingCash = false;
            StateHasChanged();
        }
    }

    private async Task HandleLogout()
    {
        await Session.LogoutAsync();
        Navigation.NavigateTo("/login");
    }

    protected override async Task OnInitializedAsync()
    {
        // Each subscription here has a matching removal in Dispose; adding a handler without its
        // removal leaves the service holding this layout after disposal.
        AuthService.OnAuthStateChanged += OnAuthStateChanged;
        Navigation.LocationChanged += OnLocationChanged;
        NotificationHub.OnNewOrder += OnNewOrder;
        NotificationHub.OnKitchenItemsAdded += OnKitchenItemsAdded;
        NotificationHub.OnWaiterItemsAdded += OnWaiterItemsAdded;
        NotificationHub.OnWaiterCalled += OnWaiterCalled;
        NotificationHub.OnOrderReady += OnOrderReady;
        NotificationHub.OnCourierUpdated += OnCourierUpdated;
        NotificationHub.OnPlatformAlert += OnPlatformAlert;
        NotificationHub.OnOrderItemsUnavailable += OnOrderItemsUnavailable;
        NotificationHub.OnIFoodSyncFailed += OnIFoodSyncFailed;
        NotificationHub.OnCatalogChanged += OnCatalogChanged;
        // Recarrega o catálogo ao reconectar o SignalR: se o dispositivo estava sem
        // internet, o push de invalidação não chegou e o cache ficaria desatualizado.
        NotificationHub.OnConnected += OnCatalogChanged;
        Connectivity.Changed += OnConnectivityChanged;
        CompanyGate.Changed += OnCompanyGateChanged;
        OutboxSync.Synced += OnOutboxSynced;
        OutboxSync.PaymentsAwaitingCashRegister += OnPaymentsAwaitingCashRegister;
        SessionGate.Expired += OnSessionExpired;

        // Initial state is read from the services directly, because the change events only report
        // later transitions.
        isOffline = !Connectivity.IsOnline;
        companyBlock = CompanyGate.Reason;
        isAuthenticated = await AuthService.IsAuthenticatedAsync();
        if (isAuthenticated)
        {
            await LoadHeaderAsync();
            // These start calls are not awaited, so OnInitializedAsync returns without waiting for
            // them to finish; OnAuthStateChanged repeats the same sequence after a later login.
            AutoPrint.EnsureStartedAsync();
            DevicePush.EnsureStartedAsync();

            NotificationHub.StartAsync();
            CatalogCache.RefreshAsync();
            OutboxSync.SyncAsync();
            OutboxSync.Start();
        }
    }

    /// <summary>
    /// Plays the shared alert sound through JS interop. Interop failures and a disconnected circuit
    /// are swallowed, so a missing sound never breaks the notification that called it.
    /// </summary>
    private async Task PlayAlertAsync()
    {
        try
        {
            await JS.InvokeVoidAsync("degustSound.waiterCall");
        }
        catch (JSException)
        {
            // JS indisponível — ignora.
        }
        catch (JSDisconnectedException)
        {
            // Circuit Blazor já desconectado ao tentar tocar o som — ignora.
        }
    }

    private void OnSessionExpired()
    {
        // The event can arrive off the render context, so the session teardown and redirect run
        // through InvokeAsync.
        _ = InvokeAsync(async () =>
        {
            await Session.EndAsync();
            Navigation.NavigateTo("/login");
        });
    }

    /// <summary>
    /// Each change cancels any pending hide timer first. Example: online at 0s shows the bar;
    /// offline at 1s cancels that timer and hides it; online at 2s shows it again and hides it at
    /// 5s.
    /// </summary>
    private void OnConnectivityChanged(bool online)
    {
        _ = InvokeAsync(async () =>
        {
            isOffline = !online;
            _onlineBarCts?.Cancel();

            if (online)
            {
                // On reconnect, the catalog refresh and outbox sync run in the background, without
                // awaiting, to catch up on what was missed offline.
                CatalogCache.RefreshAsync();
                OutboxSync.SyncAsync();

                showOnlineBar = true;
                StateHasChanged();

                _onlineBarCts = new CancellationTokenSource();
                try
                {
                    await Task.Delay(3000, _onlineBarCts.Token);
                }
                catch (TaskCanceledException)
                {
                    // A cancelled wait means a newer connectivity change has taken over the bar,
                    // so this run must not hide it.
                    return;
                }

                showOnlineBar = false;
                StateHasChanged();
            }
            else
            {
                showOnlineBar = false;
                StateHasChanged();
            }
        });
    }

    private void OnCompanyGateChanged(CompanyBlockReason? reason)
    {
        _ = InvokeAsync(() =>
        {
            companyBlock = reason;
            // Once the block is lifted, the overdue-payment flow is finished, so its busy flag is
            // reset.
            if (reason is null) payingOverdue = false;
            StateHasChanged();
        });
    }

    /// <summary>
    /// Waits 1.5s, then re-reads the company; the result is discarded here, and the block state
    /// itself changes through CompanyGate.Changed.
    /// </summary>
    private async Task OnOverduePaidAsync()
    {
        // Dá um instante para o servidor marcar o pagamento como pago.
        await Task.Delay(1500);
        await ConfigService.GetCompanyAsync();
        payingOverdue = false;
    }

    private void OnOutboxSynced()
    {
        _ = InvokeAsync(() =>
        {
            Toast.Success("O que foi feito sem conexão foi enviado ao servidor.", "Sincronizado");
            StateHasChanged();
        });
    }

    private void OnPaymentsAwaitingCashRegister(int count)
    {
        _ = InvokeAsync(async () =>
        {
            // No prompt on the cash-register page itself, since the user is already where the
            // import happens.
            if (AppRoutes.IsIn(Navigation, "cashregister")) return;

            // Singular and plural wording, e.g. count 1 gives "Há 1 lançamento...", count 3 gives
            // "Há 3 lançamentos...".
            string message = count == 1
                ? "Há 1 lançamento de balcão feito offline aguardando o caixa. Deseja abrir o caixa agora para importá-lo?"
                : $"Há {count} lançamentos de balcão feitos offline aguardando o caixa. Deseja abrir o caixa agora para importá-los?";

            // Navigates only if the user confirms the dialog; otherwise the payments keep waiting.
            if (await Toast.ConfirmAsync(message))
                Navigation.NavigateTo("/cashregister");
        });
    }

    private void OnNewOrder(NewOrderNotification n)
    {
        _ = InvokeAsync(async () =>
        {
            // Short-circuits: roles are fetched only when the order source is one that gets
            // announced; otherwise the handler returns without a toast or sound.
            bool handled = !OrderAlerts.AnnouncesNewOrder(n.OrderSource);
            handled = handled || !await ServesOrdersAsync();
            if (handled) return;

            Toast.Info(OrderAlerts.NewOrder(n.OrderSource), "Pedido novo");
            await PlayAlertAsync();
        });
    }

    private void OnKitchenItemsAdded(KitchenItemsAddedNotification n)
    {
        _ = InvokeAsync(async () =>
        {
            // Unlike the waiter variant, no role check is made, so every user of the layout gets
            // this alert.
            Toast.Warning(OrderAlerts.ItemsAdded(n.TableNumber, n.Items), "Novos itens");
            await PlayAlertAsync();
        });
    }

    private void OnWaiterItemsAdded(WaiterItemsAddedNotification n)
    {
        _ = InvokeAsync(async () =>
        {
            if (!await ServesOrdersAsync()) return;

            Toast.Warning(OrderAlerts.ItemsAdded(n.TableNumber, n.Items), "Novos itens");
            await PlayAlertAsync();
        });
    }

    /// <summary>
    /// Looks roles up on each call rather than using isAdmin, so a user with the "Waiter" role
    /// qualifies too.
    /// </summary>
    private async Task<bool> ServesOrdersAsync()
    {
        var roles = await AuthService.GetRolesAsync();
        return RoleAccess.IsAdmin(roles) || RoleAccess.Has(roles, "Waiter");
    }

    private void OnWaiterCalled(WaiterCalledNotification n)
    {
        _ = InvokeAsync(async () =>
        {
            Toast.Warning($"A Mesa {n.TableNumber} está chamando o garçom.", "Chamada de mesa");
            StateHasChanged();
            await PlayAlertAsync();
        });
    }

    /// <summary>
    /// Turns a courier status string into a toast. Statuses that leave the order needing action
    /// warn and play the sound; codes and progress updates are shown silently. An unknown status
    /// shows no toast but still re-renders.
    /// </summary>
    private void OnCourierUpdated(CourierUpdatedNotification n)
    {
        _ = InvokeAsync(async () =>
        {
            string order = $"pedido #{n.OrderNumber}";

            switch (n.Status)
            {
                case "Accepted":
                    Toast.Success($"{n.CourierName} aceitou o {order}.", "Entregador");
                    break;
                case "PickedUp":
                    Toast.Info($"{n.CourierName} saiu com o {order}.", "Entregador");
                    break;
                case "Delivered":
                    Toast.Success($"{n.CourierName} entregou o {order}.", "Entregador");
                    break;
                // Motivos que vêm do entregador/delivery: o pedido continua aberto e
                // precisa de providência.
                case "Rejected":
                    Toast.Warning($"{n.CourierName} recusou o {order}. Chame outro entregador.", "Entregador");
                    await PlayAlertAsync();
                    break;
                case "NoResponse":
                    Toast.Warning($"{n.CourierName} não respondeu o {order} em 2 minutos. Chame outro entregador.", "Entregador");
                    await PlayAlertAsync();
                    break;
                case "PartnerFailed":
                    Toast.Warning($"{n.CourierName} não achou entregador para o {order}. Chame outro entregador.", "Entrega");
                    await PlayAlertAsync();
                    break;
                case "PartnerCancelled":
                    Toast.Warning($"{n.CourierName} cancelou a entrega do {order}. O pedido continua aberto.", "Entrega");
                    await PlayAlertAsync();
                    break;
                case "PartnerAddressChange":
                    Toast.Warning($"O cliente do {order} pediu outro endereço no {n.CourierName}.", "Entrega");
                    await PlayAlertAsync();
                    break;
                case "PartnerDropCode":
                    Toast.Info($"Código de confirmação do {order}: {n.Detail}.", n.CourierName);
                    break;
                case "PartnerPickupCode":
                    Toast.Info($"Código de coleta do {order}: {n.Detail}.", n.CourierName);
                    break;
                case "PartnerRefund":
                    Toast.Warning($"Reembolso da entrega do {order}: {n.Detail}.", n.CourierName);
                    await PlayAlertAsync();
                    break;
                // Warns without the sound, unlike the other action-needed cases.
                case "PartnerCancelRejected":
                    Toast.Warning($"{n.CourierName} não cancelou a entrega do {order}: o entregador já aceitou.", "Entrega");
                    break;
            }

            StateHasChanged();
        });
    }

    // Avisos sobre o pedido vindos das plataformas (pedido de cancelamento, código de
    // devolução, reembolso) e do entregador (chegou).
    private void OnPlatformAlert(PlatformAlertNotification n)
    {
        // Every alert except the pickup-area info plays the sound; an unrecognised alert string
        // produces no toast.
        _ = InvokeAsync(async () =>
        {
            string order = $"pedido #{n.OrderNumber}";
            // Display name of the iFood partner, used both in the message and as the toast title.
            string iFood = RalriVan.Shared.Rules.PartnerDeliveryRules.Name(RalriVan.Shared.Enums.DeliveryPartner.IFood);

            switch (n.Alert)
            {
                case "PartnerOrderCancelRefused":
                    Toast.Warning($"O {iFood} recusou o cancelamento do {order}{WithDetail(n.Detail)}. O pedido continua valendo.", iFood);
                    await PlayAlertAsync();
                    break;
                case "IFoodCancellationRequested":
                    Toast.Warning($"Pedido de cancelamento no {iFood} para o {order}{WithDetail(n.Detail)}.", iFood);
                    await PlayAlertAsync();
                    break;
                case "Food99CancellationRequested":
                    Toast.Warning($"Cliente pediu o cancelamento do {order}{WithDetail(n.Detail)}. Responda em até 5 minutos no pedido.", "99Food");
                    await PlayAlertAsync();
                    break;
                case "Food99RefundRequested":
                    Toast.Warning($"Cliente pediu reembolso do {order}{WithDetail(n.Detail)}. Responda no pedido.", "99Food");
                    await PlayAlertAsync();
                    break;
                case "IFoodReturnCode":
                    Toast.Warning($"Código de devolução do {order}: {n.Detail}.", iFood);
                    await PlayAlertAsync();
                    break;
                case "IFoodDriverArrived":
                    Toast.Info(string.IsNullOrWhiteSpace(n.Detail) ? $"Entregador {iFood} chegou para o {order}." : $"Entregador {iFood} ({n.Detail}) chegou para o {order}.", iFood);
                    await PlayAlertAsync();
                    break;
                case "PaymentReturnToCustomer":
                    Toast.Warning($"O {order} recebeu {n.Detail} online sem nada a pagar (cancelado ou pago em dobro). Devolva ao cliente pela conta do pagamento online.", "Pagamento");
                    await PlayAlertAsync();
                    break;
                case "IFoodPickupArea":
                    Toast.Info($"Vaga de retirada do {order}: {n.Detail}.", iFood);
                    break;
            }

            StateHasChanged();
        });
    }

    // Detalhe do aviso no toast: ": 1x Acarajé" (vem vazio quando a API não especifica).
    private static string WithDetail(string? detail)
    {
        // Example: "1x Acarajé" becomes ": 1x Acarajé"; null or whitespace becomes "", so the
        // sentence reads on without a dangling colon.
        return string.IsNullOrWhiteSpace(detail) ? "" : ": " + detail;
    }

    private void OnOrderReady(OrderReadyNotification n)
    {
        _ = InvokeAsync(async () =>
        {
            // A table number takes priority: table 5 gives "Pedido da Mesa 5 está pronto!"; with
            // no table, order 42 gives "Pedido #42 está pronto!".
            string message = n.TableNumber is { } t
                ? $"Pedido da Mesa {t} está pronto!"
                : $"Pedido #{n.OrderNumber} está pronto!";

            Toast.Success(message, "Pedido pronto");
            StateHasChanged();
            await PlayAlertAsync();
        });
    }

    private void OnIFoodSyncFailed(IFoodSyncFailedNotification n)
    {
        // O texto vem pronto do servidor.
        _ = InvokeAsync(() =>
        {
            Toast.Warning(n.Message, "iFood");
            StateHasChanged();
        });
    }

    private void OnOrderItemsUnavailable(OrderItemsUnavailableNotification n)
    {
        _ = InvokeAsync(async () =>
        {
            string local = n.TableNumber.HasValue ? $"Mesa {n.TableNumber}" : $"Pedido #{n.OrderNumber}";
            // A null or empty item list falls back to the generic word "Itens", so the message
            // always names something.
            string items = n.Items is { Count: > 0 } ? string.Join(", ", n.Items) : "Itens";

            Toast.Warning($"{local}: {items} — marcado(s) como indisponível(is) e removido(s) do pedido.", "Item indisponível");
            StateHasChanged();
            await PlayAlertAsync();
        });
    }

    /// <summary>
    /// Async void because it is an event handler; any exception other than ObjectDisposedException
    /// escapes unobserved. On logout it only refreshes isAuthenticated and re-renders.
    /// </summary>
    private async void OnAuthStateChanged()
    {
        try
        {
            isAuthenticated = await AuthService.IsAuthenticatedAsync();
            // Same startup sequence as OnInitializedAsync, so a later login brings up the header
            // and background services without a reload.
            if (isAuthenticated)
            {
                await LoadHeaderAsync();
                AutoPrint.EnsureStartedAsync();
                DevicePush.EnsureStartedAsync();

                NotificationHub.StartAsync();
                CatalogCache.RefreshAsync();
                OutboxSync.SyncAsync();
                OutboxSync.Start();
            }
            await InvokeAsync(StateHasChanged);
        }
        catch (ObjectDisposedException)
        {
            // Layout descartado (ex.: página trocada durante a troca de empresa) após o
            // re-login — InvokeAsync num contexto já descartado lança exceção não
            // observada, que o MauiWinUIApplication.UnhandledException trata como fatal.
        }
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Clears any error caught by the boundary on navigation, so a failed page does not keep
        // showing the error on the next route; the sidebar also closes after any navigation.
        errorBoundary?.Recover();
        sidebarOpen = false;
    }

    private void RecoverError()
    {
        errorBoundary?.Recover();
    }

    /// <summary>
    /// Also handles OnConnected. The refresh is not awaited, so the hub event returns at once.
    /// </summary>
    private void OnCatalogChanged()
    {
        CatalogCache.RefreshAsync();
    }

    public void Dispose()
    {
        AuthService.OnAuthStateChanged -= OnAuthStateChanged;
        Navigation.LocationChanged -= OnLocationChanged;
        NotificationHub.OnNewOrder -= OnNewOrder;
        NotificationHub.OnKitchenItemsAdded -= OnKitchenItemsAdded;
        NotificationHub.OnWaiterItemsAdded -= OnWaiterItemsAdded;
        NotificationHub.OnWaiterCalled -= OnWaiterCalled;
        NotificationHub.OnOrderReady -= OnOrderReady;
        NotificationHub.OnCourierUpdated -= OnCourierUpdated;
        NotificationHub.OnPlatformAlert -= OnPlatformAlert;
        NotificationHub.OnOrderItemsUnavailable -= OnOrderItemsUnavailable;
        NotificationHub.OnIFoodSyncFailed -= OnIFoodSyncFailed;
        NotificationHub.OnCatalogChanged -= OnCatalogChanged;
        NotificationHub.OnConnected -= OnCatalogChanged;
        Connectivity.Changed -= OnConnectivityChanged;
        CompanyGate.Changed -= OnCompanyGateChanged;
        OutboxSync.Synced -= OnOutboxSynced;
        OutboxSync.PaymentsAwaitingCashRegister -= OnPaymentsAwaitingCashRegister;
        SessionGate.Expired -= OnSessionExpired;
        // The timer is cancelled before disposal so a pending hide does not wake and call
        // StateHasChanged on a disposed component.
        _onlineBarCts?.Cancel();
        _onlineBarCts?.Dispose();
    }
}
