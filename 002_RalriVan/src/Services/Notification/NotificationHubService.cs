/*
 * Keeps one SignalR connection to the server's notifications hub and turns each hub message into a
 * C# event for the app's screens. StartAsync builds the connection once, wires the message
 * handlers and lifecycle callbacks, then tries to connect up to five times. Later calls only
 * reopen a connection that is Disconnected. Failures and unplanned closes go through
 * ScheduleRetry, which keeps at most one delayed retry pending and calls StartAsync again after
 * fifteen seconds. StopAsync and DisposeAsync set the _stopped flag that suppresses retries, and
 * StartAsync and StopAsync share one semaphore so their bodies never run at the same time.
 */
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Connection;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Utilities;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;

namespace RalriVan.Services.Notification;

/// <summary>
/// Cliente SignalR do app, para as notificações do painel.
/// </summary>
/// <remarks>
/// A conexão pode ser encerrada de propósito (<see cref="StopAsync"/>) e
/// religada ao voltar a ficar ativa (<see cref="StartAsync"/>).
/// </remarks>
public class NotificationHubService : INotificationHubService, IAsyncDisposable
{
    private const string HubPath = "/hubs/notifications";
    /// <summary>
    /// Wait before a scheduled retry. It is also logged in seconds when the first connection fails.
    /// </summary>
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Lets only one StartAsync or StopAsync run at a time, so a retry task cannot build a second
    /// connection while another call is building or disposing one.
    /// </summary>
    private readonly SemaphoreSlim _startGate = new SemaphoreSlim(1, 1);

    private readonly ITokenStorage tokenStorage;
    private readonly IServerEndpoint endpoint;
    private readonly ILogger<NotificationHubService> logger;

    /// <summary>
    /// Null before the first start and after StopAsync or DisposeAsync. Otherwise it is reused, so
    /// handlers are registered only once per built connection.
    /// </summary>
    private HubConnection? _hubConnection;
    /// <summary>
    /// Holds 0 or 1 and is swapped atomically with Interlocked, so at most one delayed retry is
    /// pending.
    /// </summary>
    private int _retryScheduled;
    /// <summary>
    /// Volatile because the Closed callback and the retry task read it on other threads. When true,
    /// it suppresses every retry path.
    /// </summary>
    private volatile bool _stopped;

    public NotificationHubService(
        ITokenStorage tokenStorage,
        IServerEndpoint endpoint,
        ILogger<NotificationHubService> logger)
    {
        this.tokenStorage = tokenStorage;
        this.endpoint = endpoint;
        this.logger = logger;
    }

    public event Action? OnConnected;
    /// <summary>Disparado ao voltar ao foreground com a conexão já criada.</summary>
    public event Action? OnResumed;
    public event Action<NewOrderNotification>? OnNewOrder;
    public event Action<OrderChangedNotification>? OnOrderChanged;
    public event Action<OrderStatusChangedNotification>? OnOrderStatusChanged;
    public event Action<PaymentStatusChangedNotification>? OnPaymentStatusChanged;
    public event Action<WaiterCalledNotification>? OnWaiterCalled;
    public event Action<KitchenItemsAddedNotification>? OnKitchenItemsAdded;
    public event Action<WaiterItemsAddedNotification>? OnWaiterItemsAdded;
    public event Action<OrderReadyNotification>? OnOrderReady;
    public event Action<CourierUpdatedNotification>? OnCourierUpdated;
    public event Action<PlatformAlertNotification>? OnPlatformAlert;
    public event Action<OrderItemsUnavailableNotification>? OnOrderItemsUnavailable;
    public event Action<IFoodSyncFailedNotification>? OnIFoodSyncFailed;
    public event Action? OnCatalogChanged;

    /// <summary>
    /// Abre a conexão, com retentativas curtas na primeira chamada e uma
    /// reconexão agendada quando a inicial falha.
    /// </summary>
    public async Task StartAsync()
    {
        // Cleared first so that a start following StopAsync re-enables the retries made by
        // ScheduleRetry and the Closed callback.
        _stopped = false;

        await _startGate.WaitAsync();
        try
        {
            // An existing connection is never rebuilt. Only a Disconnected one is restarted, and
            // any other state returns without action.
            if (_hubConnection is not null)
            {
                if (_hubConnection.State == HubConnectionState.Disconnected)
                {
                    try
                    {
                        await _hubConnection.StartAsync();
                        OnConnected?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "[SignalR] Erro ao reabrir a conexão");
                        // A failed reopen falls back to the single delayed retry.
                        ScheduleRetry();
                    }
                }
                return;
            }

            _hubConnection = new HubConnectionBuilder()
                .WithUrl(endpoint.BaseUrl + HubPath, options =>
                {
                    // Runs on each connection attempt, so a token renewed in storage is picked up.
                    // A null stored value sends no token.
                    options.AccessTokenProvider = async () =>
                    {
                        var auth = await tokenStorage.GetTokenAsync();
                        return auth?.Token;
                    };
                })
                .WithAutomaticReconnect([TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10)])
                .Build();

            // Handlers are attached before the connection starts, so messages sent right after
            // connecting already have a handler.
            RegisterHandlers();

            _hubConnection.Reconnecting += error =>
            {
                logger.LogInformation(error, "[SignalR] Reconectando");
                return Task.CompletedTask;
            };

            // OnConnected fires both on the first connect and after each automatic reconnect.
            _hubConnection.Reconnected += connectionId =>
            {
                logger.LogInformation("[SignalR] Reconectado ({ConnectionId})", connectionId);
                OnConnected?.Invoke();
                return Task.CompletedTask;
            };

            // Raised when automatic reconnect gives up after its four delays (0, 2, 5 and 10
            // seconds) or the connection otherwise ends. A deliberate stop sets _stopped first, so
            // no retry follows.
            _hubConnection.Closed += error =>
            {
                logger.LogWarning(error, "[SignalR] Conexão fechada");
                if (!_stopped)
                {
                    ScheduleRetry();
                }
                return Task.CompletedTask;
            };

            // Up to five attempts, two seconds apart. On attempt 5 the exception filter is false,
            // so the fifth failure reaches the outer catch and ScheduleRetry after about eight
            // seconds of waiting.
            const int maxAttempts = 5;
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    await _hubConnection.StartAsync();
                    logger.LogInformation("[SignalR] Conectado ({ConnectionId})", _hubConnection.ConnectionId);
                    OnConnected?.Invoke();
                    break;
                }
                catch (Exception ex) when (attempt < maxAttempts)
                {
                    logger.LogInformation(ex, "[SignalR] Não conectou (tentativa {Attempt}/{Max})", attempt, maxAttempts);
                    await Task.Delay(TimeSpan.FromSeconds(2));
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "[SignalR] Erro ao conectar; nova tentativa em {Seconds}s", RetryDelay.TotalSeconds);
            ScheduleRetry();
        }
        finally
        {
            // Released in finally, so an exception or early return never leaves later Start or
            // Stop calls blocked on the gate.
            _startGate.Release();
        }
    }

    /// <summary>
    /// Reagenda a conexão, uma vez só: na falha inicial (o automatic reconnect
    /// não cobre quem nunca conectou) e quando a conexão é fechada.
    /// </summary>
    private void ScheduleRetry()
    {
        // Exchange sets the flag to 1 and returns the old value, so any caller that sees 1 returns
        // without scheduling a second retry.
        if (_stopped || Interlocked.Exchange(ref _retryScheduled, 1) == 1)
        {
            return;
        }

        // Not awaited. StartAsync catches its own connection failures inside its try block.
        _ = Task.Run(async () =>
        {
            await Task.Delay(RetryDelay);
            // The flag is cleared before StartAsync runs, so a failure inside that call can
            // schedule the next retry. The result is one attempt every fifteen seconds until it
            // connects or is stopped.
            Interlocked.Exchange(ref _retryScheduled, 0);
            // Skips the restart if a stop arrived during the delay or the connection has already
            // come back.
            if (!_stopped && (_hubConnection is null || _hubConnection.State == HubConnectionState.Disconnected))
            {
                await StartAsync();
            }
        });
    }

    /// <summary>
    /// Ao voltar o app para o foreground: avisa a tela e reabre a conexão se
    /// ela estiver desconectada.
    /// </summary>
    public async Task ResumeAsync()
    {
        // Does nothing before the first start or after a stop, so resuming never creates a
        // connection.
        if (_stopped || _hubConnection is null)
        {
            return;
        }

        // Raised even when the connection is still connected.
        OnResumed?.Invoke();

        if (_hubConnection.State == HubConnectionState.Disconnected)
        {
            await StartAsync();
        }
    }

    /// <summary>Fecha a conexão e impede novas tentativas até o próximo <see cref="StartAsync"/>.</summary>
    public async Task StopAsync()
    {
        // Set before waiting on the gate, so a Closed callback or pending retry that runs in the
        // meantime sees it and does not reconnect.
        _stopped = true;

        await _startGate.WaitAsync();
        try
        {
            if (_hubConnection is null)
            {
                return;
            }

            // Disposing instead of stopping means the next StartAsync builds a new connection,
            // reading endpoint.BaseUrl again and re-registering handlers.
            await _hubConnection.DisposeAsync();
            _hubConnection = null;
            logger.LogInformation("[SignalR] Conexão encerrada");
        }
        finally
        {
            _startGate.Release();
        }
    }

    /// <summary>
    /// Each handler reads its event field when a message arrives, so subscribers added after
    /// connecting still receive messages. The string names must match the hub method names the
    /// server sends.
    /// </summary>
    private void RegisterHandlers()
    {
        if (_hubConnection is null)
        {
            return;
        }

        _hubConnection.On<NewOrderNotification>("NewOrder", n => OnNewOrder?.Invoke(n));
        _hubConnection.On<OrderChangedNotification>("OrderChanged", n => OnOrderChanged?.Invoke(n));
        _hubConnection.On<OrderStatusChangedNotification>("OrderStatusChanged", n => OnOrderStatusChanged?.Invoke(n));
        _hubConnection.On<PaymentStatusChangedNotification>("PaymentStatusChanged", n => OnPaymentStatusChanged?.Invoke(n));
        _hubConnection.On<WaiterCalledNotification>("WaiterCalled", n => OnWaiterCalled?.Invoke(n));
        _hubConnection.On<KitchenItemsAddedNotification>("KitchenItemsAdded", n => OnKitchenItemsAdded?.Invoke(n));
        _hubConnection.On<WaiterItemsAddedNotification>("WaiterItemsAdded", n => OnWaiterItemsAdded?.Invoke(n));
        _hubConnection.On<CourierUpdatedNotification>("CourierUpdated", n => OnCourierUpdated?.Invoke(n));
        _hubConnection.On<PlatformAlertNotification>("PlatformAlert", n => OnPlatformAlert?.Invoke(n));
        _hubConnection.On<OrderReadyNotification>("OrderReady", n => OnOrderReady?.Invoke(n));
        _hubConnection.On<OrderItemsUnavailableNotification>("OrderItemsUnavailable", n => OnOrderItemsUnavailable?.Invoke(n));
        _hubConnection.On<IFoodSyncFailedNotification>("IFoodSyncFailed", n => OnIFoodSyncFailed?.Invoke(n));
        // CatalogChanged carries no payload, so it uses the parameterless On overload.
        _hubConnection.On("CatalogChanged", () => OnCatalogChanged?.Invoke());
    }

    /// <summary>
    /// Sets _stopped before disposing, so the Closed callback raised during disposal schedules no
    /// retry.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _stopped = true;
        if (_hubConnection is not null)
        {
            await _hubConnection.DisposeAsync();
            _hubConnection = null;
        }
    }
}
