namespace RalriVan.Services.Offline;

/// <summary>
/// Cache de catálogos para funcionar offline + fila de pedidos pendentes (outbox).
/// </summary>
public interface ILocalStore
{
    /// <summary>
    /// Stores one JSON snapshot per catalog kind, so saving the same kind again is expected to
    /// replace the earlier snapshot.
    /// </summary>
    Task SaveCatalogAsync(string kind, string json);
    /// <summary>
    /// Returns null when that kind has never been cached, so callers need a path for a first run
    /// with no network.
    /// </summary>
    Task<string?> GetCatalogAsync(string kind);

    /// <summary>Enfileira um pedido para sincronizar depois. Devolve o Id local da fila.</summary>
    Task<int> EnqueueOrderAsync(OutboxOrder order);
    /// <summary>
    /// Only items still waiting to go up; items that failed come from GetFailedOrdersAsync instead.
    /// </summary>
    Task<List<OutboxOrder>> GetPendingOrdersAsync();
    Task<List<OutboxOrder>> GetFailedOrdersAsync();
    /// <summary>
    /// Status and attempt changes are kept only once the changed item is passed back here.
    /// </summary>
    Task UpdateOrderAsync(OutboxOrder order);

    /// <summary>Cache de pedidos do servidor para leitura offline.</summary>
    Task UpsertCachedOrdersAsync(IEnumerable<CachedOrder> orders);
    Task UpsertCachedOrderAsync(CachedOrder order);
    Task<List<CachedOrder>> GetCachedOrdersAsync();
    /// <summary>
    /// Dirty entries are cached orders with local edits that have not reached the server yet.
    /// </summary>
    Task<List<CachedOrder>> GetDirtyCachedOrdersAsync();
    Task<CachedOrder?> GetCachedOrderAsync(string externalId);
    Task DeleteCachedOrdersAsync(IReadOnlyCollection<string> externalIds);
    /// <summary>
    /// Takes two cutoffs, one for when entries were cached and one for when orders finished, so
    /// finished orders can be dropped on a separate schedule.
    /// </summary>
    Task PruneAsync(DateTime cachedBefore, DateTime finishedBefore);

    /// <summary>Enfileira uma cobrança para ser repetida depois. Devolve o Id local da fila.</summary>
    Task<int> EnqueuePaymentAsync(OutboxPayment payment);
    Task<List<OutboxPayment>> GetPendingPaymentsAsync();
    Task<List<OutboxPayment>> GetFailedPaymentsAsync();
    Task UpdatePaymentAsync(OutboxPayment payment);
}
