using System;

namespace RalriVan.Services.Offline;

/// <summary>
/// Estado de conexão do app.
/// </summary>
public interface IConnectivityService
{
    /// <summary>
    /// Reflects the last value passed to Report.
    /// </summary>
    bool IsOnline { get; }

    /// <summary>
    /// Carries the new online state.
    /// </summary>
    event Action<bool>? Changed;

    /// <summary>Informa o estado de conexão atual.</summary>
    void Report(bool online);
}
