/*
 * Keeps cached catalogs, cached orders and outbox orders and payments in one SQLite file per
 * server endpoint. Every public method first calls GetDbAsync, which builds the file name from the
 * endpoint's StorageKey and reuses the open connection while that name stays the same, or closes
 * it and opens the new file when the key changes. Outbox rows are read by their Status string in
 * LocalId order. Cached orders flagged Dirty are skipped by the batch upsert, by deletion and by
 * pruning.
 */
using System.Linq;
using RalriVan.Services.Connection;
using SQLite;

namespace RalriVan.Services.Offline;

/// <summary>
/// Armazena catálogos em cache e pedidos criados offline (outbox). O banco é aberto sob demanda
/// e, a cada chamada, verifica se o servidor mudou — se mudou, fecha o banco antigo e
/// abre um arquivo novo, isolado da outra base.
/// </summary>
public class LocalStore : ILocalStore
{
    /// <summary>
    /// Read again on every GetDbAsync call, so a StorageKey change takes effect on the next store
    /// operation.
    /// </summary>
    private readonly IServerEndpoint _endpoint;
    private const string LegacyFileName = "degust_offline.db3";

    /// <summary>
    /// _db and _dbPath always change together, so _dbPath names the file that _db has open.
    /// </summary>
    private SQLiteAsyncConnection? _db;
    private string? _dbPath;
    /// <summary>
    /// A one-slot gate, so only one caller at a time closes, moves or opens a database file.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public LocalStore(IServerEndpoint endpoint)
    {
        _endpoint = endpoint;
    }

    private async Task<SQLiteAsyncConnection> GetDbAsync()
    {
        var path = Path.Combine(FileSystem.AppDataDirectory, "degust_offline_" + _endpoint.StorageKey + ".db3");
        // Fast path without the gate once the right file is already open.
        if (_db != null && _dbPath == path)
        {
            return _db;
        }

        await _gate.WaitAsync();
        try
        {
            // Checked again under the gate because another caller may have opened this path while
            // this one waited.
            if (_db == null || _dbPath != path)
            {
                if (_db != null)
                {
                    // The old file is closed before the new one opens, so only one connection is
                    // held.
                    await _db.CloseAsync();
                    _db = null;
                }
                var legacy = Path.Combine(FileSystem.AppDataDirectory, LegacyFileName);
                // The legacy file moves only when the target is absent. For example, key A finds
                // no degust_offline_A.db3 and takes the legacy file; key B then finds no legacy
                // file and starts empty.
                if (!File.Exists(path) && File.Exists(legacy))
                    File.Move(legacy, path);
                // DateTime columns are stored as ticks.
                var db = new SQLiteAsyncConnection(path, storeDateTimeAsTicks: true);
                // Each table is created when absent, so a new file is ready before any query runs.
                await db.CreateTableAsync<CachedCatalog>();
                await db.CreateTableAsync<OutboxOrder>();
                await db.CreateTableAsync<CachedOrder>();
                await db.CreateTableAsync<OutboxPayment>();
                _db = db;
                _dbPath = path;
            }
        }
        finally
        {
            _gate.Release();
        }

        return _db!;
    }

    public async Task SaveCatalogAsync(string kind, string json)
    {
        var db = await GetDbAsync();
        // Kind is the primary key, so saving a kind again replaces its single row.
        await db.InsertOrReplaceAsync(new CachedCatalog { Kind = kind, Json = json, UpdatedAt = DateTime.UtcNow });
    }

    public async Task<string?> GetCatalogAsync(string kind)
    {
        var db = await GetDbAsync();
        // Looked up by primary key; an unknown kind gives null.
        var entry = await db.FindAsync<CachedCatalog>(kind);
        return entry?.Json;
    }

    public async Task<int> EnqueueOrderAsync(OutboxOrder order)
    {
        var db = await GetDbAsync();
        await db.InsertAsync(order);
        // InsertAsync writes the generated auto-increment key back into order.LocalId.
        return order.LocalId;
    }

    public async Task<List<OutboxOrder>> GetPendingOrdersAsync()
    {
        var db = await GetDbAsync();
        // LocalId order returns the oldest pending order first.
        return await db.Table<OutboxOrder>().Where(o => o.Status == "Pending").OrderBy(o => o.LocalId).ToListAsync();
    }

    public async Task<List<OutboxOrder>> GetFailedOrdersAsync()
    {
        var db = await GetDbAsync();
        return await db.Table<OutboxOrder>().Where(o => o.Status == "Error").OrderBy(o => o.LocalId).ToListAsync();
    }

    public async Task UpdateOrderAsync(OutboxOrder order)
    {
        var db = await GetDbAsync();
        await db.UpdateAsync(order);
    }

    public async Task UpsertCachedOrdersAsync(IEnumerable<CachedOrder> orders)
    {
        var db = await GetDbAsync();
        // Pedidos com edição pendente (ainda não confirmada pelo servidor) são preservados:
        // sobrescrevê-los aqui faria o próximo save usar a base errada (BaseUpdatedAt/BaseProductIds).
        var dirty = await db.Table<CachedOrder>().Where(o => o.Dirty).ToListAsync();
        var dirtyIds = dirty.Select(o => o.ExternalId).ToHashSet();
        // All inserts run in one transaction, so the batch is applied together.
        await db.RunInTransactionAsync(conn =>
        {
            foreach (var order in orders)
            {
                if (dirtyIds.Contains(order.ExternalId))
                    continue;
                conn.InsertOrReplace(order);
            }
        });
    }

    public async Task UpsertCachedOrderAsync(CachedOrder order)
    {
        var db = await GetDbAsync();
        // Unlike the batch upsert, this replaces the row whatever its Dirty flag.
        await db.InsertOrReplaceAsync(order);
    }

    public async Task<List<CachedOrder>> GetCachedOrdersAsync()
    {
        var db = await GetDbAsync();
        // Newest first by creation ticks.
        return await db.Table<CachedOrder>().OrderByDescending(o => o.CreatedAtTicks).ToListAsync();
    }

    public async Task<List<CachedOrder>> GetDirtyCachedOrdersAsync()
    {
        var db = await GetDbAsync();
        return await db.Table<CachedOrder>().Where(o => o.Dirty).ToListAsync();
    }

    public async Task<CachedOrder?> GetCachedOrderAsync(string externalId)
    {
        var db = await GetDbAsync();
        return await db.FindAsync<CachedOrder>(externalId);
    }

    public async Task DeleteCachedOrdersAsync(IReadOnlyCollection<string> externalIds)
    {
        // An empty list returns before the database is even opened.
        if (externalIds.Count == 0)
            return;
        var db = await GetDbAsync();
        // Só apaga quem não tem edição pendente — nunca descarta atualização local ainda não confirmada.
        await db.RunInTransactionAsync(conn =>
        {
            foreach (var id in externalIds)
            {
                conn.Execute("DELETE FROM CachedOrder WHERE ExternalId = ? AND Dirty = 0", id);
            }
        });
    }

    /// <summary>
    /// Rows with finished outbox statuses are kept until their CreatedAt is before finishedBefore.
    /// Cached rows are compared as UTC ticks, so a local cachedBefore is converted first.
    /// </summary>
    public async Task PruneAsync(DateTime cachedBefore, DateTime finishedBefore)
    {
        var db = await GetDbAsync();
        // Cache de leitura (CachedOrder): descarta o que ficou antigo demais para revisitar.
        // Nunca toca em registros com edição pendente — esses são o trabalho não enviado.
        await db.ExecuteAsync("DELETE FROM CachedOrder WHERE Dirty = 0 AND CreatedAtTicks < ?", new DateTimeOffset(cachedBefore.ToUniversalTime()).UtcTicks);
        // Fila de saída: só o que já foi aplicado no servidor (Synced) ou explicitamente
        // descartado (Discarded) pode ser removido — nunca Pending/Error/Processing.
        await db.ExecuteAsync("DELETE FROM OutboxOrder WHERE Status IN (?, ?) AND CreatedAt < ?", "Synced", "Discarded", finishedBefore);
        // Payments follow the same rule as orders: only Synced or Discarded rows are removed.
        await db.ExecuteAsync("DELETE FROM OutboxPayment WHERE Status IN (?, ?) AND CreatedAt < ?", "Synced", "Discarded", finishedBefore);
    }

    public async Task<int> EnqueuePaymentAsync(OutboxPayment payment)
    {
        var db = await GetDbAsync();
        await db.InsertAsync(payment);
        // The generated key is read back from the inserted object.
        return payment.LocalId;
    }

    public async Task<List<OutboxPayment>> GetPendingPaymentsAsync()
    {
        var db = await GetDbAsync();
        return await db.Table<OutboxPayment>().Where(p => p.Status == "Pending").OrderBy(p => p.LocalId).ToListAsync();
    }

    public async Task<List<OutboxPayment>> GetFailedPaymentsAsync()
    {
        var db = await GetDbAsync();
        return await db.Table<OutboxPayment>().Where(p => p.Status == "Error").OrderBy(p => p.LocalId).ToListAsync();
    }

    public async Task UpdatePaymentAsync(OutboxPayment payment)
    {
        var db = await GetDbAsync();
        // The row is matched by its LocalId primary key.
        await db.UpdateAsync(payment);
    }
}
