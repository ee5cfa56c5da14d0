namespace RalriVan.Shared.Enums;

/// <summary>
/// Estado operacional da loja na 99Food.
/// </summary>
public enum Food99StoreState
{
    /// <summary>Indeterminado, devolvido em erro (0).</summary>
    Unknown = 0,

    /// <summary>Aberta (1).</summary>
    Open = 1,

    /// <summary>Pausada (2).</summary>
    Paused = 2,

    /// <summary>Fechada na 99 (3).</summary>
    Closed = 3,

    /// <summary>Desconectada do app (4).</summary>
    Disconnected = 4,

    /// <summary>Fechada pelo expediente (5).</summary>
    ClosedForDay = 5,

    /// <summary>Bloqueada (6).</summary>
    Blocked = 6,

    /// <summary>Fechada automaticamente pelo sistema (7).</summary>
    ClosedBySystem = 7
}
