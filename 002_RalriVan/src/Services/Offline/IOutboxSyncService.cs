namespace RalriVan.Services.Offline;

/// <summary>
/// Estados de um item da fila offline.
/// </summary>
public static class OutboxStatus
{
    /// <summary>
    /// These strings are saved with queued items, so renaming one orphans items already on the
    /// device.
    /// </summary>
    public const string Pending = "Pending";
    public const string Synced = "Synced";
    public const string Error = "Error";
    /// <summary>
    /// Discarded items stay in storage but are never sent again.
    /// </summary>
    public const string Discarded = "Discarded";
}

/// <summary>
/// Envia para o servidor o que foi enfileirado offline.
/// </summary>
public interface IOutboxSyncService
{
    /// <summary>Tenta enviar tudo o que está pendente agora.</summary>
    Task SyncAsync();

    /// <summary>Dispara o laço de sincronização. Chamar no início do app.</summary>
    void Start();

    /// <summary>Disparado quando um ciclo de sincronização termina.</summary>
    event Action Synced;

    /// <summary>Pagamentos que aguardam um caixa aberto para serem registrados.</summary>
    event Action<int> PaymentsAwaitingCashRegister;

    /// <summary>O backlog mudou.</summary>
    event Action BacklogChanged;

    /// <summary>
    /// Conta quantas operações ainda não saíram do dispositivo &mdash; pedidos a subir, edições de
    /// itens e cobranças.
    /// </summary>
    Task<SyncBacklog> GetBacklogAsync();

    /// <summary>Itens da fila que travaram.</summary>
    Task<List<SyncIssue>> GetIssuesAsync();

    /// <summary>Recoloca o item na fila para tentar outra vez.</summary>
    Task RetryAsync(SyncIssue issue);

    /// <summary>Dispara o aviso de que o backlog mudou.</summary>
    void NotifyBacklogChanged();

    /// <summary>
    /// Removes the stuck item from syncing for good; use RetryAsync instead to put it back in the
    /// queue.
    /// </summary>
    Task DiscardAsync(SyncIssue issue);
}

/// <summary>
/// Tells which queue a SyncIssue belongs to, so retry and discard act on the right store.
/// </summary>
public enum SyncIssueKind { Order, Edit, Payment }
