using System;
using RalriVan.Shared.Enums;

namespace RalriVan.Services.Offline;

/// <summary>
/// Bloqueio de pedidos pela loja.
/// </summary>
public interface ICompanyGate
{
    /// <summary>Último motivo de bloqueio informado.</summary>
    CompanyBlockReason? Reason { get; }

    /// <summary>
    /// True while a block reason is in effect.
    /// </summary>
    bool IsDisabled { get; }

    /// <summary>Dispara quando o bloqueio muda.</summary>
    event Action<CompanyBlockReason?>? Changed;

    /// <summary>
    /// Informa o motivo de bloqueio atual (null quando não há bloqueio).
    /// </summary>
    void Report(CompanyBlockReason? reason);
}
