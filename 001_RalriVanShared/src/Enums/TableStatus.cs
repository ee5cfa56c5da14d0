namespace RalriVan.Shared.Enums;

/// <summary>
/// Estado da mesa no módulo do estabelecimento.
/// </summary>
public enum TableStatus
{
    /// <summary>
    /// Available is zero, so a table with an unset status reads as free.
    /// </summary>
    Available = 0,
    Occupied = 1,
    Reserved = 2
}
