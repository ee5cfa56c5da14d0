/*
 * Immutable records describing one sync problem and pending/failed counts.
 */
namespace RalriVan.Services.Offline;

/// <summary>
/// Waiting is false unless the caller passes it.
/// </summary>
public sealed record SyncIssue(SyncIssueKind Kind, string Key, string Title, string Error, bool Waiting = false);
public sealed record SyncBacklog(int Pending, int Failed);
