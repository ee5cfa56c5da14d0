using System.Net;
using System.Net.Http.Json;
using RalriVan.Services.Connection;
using Microsoft.Extensions.Logging;

namespace RalriVan.Services.Offline;

/// <summary>
/// Detecção de rede real e difícil de mentir, em duas camadas:
/// 1) batida ativa num endpoint leve do servidor (/healthz) a cada poucos segundos —
///    nunca confia no "tem Wi-Fi conectado" do sistema operacional;
/// 2) resultados de requisições reais feitas por outras partes do app, informados via Report().
///
/// **Assimetria deliberada** (robustez do critério "online"):
/// - Ir para ONLINE é RÁPIDO: basta UM sucesso de qualquer fonte e o próprio Report(true)
///   já avisa por evento (Changed) — não depende do próximo tick.
/// - Ir para OFFLINE é PACIENTE: a queda precisa se repetir pelo contador de falhas seguidas,
///   evitando um soluço isolado de rede derrubar o estado à toa.
/// </summary>
public class ConnectivityService : IConnectivityService, IDisposable
{
    private static readonly TimeSpan OnlineInterval = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan OfflineInterval = TimeSpan.FromSeconds(4);

    private readonly IHttpClientFactory _httpFactory;
    private readonly IServerEndpoint _endpoint;
    private readonly ILogger<ConnectivityService> _logger;

    private volatile bool _isOnline = true;
    private int _failStreak;
    private readonly System.Threading.Timer _timer;
    private int _probing;

    public ConnectivityService(
        IHttpClientFactory httpFactory,
        IServerEndpoint endpoint,
        ILogger<ConnectivityService> logger)
    {
        _httpFactory = httpFactory;
        _endpoint = endpoint;
        _logger = logger;

        // Mudança física de rota é só um gatilho para RE-sondar: quem muda o IsOnline é o resultado real da sondagem.
        try
        {
            // Where the platform connectivity API is unavailable, the exception is swallowed and
            // only the timer triggers probes.
            Microsoft.Maui.Networking.Connectivity.Current.ConnectivityChanged += (_, _) =>
                _ = ProbeAsync();
        }
        catch
        {
        }

        // First probe after 2 seconds, then every 30 seconds until Fire changes the interval.
        _timer = new System.Threading.Timer(_ => _ = ProbeAsync(), null, TimeSpan.FromSeconds(2), OnlineInterval);
    }

    public bool IsOnline => _isOnline;

    public event Action<bool>? Changed;

    private async Task ProbeAsync()
    {
        // Overlapping probes are dropped instead of queued, so a slow probe can't pile up callers.
        if (Interlocked.Exchange(ref _probing, 1) == 1)
            return;
        try
        {
            // With no server configured, no result is reported and the state stays where it is.
            if (!_endpoint.IsConfigured)
                return;
            var client = _httpFactory.CreateClient("degustApiNoAuth");
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            using var request = new HttpRequestMessage(HttpMethod.Get, "/healthz");
            // Only the headers are awaited; the body is never read, and the 5-second token counts
            // as a failure through the catch.
            using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token);
            // Qualquer resposta NÃO-gateway comprova tráfego fim a fim.
            Report(!IsGatewayDown(response.StatusCode));
        }
        catch (Exception ex)
        {
            _logger.LogDebug("[Connectivity] Probe falhou: {Message}", ex.Message);
            Report(false);
        }
        finally
        {
            Interlocked.Exchange(ref _probing, 0);
        }
    }

    /// <summary>502/503/504 são um hop inteiro fora do ar.</summary>
    public static bool IsGatewayDown(HttpStatusCode status) =>
        status is HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout;

    /// <summary>
    /// May be called from any thread; _failStreak isn't synchronized, so concurrent reports can
    /// miscount by one.
    /// </summary>
    public void Report(bool online)
    {
        if (online)
        {
            // RÁPIDO: um único sucesso comprova rota fim a fim.
            _failStreak = 0;
            if (!_isOnline)
            {
                _isOnline = true;
                Fire(true);
            }
        }
        else
        {
            // Capped at 10 so the counter can't grow without bound during a long outage.
            if (_failStreak < 10) _failStreak++;
            // PACIENTE: desce só após falhas consecutivas.
            if (_isOnline && _failStreak >= 2)
            {
                _isOnline = false;
                Fire(false);
            }
            else if (_isOnline)
            {
                // After a single failure, the next probe comes in 4 seconds instead of 30 to
                // confirm or clear it quickly.
                try { _timer.Change(OfflineInterval, OnlineInterval); }
                catch (ObjectDisposedException) { }
            }
        }
    }

    private void Fire(bool online)
    {
        _logger.LogInformation("[Connectivity] Estado mudou para {State}.", online ? "ONLINE" : "OFFLINE");
        // While offline, probes every 4 s so recovery is detected quickly; while online, every 30
        // s.
        var interval = online ? OnlineInterval : OfflineInterval;
        try { _timer.Change(interval, interval); }
        catch (ObjectDisposedException) { }
        // Exceptions from subscribers are swallowed so a faulty handler can't break the probe
        // loop.
        try { Changed?.Invoke(online); } catch { }
    }

    public void Dispose() => _timer.Dispose();
}
