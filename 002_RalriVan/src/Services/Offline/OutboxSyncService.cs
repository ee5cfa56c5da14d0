/*
 * Sends the local offline outbox to the server API in three stages per pass: new offline orders,
 * then offline edits to orders already on the server, then offline payments. Start launches one
 * background loop that prunes the local store once and then, every 45 seconds, runs a pass when
 * online, signed in and the backlog has pending items; SyncAsync runs the same pass on demand. A
 * single-permit semaphore lets only one pass run at a time, and a call that finds it busy returns
 * at once. A pass sends only items owned by the current login or with no owner, holds back
 * payments whose order did not reach the server, and raises events for the UI. GetBacklogAsync and
 * GetIssuesAsync read the same store to count and describe what is pending, waiting for another
 * login or failed, and RetryAsync and DiscardAsync move those items back to Pending or to
 * Discarded.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.Extensions.Logging;

namespace RalriVan.Services.Offline;

/// <summary>
/// Sincroniza pedidos do outbox com a API em background.
/// </summary>
/// <remarks>
/// Roda a cada <see cref="Interval"/> enquanto estiver online.
/// A sincronização em si só acontece quando também existe token.
/// </remarks>
public class OutboxSyncService(
    ILocalStore store,
    IConnectivityService connectivity,
    ICompanyGate companyGate,
    ITokenStorage tokenStorage,
    IHttpClientFactory httpClientFactory,
    ILogger<OutboxSyncService> logger) : BaseService, IOutboxSyncService
{
    /// <summary>
    /// Period of the background loop. Each tick still checks connectivity, token and backlog before
    /// doing any work.
    /// </summary>
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(45);
    /// <summary>
    /// Culture used to format currency amounts in the texts shown for issues (Total and
    /// PaymentTitle).
    /// </summary>
    private static readonly CultureInfo PtBr = new("pt-BR");
    private const string SyncUrl = "/api/v1/order/sync";
    private const string PaymentUrl = "/api/v1/payment";
    /// <summary>
    /// Attempt limit shared by orders, edits and payments. An order or payment that reaches it gets
    /// Status "Error". An edit that reaches it has no status to change, but the Attempts checks
    /// skip it and count it as failed.
    /// </summary>
    public const int MaxAttempts = 5;

    private readonly ILocalStore _store = store;
    private readonly IConnectivityService _connectivity = connectivity;
    private readonly ICompanyGate _companyGate = companyGate;
    private readonly ITokenStorage _tokenStorage = tokenStorage;
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly ILogger<OutboxSyncService> _logger = logger;
    /// <summary>
    /// Single permit. RunAsync takes it with a zero timeout, so an overlapping call returns instead
    /// of queuing behind the running pass.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Stays 0 until Start runs. Interlocked.Exchange sets it to 1 atomically, so only the first
    /// caller launches the loop.
    /// </summary>
    private int _started;
    /// <summary>
    /// Number of payments awaiting an open cash register in the previous pass. Background passes
    /// compare against it so the notice repeats only when the number changes.
    /// </summary>
    private int _lastAwaitingCash;

    /// <summary>
    /// Disparado quando um pedido do outbox foi aceito pelo servidor.
    /// O card deixa de ser otimista e passa a ter o número definitivo.
    /// </summary>
    public event Action? Synced;

    /// <summary>
    /// Pagamentos que aguardam o caixa abrir. Em segundo plano, só avisa
    /// quando o número muda.
    /// </summary>
    public event Action<int>? PaymentsAwaitingCashRegister;

    /// <summary>
    /// Disparado quando a lista de pendências pode ter mudado.
    /// </summary>
    public event Action? BacklogChanged;

    /// <summary>
    /// Liga o disparo automático. Chame uma vez, quando o usuário entrar na área logada.
    /// </summary>
    public void Start()
    {
        // Any later or concurrent Start sees 1 already set and returns, so at most one loop ever
        // exists.
        if (Interlocked.Exchange(ref _started, 1) == 1)
        {
            return;
        }

        // Fire-and-forget: the task is not kept, and nothing here stops the loop once it has
        // started.
        _ = Task.Run(async () =>
        {
            try
            {
                // Runs once per Start, before the first tick, with two cutoffs: two days back in
                // local time and seven days back in UTC. A failure is only logged, so the loop
                // still starts.
                await _store.PruneAsync(DateTime.Now.AddDays(-2.0), DateTime.UtcNow.AddDays(-7.0));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[Sync] Falha ao limpar o cache local.");
            }

            using var timer = new PeriodicTimer(Interval);

            // The first pass happens after one full interval, not immediately.
            while (await timer.WaitForNextTickAsync())
            {
                try
                {
                    // Skips the tick when the token is null or its Token is empty. A throw from
                    // either check lands in the catch below, and the loop carries on at the next
                    // tick.
                    if (!_connectivity.IsOnline || await _tokenStorage.GetTokenAsync() is not { Token.Length: > 0 })
                    {
                        continue;
                    }

                    // Só empurra quando há pendência deste login neste aparelho.
                    if ((await GetBacklogAsync()).Pending > 0)
                    {
                        // With background set, the cash-register notice fires only on a changed
                        // count. RunAsync also rechecks connectivity and the company gate itself.
                        await RunAsync(background: true);
                    }
                }
                catch (Exception ex)
                {
                    // Swallowed so that one bad tick cannot end the loop.
                    _logger.LogWarning(ex, "[Sync] Falha na sincronização periódica.");
                }
            }
        });
    }

    /// <summary>
    /// Empurra a fila agora (ex.: pedido criado estando online).
    /// </summary>
    public Task SyncAsync() => RunAsync(background: false);

    /// <summary>
    /// One pass over the outbox. A Retry outcome or a connectivity drop sets deferred, which skips
    /// the edit and payment stages. The queue is then left as it was and the next pass repeats from
    /// the same point. Items are written back only when a result changes them.
    /// </summary>
    private async Task RunAsync(bool background)
    {
        // Returns before the try, so BacklogChanged is not raised when offline, disabled or
        // already busy.
        if (!_connectivity.IsOnline || _companyGate.IsDisabled)
        {
            return;
        }

        if (!await _gate.WaitAsync(0))
        {
            return; // já está rodando
        }

        try
        {
            // The relative sync and payment URLs below are resolved against this named client's
            // base address.
            var client = _httpClientFactory.CreateClient("degustApi");
            var changed = false;
            var deferred = false;
            // Null when there is no token or reading it throws. In that case only items with a
            // blank owner count as mine.
            var user = await CurrentUserAsync();

            // Pedidos que não chegaram ao servidor: os pagamentos deles esperam.
            var paymentsHeldFor = new HashSet<string>();

            foreach (var order in await _store.GetPendingOrdersAsync())
            {
                // Checked before each post, so a drop in the middle of the loop stops before the
                // next request goes out.
                if (!_connectivity.IsOnline)
                {
                    deferred = true;
                    break;
                }

                // Pedido de outro operador: sobe quando ele entrar neste aparelho.
                if (!IsMine(order.CreatedBy, user))
                {
                    // Payments point at their order by this id, so holding it keeps that order's
                    // payments out of this pass. A null id is held as the empty string.
                    paymentsHeldFor.Add(order.LocalExternalId ?? "");
                    continue;
                }

                var request = Deserialize(order.OrderJson);
                if (request is null)
                {
                    // Unreadable JSON goes straight to Error without using attempts, because
                    // retrying cannot make it readable.
                    order.Status = "Error";
                    order.LastError = "Pedido offline ilegível.";
                    await _store.UpdateOrderAsync(order);
                    continue;
                }

                // PostSyncAsync never returns CashClosed, so only Ok, Failed or Retry reach the
                // checks below.
                var (outcome, response, error) = await PostSyncAsync(client, ToSyncRequest(request));

                if (outcome == Outcome.Retry)
                {
                    deferred = true;
                    // Retry covers network errors, timeouts and the transient statuses in
                    // IsTransient, including 401. The order keeps its attempt count.
                    break; // estrada morreu no meio: continua idêntico na próxima
                }

                if (outcome != Outcome.Ok)
                {
                    // A rejected order is not on the server, so its payments wait as well.
                    paymentsHeldFor.Add(order.LocalExternalId ?? "");
                }

                if (outcome == Outcome.Ok)
                {
                    order.Status = "Synced";
                    // The response can be null if the success body deserializes to null. Then no
                    // number is stored and nothing is cached.
                    order.ServerOrderNumber = response?.OrderNumber;
                    order.SyncedAt = DateTime.UtcNow;
                    order.LastError = null;
                    await _store.UpdateOrderAsync(order);

                    // Ao vivo: o card troca o Id offline pelo número definitivo.
                    if (response != null)
                    {
                        // CacheAsync skips the write if an offline edit of the same server order
                        // is already queued.
                        await CacheAsync(response);
                    }

                    changed = true;
                    _logger.LogInformation("[Sync] Pedido offline {Local} enviado (nº {Num}).",
                        order.LocalNumber, response?.OrderNumber);
                }
                else
                {
                    // Example: with MaxAttempts 5, the first four rejections only store the count
                    // and error, and the fifth also sets Status to "Error".
                    order.Attempts++;
                    order.LastError = error;
                    if (order.Attempts >= MaxAttempts)
                    {
                        order.Status = "Error";
                    }

                    await _store.UpdateOrderAsync(order);
                    _logger.LogWarning("[Sync] Pedido offline {Local} rejeitado (tentativa {Attempt}): {Error}",
                        order.LocalNumber, order.Attempts, error);
                }
            }

            // Alterações de pedido que já está no banco online (adicionar/remover produto offline).
            foreach (var row in deferred ? [] : await _store.GetDirtyCachedOrdersAsync())
            {
                // Ownership here is the last editor (EditedBy), not the order's creator. Rows that
                // used up their attempts are not sent again until RetryAsync resets them.
                if (row.Attempts >= MaxAttempts || !IsMine(row.EditedBy, user))
                {
                    continue;
                }

                if (!_connectivity.IsOnline)
                {
                    deferred = true;
                    break;
                }

                var edited = Deserialize(row.Json);
                if (edited is null)
                {
                    // An unreadable edit cannot be sent, so its dirty tracking is dropped and the
                    // row stays only as a cached order.
                    ResetDirty(row);
                    await _store.UpsertCachedOrderAsync(row);
                    continue;
                }

                // ToSyncRequest fills in the order content. The with-expression adds the snapshot
                // the edit was based on: BaseUpdatedAt parsed from text, and BaseProductIds split
                // from a comma-separated GUID list with empty entries removed. A null list stays
                // null.
                var request = ToSyncRequest(edited) with
                {
                    // Otimista: sem isto o servidor trata o snapshot como fresco e não avisa.
                    BaseUpdatedAt = ParseBase(row.BaseUpdatedAt),
                    BaseProductIds = row.BaseProductIds?.Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(Guid.Parse).ToList(),
                };

                var (outcome, updated, error) = await PostSyncAsync(client, request);
                if (outcome == Outcome.Retry)
                {
                    deferred = true;
                    break;
                }

                // O pedido fechou enquanto o parceiro estava offline: não há como aplicar as
                // alterações. Dar o trabalho por perdido, dizendo no que ele mexeu.
                if (outcome == Outcome.Ok && updated?.Status is OrderStatus.Finished or OrderStatus.Cancelled)
                {
                    // Setting attempts to the limit, without clearing the edit, moves the row into
                    // the failed counts of GetBacklogAsync and GetIssuesAsync, with LastError as
                    // the text shown.
                    row.Attempts = MaxAttempts;
                    row.LastError = "O pedido já estava fechado no servidor, então as alterações feitas offline não entraram.";
                    await _store.UpsertCachedOrderAsync(row);
                    _logger.LogWarning("[Sync] Alteração do pedido {Order} ignorada: pedido já fechado.", row.ExternalId);
                    continue;
                }

                if (outcome == Outcome.Ok)
                {
                    ResetDirty(row);
                    if (updated != null)
                    {
                        // Replaces the local snapshot with the order the server returned. When the
                        // response is null, the edited JSON stays as it was.
                        row.Json = JsonSerializer.Serialize(updated, JsonConfiguration.DefaultOptions);
                    }

                    await _store.UpsertCachedOrderAsync(row);
                    changed = true;
                    _logger.LogInformation("[Sync] Alteração do pedido {Order} enviada.", row.ExternalId);
                }
                else
                {
                    // Edits have no Status. Reaching MaxAttempts is enough for the Attempts checks
                    // to treat the row as failed.
                    row.Attempts++;
                    row.LastError = error;
                    await _store.UpsertCachedOrderAsync(row);
                    _logger.LogWarning("[Sync] Alteração do pedido {Order} rejeitada (tentativa {Attempt}): {Error}",
                        row.ExternalId, row.Attempts, error);
                }
            }

            // Pedido offline em erro também segura os pagamentos dele.
            foreach (var failed in await _store.GetFailedOrdersAsync())
            {
                // Orders in Error, including those from earlier passes, also hold their payments,
                // so those payments are not posted in this pass.
                paymentsHeldFor.Add(failed.LocalExternalId ?? "");
            }

            var awaitingCash = 0;

            // Pagamentos pendentes, depois das alterações.
            // Se o caixa ainda não abriu, o pagamento fica para a próxima rodada sem virar Error.
            foreach (var payment in deferred ? [] : await _store.GetPendingPaymentsAsync())
            {
                if (!_connectivity.IsOnline)
                {
                    // No deferred flag is needed here, because nothing after this loop reads it.
                    break;
                }

                // Pagamento de outro operador não entra em caixa no nome deste.
                if (!IsMine(payment.CreatedBy, user))
                {
                    continue;
                }

                // Compares the payment's OrderExternalId with the LocalExternalId values collected
                // in the earlier stages.
                if (paymentsHeldFor.Contains(payment.OrderExternalId))
                {
                    continue; // espera o pedido chegar no servidor primeiro
                }

                var (outcome, error) = await PostPaymentAsync(client, payment.PayloadJson);

                if (outcome == Outcome.Retry)
                {
                    // Stops at the first transient failure. The remaining payments keep their
                    // state for the next pass.
                    break;
                }

                if (outcome == Outcome.Ok)
                {
                    payment.Status = "Synced";
                    payment.LastError = null;
                    await _store.UpdatePaymentAsync(payment);
                    changed = true;
                    _logger.LogInformation("[Sync] Pagamento offline do pedido {Order} enviado.", payment.OrderExternalId);
                }
                else if (outcome == Outcome.CashClosed)
                {
                    // A cash-closed refusal stores nothing: no attempt is counted and the status
                    // stays unchanged, so it is tried again next pass without ever becoming
                    // "Error".
                    awaitingCash++;
                    _logger.LogInformation("[Sync] Pagamento do pedido {Order} aguardando caixa aberto.", payment.OrderExternalId);
                }
                else
                {
                    payment.Attempts++;
                    payment.LastError = error;
                    if (payment.Attempts >= MaxAttempts)
                    {
                        payment.Status = "Error";
                    }

                    await _store.UpdatePaymentAsync(payment);
                    _logger.LogWarning("[Sync] Pagamento do pedido {Order} rejeitado (tentativa {Attempt}): {Error}",
                        payment.OrderExternalId, payment.Attempts, error);
                }
            }

            if (changed)
            {
                // Raised once per pass if any order, edit or payment was accepted.
                Synced?.Invoke();
            }

            // Em segundo plano, o sino só avisa quando o número muda.
            if (awaitingCash > 0 && (!background || awaitingCash != _lastAwaitingCash))
            {
                PaymentsAwaitingCashRegister?.Invoke(awaitingCash);
            }

            // Stored even when 0, including after a deferred pass skipped payments, so the next
            // nonzero background count notifies again.
            _lastAwaitingCash = awaitingCash;
        }
        finally
        {
            // Released before the event is raised, so a handler can start another pass.
            _gate.Release();

            // Em toda rodada, também as sem nada para enviar.
            BacklogChanged?.Invoke();
        }
    }

    /// <summary>
    /// Contagem de pendências e falhas deste aparelho.
    /// </summary>
    public async Task<SyncBacklog> GetBacklogAsync()
    {
        // With a null user, only items with a blank owner are mine, so every owned item moves to
        // the waiting side.
        var user = await CurrentUserAsync();

        var dirty = await _store.GetDirtyCachedOrdersAsync();
        var orders = await _store.GetPendingOrdersAsync();
        var payments = await _store.GetPendingPaymentsAsync();

        // De outro login: o motor não tenta; sai das pendências e conta como falha.
        var waiting =
            orders.Count(o => !IsMine(o.CreatedBy, user)) +
            dirty.Count(d => d.Attempts < MaxAttempts && !IsMine(d.EditedBy, user)) +
            payments.Count(p => !IsMine(p.CreatedBy, user));

        // Example: 3 pending orders with 1 from another login, 2 dirty rows with one at 5
        // attempts, and 1 own payment. Waiting is 1, pending is 3+1+1−1 = 4, and with no failed
        // orders or payments, failed is 0+1+0+1 = 2. Payments held behind an unsent order still
        // count as pending here.
        var pending =
            orders.Count +
            dirty.Count(d => d.Attempts < MaxAttempts) +
            payments.Count - waiting;

        // Adds back the waiting items subtracted above, so items of other logins show as failed
        // rather than pending. Exhausted edits count as failed whoever edited them.
        var failed = (await _store.GetFailedOrdersAsync()).Count +
                     dirty.Count(d => d.Attempts >= MaxAttempts) +
                     (await _store.GetFailedPaymentsAsync()).Count + waiting;

        return new SyncBacklog(pending, failed);
    }

    /// <summary>
    /// Any exception while reading the token is treated as having no session.
    /// </summary>
    private async Task<string?> CurrentUserAsync()
    {
        try
        {
            return (await _tokenStorage.GetTokenAsync())?.UserName;
        }
        catch
        {
            // Sem sessão neste aparelho não há usuário atual.
            return null;
        }
    }

    /// <remarks>
    /// Pendência sem autor sobe com o login que estiver ativo.
    /// </remarks>
    private static bool IsMine(string? owner, string? user) =>
        string.IsNullOrWhiteSpace(owner) || string.Equals(owner, user, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Text for items owned by another login. It names the owner and offers sending now under the
    /// current user, which ChangeAsync does by clearing the owner.
    /// </summary>
    private static string WaitingMessage(string owner) =>
        $"Lançado por {owner}. Ele sobe quando {owner} entrar neste aparelho, ou envie agora com o seu usuário.";

    /// <summary>
    /// O que aguarda outro login ou está em Error, com o texto pronto para a tela.
    /// </summary>
    public async Task<List<SyncIssue>> GetIssuesAsync()
    {
        // Issues are added in a fixed order: waiting orders, edits and payments first (Waiting
        // true), then failed orders, edits and payments. Keys are the LocalId text for orders and
        // payments and the ExternalId for edits, and ChangeAsync looks them up by those keys.
        var issues = new List<SyncIssue>();
        var user = await CurrentUserAsync();

        // IsMine rejects only a non-blank owner, so CreatedBy is never null inside this loop, and
        // the same holds for the ! uses below.
        foreach (var order in (await _store.GetPendingOrdersAsync()).Where(o => !IsMine(o.CreatedBy, user)))
        {
            // Aguarda o login certo.
            issues.Add(new SyncIssue(SyncIssueKind.Order, order.LocalId.ToString(),
                $"Pedido offline {order.LocalNumber} ({Total(order.OrderJson)})",
                WaitingMessage(order.CreatedBy!), Waiting: true));
        }

        foreach (var d in (await _store.GetDirtyCachedOrdersAsync())
                 .Where(d => d.Attempts < MaxAttempts && !IsMine(d.EditedBy, user)))
        {
            var req = Deserialize(d.Json);
            // Uses the server number when the stored JSON has one above zero. Unreadable JSON or a
            // zero number gives the generic label.
            var label = req is { OrderNumber: > 0 } ? $"Alteração do pedido #{req.OrderNumber}" : "Alteração de pedido";

            issues.Add(new SyncIssue(SyncIssueKind.Edit, d.ExternalId, label,
                WaitingMessage(d.EditedBy!), Waiting: true));
        }

        foreach (var p in (await _store.GetPendingPaymentsAsync()).Where(p => !IsMine(p.CreatedBy, user)))
        {
            issues.Add(new SyncIssue(SyncIssueKind.Payment, p.LocalId.ToString(), PaymentTitle(p),
                WaitingMessage(p.CreatedBy!), Waiting: true));
        }

        // The failed groups ignore ownership, so every failed item is listed whichever login is
        // active.
        foreach (var o in await _store.GetFailedOrdersAsync())
        {
            issues.Add(new SyncIssue(SyncIssueKind.Order, o.LocalId.ToString(),
                $"Pedido offline {o.LocalNumber} ({Total(o.OrderJson)})", o.LastError, Waiting: false));
        }

        foreach (var d in (await _store.GetDirtyCachedOrdersAsync()).Where(d => d.Attempts >= MaxAttempts))
        {
            var req = Deserialize(d.Json);
            var label = req is { OrderNumber: > 0 } ? $"Alteração do pedido #{req.OrderNumber}" : "Alteração de pedido";

            issues.Add(new SyncIssue(SyncIssueKind.Edit, d.ExternalId, label,
                d.LastError, Waiting: false));
        }

        foreach (var p in await _store.GetFailedPaymentsAsync())
        {
            issues.Add(new SyncIssue(SyncIssueKind.Payment, p.LocalId.ToString(), PaymentTitle(p),
                p.LastError, Waiting: false));
        }

        return issues;
    }

    /// <summary>
    /// Falls back to a generic title when the payload cannot be read. Otherwise it shows the amount
    /// as pt-BR currency and a short payment-method name.
    /// </summary>
    private static string PaymentTitle(OutboxPayment p)
    {
        var request = TryDeserialize<RalriVan.Shared.Models.Payment.CreatePaymentRequest>(p.PayloadJson);
        return request is null
            ? "Pagamento offline"
            : $"Pagamento offline de {request.Amount.ToString("C", PtBr)} ({RalriVan.Shared.Enums.PaymentMethodNames.Short(request.Method)})";
    }

    /// <summary>
    /// Solta uma pendência em atraso para ser tentada de novo.
    /// </summary>
    public async Task RetryAsync(SyncIssue issue)
    {
        await ChangeAsync(issue, discard: false);
        // SyncAsync may return without running a pass (offline, disabled or busy). The reset item
        // then goes out on a later tick, since it is now pending.
        await SyncAsync();
    }

    /// <summary>Marca como descartado para sair da fila e parar de emitir alerta.</summary>
    public async Task DiscardAsync(SyncIssue issue)
    {
        await ChangeAsync(issue, discard: true);
        // Raised here because a discard triggers no pass, and so no event from the pass's finally
        // block.
        BacklogChanged?.Invoke();
    }

    /// <summary>Avisa que a lista de pendências pode ter mudado.</summary>
    public void NotifyBacklogChanged() => BacklogChanged?.Invoke();

    /// <summary>
    /// Moves one issue to Pending or Discarded according to its kind. The item is looked up again
    /// by key, so a key that no longer matches anything does nothing.
    /// </summary>
    private async Task ChangeAsync(SyncIssue issue, bool discard)
    {
        switch (issue.Kind)
        {
            case SyncIssueKind.Order:
                // Searches both failed and pending orders, because issues come from both Error and
                // waiting items.
                var order = (await _store.GetFailedOrdersAsync()).Concat(await _store.GetPendingOrdersAsync())
                    .FirstOrDefault(o => o.LocalId.ToString() == issue.Key);
                if (order == null)
                {
                    return;
                }

                order.Status = discard ? "Discarded" : "Pending";
                // Resetting attempts gives a retried order the full MaxAttempts again.
                order.Attempts = 0;
                // Sem dono: sobe com o login atual.
                order.CreatedBy = null;
                await _store.UpdateOrderAsync(order);

                // The order's payments take the same status with attempts reset. Discarding the
                // order discards them, and retrying it frees payments that had failed.
                foreach (var pay in (await _store.GetFailedPaymentsAsync()).Concat(await _store.GetPendingPaymentsAsync())
                             .Where(p => p.OrderExternalId == order.LocalExternalId))
                {
                    pay.Status = order.Status;
                    pay.Attempts = 0;
                    await _store.UpdatePaymentAsync(pay);
                }

                _logger.LogWarning("[Sync] Pedido offline {Local} {Action} pelo usuário.",
                    order.LocalNumber, discard ? "descartado" : "reenviado");
                break;

            case SyncIssueKind.Edit:
                var row = await _store.GetCachedOrderAsync(issue.Key);
                if (row == null)
                {
                    return;
                }

                if (discard)
                {
                    // Discarding drops all edit tracking, and the row's Json is left as it is.
                    ResetDirty(row);
                }
                else
                {
                    // Retry keeps the edit and its base snapshot and only restores its attempts.
                    row.Attempts = 0;
                }
                // Cleared in both branches, so the current login is the one that sends the edit.
                row.EditedBy = null;

                await _store.UpsertCachedOrderAsync(row);
                _logger.LogWarning("[Sync] Alteração do pedido {Order} {Action} pelo usuário.",
                    row.ExternalId, discard ? "descartada" : "reenviada");
                break;

            case SyncIssueKind.Payment:
                var payment = (await _store.GetFailedPaymentsAsync()).Concat(await _store.GetPendingPaymentsAsync())
                    .FirstOrDefault(p => p.LocalId.ToString() == issue.Key);
                if (payment == null)
                {
                    return;
                }

                payment.Status = discard ? "Discarded" : "Pending";
                payment.Attempts = 0;
                // Cleared so the payment is posted under whichever login runs the next pass.
                payment.CreatedBy = null;

                await _store.UpdatePaymentAsync(payment);
                _logger.LogWarning("[Sync] Pagamento do pedido {Order} {Action} pelo usuário.",
                    payment.OrderExternalId, discard ? "descartado" : "reenviado");
                break;
        }
    }

    /// <summary>
    /// Writes the server's order to the local cache under its server Id, as a new row, so dirty
    /// tracking starts clear.
    /// </summary>
    private async Task CacheAsync(OrderResponse order)
    {
        var existing = await _store.GetCachedOrderAsync(order.Id.ToString());

        // Edição posterior ainda na fila: não sobrescrever o que o operador está lendo.
        if (existing is { Dirty: true })
        {
            return;
        }

        await _store.UpsertCachedOrderAsync(new CachedOrder
        {
            ExternalId = order.Id.ToString(),
            Json = JsonSerializer.Serialize(order, JsonConfiguration.DefaultOptions),
            CreatedAtTicks = order.CreatedAt.UtcTicks,
        });
    }

    /// <summary>
    /// Clears all edit tracking. Used after an accepted edit, an unreadable edit and a discard.
    /// Json is left untouched.
    /// </summary>
    private static void ResetDirty(CachedOrder row)
    {
        row.Dirty = false;
        row.Attempts = 0;
        row.LastError = null;
        row.BaseUpdatedAt = null;
        row.BaseProductIds = null;
        row.EditedBy = null;
    }

    /// <summary>
    /// Statuses treated as not the item's fault. The pass stops and the item keeps its attempt
    /// count, so an expired session (401) does not use up attempts.
    /// </summary>
    private static bool IsTransient(HttpStatusCode status) => status is
        HttpStatusCode.Unauthorized or HttpStatusCode.RequestTimeout or HttpStatusCode.TooManyRequests
        or HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout;

    /// <summary>
    /// Posts the stored payload as-is and maps the response to Ok, Retry, CashClosed or Failed,
    /// with the server's message on Failed.
    /// </summary>
    private async Task<(Outcome Outcome, string? Error)> PostPaymentAsync(HttpClient client, string payloadJson)
    {
        try
        {
            using var content = new StringContent(payloadJson, Encoding.UTF8, "application/json");
            using var response = await client.PostAsync(PaymentUrl, content);

            if (IsTransient(response.StatusCode))
            {
                return (Outcome.Retry, null);
            }

            if (response.IsSuccessStatusCode)
            {
                return (Outcome.Ok, null);
            }

            // Only a 409 whose body carries the error code "caixa_fechado" becomes CashClosed. Any
            // other 409 falls through to Failed.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                // Caixa fechado: recusado, não malformado.
                var raw = await response.Content.ReadAsStringAsync();
                var code = ErrorCodeReader.Read(raw);
                if (code == "caixa_fechado")
                {
                    return (Outcome.CashClosed, null);
                }
            }

            // Reads the error message to store as the payment's LastError, which is shown later
            // for failed items.
            var error = await ExtractErrorMessageAsync(response);
            _logger.LogWarning("[Sync] /payment devolveu {Status}.", (int)response.StatusCode);
            return (Outcome.Failed, error);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return (Outcome.Retry, null);
        }
        catch (Exception ex)
        {
            // Any other exception counts as an attempt against the payment.
            _logger.LogError(ex, "[Sync] Erro ao sincronizar pagamento.");
            return (Outcome.Failed, ErrorText.Of(ex));
        }
    }

    /// <summary>
    /// Same mapping as PostPaymentAsync without CashClosed. On success it also returns the order as
    /// the server sent it.
    /// </summary>
    private async Task<(Outcome Outcome, OrderResponse? Response, string? Error)> PostSyncAsync(HttpClient client, OrderSyncRequest request)
    {
        try
        {
            var json = JsonSerializer.Serialize(request, JsonConfiguration.DefaultOptions);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var response = await client.PostAsync(SyncUrl, content);

            if (IsTransient(response.StatusCode))
            {
                return (Outcome.Retry, null, null);
            }

            if (response.IsSuccessStatusCode)
            {
                // A JsonException from an unreadable success body falls to the general catch below
                // and counts as Failed.
                var sync = JsonSerializer.Deserialize<OrderResponse>(
                    await response.Content.ReadAsStringAsync(), JsonConfiguration.DefaultOptions);
                return (Outcome.Ok, sync, null);
            }

            var error = await ExtractErrorMessageAsync(response);
            _logger.LogWarning("[Sync] /order/sync devolveu {Status}.", (int)response.StatusCode);
            return (Outcome.Failed, null, error);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Estrada morreu no meio: não é culpa do que está na fila.
            return (Outcome.Retry, null, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[Sync] Erro ao sincronizar pedido {Id}.", request.ExternalId);
            return (Outcome.Failed, null, ErrorText.Of(ex));
        }
    }

    /// <summary>
    /// Retry stops the current stage without counting an attempt. Failed counts one. CashClosed
    /// comes only from PostPaymentAsync.
    /// </summary>
    private enum Outcome
    {
        Ok,
        Failed,
        Retry,
        CashClosed,
    }

    /// <summary>
    /// Shows an em dash when the order JSON cannot be read.
    /// </summary>
    private static string Total(string orderJson) =>
        Deserialize(orderJson)?.TotalAmount.ToString("C", PtBr) ?? "—";

    /// <summary>
    /// Null, empty or unparsable text gives null, which is sent as no base timestamp.
    /// </summary>
    private static DateTimeOffset? ParseBase(string? value) =>
        DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed)
            ? parsed
            : null;

    private static OrderResponse? Deserialize(string json) => TryDeserialize<OrderResponse>(json);

    /// <summary>
    /// Blank input or any deserialization exception gives null. A literal JSON null also gives
    /// null.
    /// </summary>
    private static T? TryDeserialize<T>(string json) where T : class
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<T>(json, JsonConfiguration.DefaultOptions);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Flattens the stored order into the sync request. CustomerName falls back to the customer's
    /// name, a null product list becomes empty, and each product's option items are reduced through
    /// OptionDisplay.Choices.
    /// </summary>
    private static OrderSyncRequest ToSyncRequest(OrderResponse o) =>
        new(o.Id, o.Source, o.Status, o.CustomerName ?? o.Customer?.Name, o.Customer?.Phone, o.Table?.Id,
            o.DeliveryAddress, o.DeliveryAddressComplement, o.Neighborhood?.Id, o.Discount, o.Observation,
            o.CreatedAt,
            (o.OrderProducts ?? [])
                .Select(op => new OrderSyncProduct(op.Id, op.Product.Id, op.Quantity, op.Observation,
                    OptionDisplay.Choices(op.Items), op.Prepared, op.CreatedAt))
                .ToList(),
            DiscountReason: o.DiscountReason,
            DeliveryNumber: o.DeliveryNumber);
}
