using RalriVan.Services.Auth;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace RalriVan.Handlers;

/// <summary>
/// Injeta o Bearer nas chamadas e faz o refresh reativo do token num 401.
/// </summary>
public class AuthenticationDelegatingHandler : DelegatingHandler
{
    /// <summary>
    /// Static, so the one-at-a-time refresh holds across every handler instance the factory builds,
    /// not just within one client.
    /// </summary>
    private static readonly SemaphoreSlim _refreshSemaphore = new(1, 1);

    private readonly ITokenStorage _tokenStorage;
    private readonly ISessionGate _sessionGate;
    private readonly IOfflineCredentialStore _offlineCredentials;
    private readonly ILogger<AuthenticationDelegatingHandler> _logger;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConnectivityService _connectivity;
    private readonly ICompanyGate _companyGate;

    private const string ClientName = "degustApi";
    private const string NoAuthClientName = "degustApiNoAuth";
    private const string BaseUrl = "/api/v1/auth";

    public AuthenticationDelegatingHandler(
        ITokenStorage tokenStorage,
        ISessionGate sessionGate,
        IOfflineCredentialStore offlineCredentials,
        ILogger<AuthenticationDelegatingHandler> logger,
        IHttpClientFactory httpClientFactory,
        IConnectivityService connectivity,
        ICompanyGate companyGate)
    {
        _tokenStorage = tokenStorage;
        _sessionGate = sessionGate;
        _offlineCredentials = offlineCredentials;
        _logger = logger;
        _httpClientFactory = httpClientFactory;
        _connectivity = connectivity;
        _companyGate = companyGate;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // The token is read per request, so a token saved by a concurrent refresh is picked up by
        // the next call without rebuilding the client.
        var tokenData = await _tokenStorage.GetTokenAsync();

        if (tokenData is not null && !string.IsNullOrEmpty(tokenData.Token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenData.Token);
        }

        var response = await SendWithConnectRetryAsync(request, cancellationToken);
        await DetectCompanyDisabledAsync(response);

        if (response.StatusCode != HttpStatusCode.Unauthorized)
            return response;

        _logger.LogWarning("Token expirado (401). Tentando refresh...");

        // Cloned before the semaphore wait, because the original request has already been sent and
        // can't go out again after a successful refresh.
        var retryRequest = await CloneRequestAsync(request);

        // Só a validade do REFRESH token decide se o usuário é deslogado. O
        // semáforo serializa o refresh, e o token que falhou é guardado para que
        // um 401 atrasado — quando outra chamada concorrente já renovou —
        // reaproveite o token mais recente em vez de disparar um segundo refresh.
        var staleAccessToken = tokenData?.Token;

        await _refreshSemaphore.WaitAsync(cancellationToken);

        RefreshOutcome refreshOutcome;
        try
        {
            var currentToken = await _tokenStorage.GetTokenAsync();
            // If the stored token differs from the one that just got the 401, another call has
            // already renewed it, so this one only resends. An empty stored token always falls
            // through to a real refresh.
            if (currentToken is { Token.Length: > 0 } && currentToken.Token != staleAccessToken)
                refreshOutcome = RefreshOutcome.Success;
            else
                refreshOutcome = await TryRefreshTokenAsync(cancellationToken);
        }
        finally
        {
            _refreshSemaphore.Release();
        }

        // Only InvalidToken ends the session. A Transient outcome hands the original 401 back to
        // the caller and keeps the tokens.
        if (refreshOutcome != RefreshOutcome.Success)
        {
            // Cancelado (ex.: chamada abortada na saída da tela): não é uma falha de
            // sessão. Lança para o chamador encerrar em silêncio em vez de deslogar.
            cancellationToken.ThrowIfCancellationRequested();

            if (refreshOutcome == RefreshOutcome.InvalidToken)
            {
                // Refresh token inválido — única situação que justifica deslogar.
                _logger.LogError("Refresh token inválido. Redirecionando para login...");
                await EndSessionAsync();
            }
            else
            {
                // Falha transitória (rede/timeout/5xx): a sessão é mantida e a
                // resposta original segue para quem a chamou; o próximo 401
                // tentará o refresh de novo.
                _logger.LogWarning("Refresh falhou por motivo transitório — sessão mantida, tentará novamente.");
            }

            return response;
        }

        _logger.LogInformation("Refresh OK! Reenviando requisição...");

        var tokenDataNovo = await _tokenStorage.GetTokenAsync();

        if (tokenDataNovo is not null && !string.IsNullOrEmpty(tokenDataNovo.Token))
        {
            retryRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenDataNovo.Token);
        }

        // The original 401 is disposed only on the resend path; on every other path it is returned
        // to the caller still open.
        response.Dispose();

        // The resend skips SendWithConnectRetryAsync and DetectCompanyDisabledAsync, and a second
        // 401 here is returned as is, so a request triggers at most one refresh.
        return await base.SendAsync(retryRequest, cancellationToken);
    }

    /// <summary>
    /// Reenvia o request uma vez quando o servidor não respondeu e a rede está
    /// dada como disponível. Se nenhuma tentativa obtiver resposta, devolve um
    /// 503 sintético e marca o app como offline.
    /// </summary>
    private async Task<HttpResponseMessage> SendWithConnectRetryAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // Sem rede confirmada, a retentativa é inútil e só atrasaria a troca
        // da tela para o modo offline.
        int maxAttempts = _connectivity.IsOnline ? 2 : 1;
        // With maxAttempts at 2 there is a single wait, so a request that gets no answer costs at
        // most two connect timeouts plus 500 ms before the synthetic 503.
        var delay = TimeSpan.FromMilliseconds(500);

        // Métodos idempotentes podem ser repetidos sempre; os demais só quando
        // a conexão nunca chegou a completar (os dados ainda não saíram).
        bool safeToRepeat = request.Method == HttpMethod.Get
            || request.Method == HttpMethod.Head
            || request.Method == HttpMethod.Put
            || request.Method == HttpMethod.Patch
            || request.Method == HttpMethod.Delete
            || request.Method == HttpMethod.Options;

        // Counts from 1. The retry filter needs attempt < maxAttempts, so when offline
        // (maxAttempts 1) the first failure goes straight to the 503 branch.
        int attempt = 1;
        while (true)
        {
            // Clone a cada tentativa — a requisição enviada antes não pode ser
            // reenviada. CloneRequestAsync materializa o body em
            // ByteArrayContent e copia headers, então o clone é seguro.
            var toSend = await CloneRequestAsync(request);
            try
            {
                var response = await base.SendAsync(toSend, cancellationToken);

                // Gateway sem upstream: trocar para o 503 sintético cai no
                // modo offline em vez de entregar o HTML de erro do gateway às
                // telas como se fosse uma resposta.
                if (ConnectivityService.IsGatewayDown(response.StatusCode))
                {
                    _connectivity.Report(false);
                    response.Dispose();
                    // RequestMessage points at the caller's request, not the clone, so callers
                    // that inspect it see what they sent.
                    return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
                    {
                        ReasonPhrase = "Offline",
                        RequestMessage = request
                    };
                }

                // Any real HTTP answer, including 4xx and 5xx other than gateway-down, counts as
                // the server being reachable.
                _connectivity.Report(true);
                return response;
            }
            catch (Exception ex) when (
                IsOfflineError(ex, cancellationToken)
                && attempt < maxAttempts
                && (safeToRepeat || NeverReachedServer(ex)))
            {
                // A requisição morreu sem qualquer resposta HTTP: API ainda
                // subindo ou rede caiu.
                toSend.Dispose();
                _logger.LogWarning("API ainda não respondeu (tentativa {Attempt}/{Max}): {Message}. Aguardando subir...",
                    attempt, maxAttempts, ex.Message);
                // A cancellation from the caller during this wait escapes as an exception; it is
                // not turned into a 503.
                await Task.Delay(delay, cancellationToken);
            }
            catch (Exception ex) when (IsOfflineError(ex, cancellationToken))
            {
                toSend.Dispose();

                // Esgotou as tentativas sem o servidor responder. Devolve um 503
                // SINTÉTICO em vez de deixar a exceção estourar: não sendo 401,
                // não aciona o refresh de token; sendo IsSuccessStatusCode ==
                // false, cada chamador cai no próprio ramo de erro e o
                // mecanismo offline reage.
                _connectivity.Report(false);
                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
                {
                    ReasonPhrase = "Offline",
                    RequestMessage = request
                };
            }

            attempt++;
        }
    }

    /// <summary>
    /// Detecta o bloqueio por empresa e avisa o <see cref="ICompanyGate"/> para o
    /// app exibir a página dedicada.
    ///
    /// Num 403 o motivo vem do `errorCode` do corpo. Uma resposta de sucesso
    /// informa o motivo do cabeçalho X-Company-Block, ou nenhum quando ele não
    /// vem — assim a regularização do acesso é detectada de forma passiva.
    /// </summary>
    private async Task DetectCompanyDisabledAsync(HttpResponseMessage response)
    {
        if (response.StatusCode == HttpStatusCode.Forbidden)
        {
            try
            {
                string body = await response.Content.ReadAsStringAsync();
                // Any failure while reading or parsing the body is swallowed below, so a 403 whose
                // body can't be read never reports a block.
                CompanyBlockReason? reason = CompanyBlockRules.ReasonOf(ErrorCodeReader.Read(body));
                if (reason is not null)
                    _companyGate.Report(reason);
            }
            catch
            {
                // Sem body legível — nenhum bloqueio detectado.
            }
        }
        else if (response.IsSuccessStatusCode)
        {
            // Non-success statuses other than 403 report nothing, so the current block state stays
            // as it was until the next success or 403.
            CompanyBlockReason? reason = response.Headers.TryGetValues(
                    "X-Company-Block", out var values)
                ? CompanyBlockRules.ReasonOf(values.FirstOrDefault())
                : null;
            // Reports null when the header is absent; this is how a success response clears an
            // earlier block.
            _companyGate.Report(reason);
        }
    }

    /// <summary>
    /// A conexão nunca chegou a ser estabelecida (falha de DNS ou conexão
    /// recusada), então o servidor não recebeu nada e reenviar é seguro.
    /// </summary>
    private static bool NeverReachedServer(Exception ex) =>
        ex is HttpRequestException
        {
            // Other HttpRequestError values, such as a broken connection after sending, may mean
            // the body already reached the server, so a non-idempotent method isn't repeated for
            // them.
            HttpRequestError: HttpRequestError.NameResolutionError or HttpRequestError.ConnectionError
        };

    /// <summary>
    /// A requisição morreu sem qualquer resposta HTTP: servidor fora do ar,
    /// host sem DNS, rede recusada — o que for. Timeout do HttpClient
    /// (<see cref="TaskCanceledException"/> que o próprio chamador NÃO
    /// cancelou) também conta, para o modo offline reagir sem esperar o
    /// timeout inteiro a cada requisição.
    /// </summary>
    private static bool IsOfflineError(Exception ex, CancellationToken cancellationToken) =>
        ex is HttpRequestException
        || (ex is TaskCanceledException && !cancellationToken.IsCancellationRequested);

    /// <summary>
    /// Cópia do <paramref name="request"/> que pode ser reenviada — o body
    /// guardado vira um conteúdo novo.
    /// </summary>
    private static async Task<HttpRequestMessage> CloneRequestAsync(HttpRequestMessage request)
    {
        var clone = new HttpRequestMessage(request.Method, request.RequestUri)
        {
            Version = request.Version
        };

        if (request.Content is not null)
        {
            // Reads the whole body into memory; a streamed body is consumed here, and each retry
            // and the resend reuse these bytes.
            var bytes = await request.Content.ReadAsByteArrayAsync();
            clone.Content = new ByteArrayContent(bytes);

            foreach (var header in request.Content.Headers)
                clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        // The Authorization header is copied too, so the resend path has to overwrite it with the
        // new token.
        foreach (var header in request.Headers)
            clone.Headers.TryAddWithoutValidation(header.Key, header.Value);

        return clone;
    }

    /// <summary>
    /// Uma falha transitória não pode ser confundida com um token realmente
    /// morto: a retentativa com 350ms de atraso separa "a rede piscou" de
    /// "o backend recusou o token".
    /// </summary>
    private async Task<RefreshOutcome> TryRefreshTokenAsync(CancellationToken cancellationToken)
    {
        const int maxAttempts = 2;

        int attempt = 1;
        while (true)
        {
            var outcome = await RefreshOnceAsync(cancellationToken);
            // Only Transient is retried, and only once; Success or InvalidToken returns right
            // away. Example: Transient, a 350 ms wait, then Transient again gives at most 2 calls.
            if (outcome != RefreshOutcome.Transient || attempt >= maxAttempts)
                return outcome;

            _logger.LogWarning("Refresh transitório (tentativa {Attempt}/{Max}) — tentando de novo...", attempt, maxAttempts);
            await Task.Delay(TimeSpan.FromMilliseconds(350), cancellationToken);
            attempt++;
        }
    }

    private async Task<RefreshOutcome> RefreshOnceAsync(CancellationToken cancellationToken)
    {
        var tokenData = await _tokenStorage.GetTokenAsync();

        // Without a refresh token there is nothing to renew, so this counts as a dead session
        // rather than a transient failure.
        if (tokenData is null || string.IsNullOrEmpty(tokenData.RefreshToken))
        {
            _logger.LogWarning("Refresh token não encontrado — precisa relogar.");
            return RefreshOutcome.InvalidToken;
        }

        try
        {
            // Uses the client without this handler, so a 401 from the refresh endpoint can't
            // recurse into another refresh or deadlock on the semaphore.
            using var httpClient = _httpClientFactory.CreateClient(NoAuthClientName);

            var request = new RefreshTokenRequest(tokenData.RefreshToken);
            var response = await httpClient.PostAsJsonAsync(
                $"{BaseUrl}/refreshToken",
                request,
                JsonConfiguration.DefaultOptions,
                cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var newTokenData = await response.Content.ReadFromJsonAsync<TokenResult>(
                    JsonConfiguration.DefaultOptions,
                    cancellationToken);

                if (newTokenData is not null)
                {
                    await _tokenStorage.SaveTokenAsync(newTokenData);
                    _logger.LogInformation("Tokens renovados!");
                    return RefreshOutcome.Success;
                }

                // 200 sem corpo válido: a falha é da carga útil, não do token.
                _logger.LogWarning("Refresh retornou 200 sem corpo válido — tratando como transitório.");
                return RefreshOutcome.Transient;
            }

            // 400/401 = refresh token recusado pelo servidor → precisa de login.
            if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized)
            {
                _logger.LogError("Refresh recusado pelo servidor (Status {StatusCode}) — relogar.", response.StatusCode);
                return RefreshOutcome.InvalidToken;
            }

            _logger.LogWarning("Refresh falhou com status transitório {StatusCode} — sessão mantida.", response.StatusCode);
            return RefreshOutcome.Transient;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Cancelamento do chamador — o erro fica com quem abortou a
            // chamada, sem gastar uma nova tentativa de refresh.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Erro de rede no refresh — sessão mantida (transitório).");
            return RefreshOutcome.Transient;
        }
    }

    private enum RefreshOutcome
    {
        Success,
        /// <summary>Token realmente morto — encerrar a sessão.</summary>
        InvalidToken,
        /// <summary>Falha de rede/servidor — manter a sessão; o próximo 401 tenta de novo.</summary>
        Transient
    }

    private async Task EndSessionAsync()
    {
        try
        {
            // A sessão morreu: apaga os tokens e a credencial de acesso offline.
            await _tokenStorage.ClearTokenAsync();
            // The offline credential is cleared too, so a dead session can't carry on through
            // offline login.
            await _offlineCredentials.ClearAsync();
        }
        catch (Exception ex)
        {
            // A cleanup failure is only logged; ReportExpired below still runs.
            _logger.LogError(ex, "Erro ao encerrar a sessão");
        }

        // A notificação (e qualquer navegação) fica a cargo do SessionGate.
        _sessionGate.ReportExpired();
    }
}
