/*
 * Defines the four SQLite tables that the local store creates in each endpoint's file. Catalogs
 * are keyed by kind and cached orders by external id. Outbox orders and payments get
 * auto-increment local ids and carry a Status string that the store filters on.
 */
using SQLite;

namespace RalriVan.Services.Offline;

/// <summary>
/// One row per Kind, holding that catalog's raw JSON.
/// </summary>
public class CachedCatalog
{
    [PrimaryKey]
    public string Kind { get; set; } = "";

    public string Json { get; set; } = "";

    public DateTime UpdatedAt { get; set; }
}

public class OutboxOrder
{
    /// <summary>
    /// SQLite assigns LocalId, and the store orders queues by it.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int LocalId { get; set; }

    [Indexed]
    public string? LocalExternalId { get; set; }

    [Indexed]
    public string ClientId { get; set; } = "";

    public string? OrderJson { get; set; }

    public string? LocalNumber { get; set; }

    public long? ServerOrderNumber { get; set; }

    /// <summary>
    /// The store reads "Pending" and "Error" rows and prunes only "Synced" and "Discarded" ones. A
    /// new row defaults to Pending.
    /// </summary>
    public string Status { get; set; } = "Pending";

    public string? LastError { get; set; }

    public int Attempts { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime? SyncedAt { get; set; }

    public string? CreatedBy { get; set; }
}

public class CachedOrder
{
    [PrimaryKey]
    public string ExternalId { get; set; } = "";

    public string Json { get; set; } = "";

    /// <summary>
    /// UTC ticks, used for newest-first sorting and by PruneAsync's cutoff.
    /// </summary>
    public long CreatedAtTicks { get; set; }

    /// <summary>
    /// Rows with true are skipped by the batch upsert, deletion and pruning.
    /// </summary>
    [Indexed]
    public bool Dirty { get; set; }

    public string? BaseUpdatedAt { get; set; }

    public string? BaseProductIds { get; set; }

    public int Attempts { get; set; }

    public string? LastError { get; set; }

    public string? EditedBy { get; set; }
}

public class OutboxPayment
{
    [PrimaryKey, AutoIncrement]
    public int LocalId { get; set; }

    [Indexed]
    public string ClientId { get; set; } = "";

    public string OrderExternalId { get; set; } = "";

    public string PayloadJson { get; set; } = "";

    /// <summary>
    /// Uses the same status values and pruning rule as OutboxOrder.Status.
    /// </summary>
    public string Status { get; set; } = "Pending";

    public int Attempts { get; set; }

    public string? LastError { get; set; }

    public DateTime CreatedAt { get; set; }

    public string? CreatedBy { get; set; }
}
