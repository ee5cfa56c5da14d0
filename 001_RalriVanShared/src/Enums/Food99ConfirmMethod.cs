namespace RalriVan.Shared.Enums;

/// <summary>
/// Como vamos confirmar o pedido para a 99Food.
/// </summary>
public enum Food99ConfirmMethod
{
    /// <summary>Confirmação pelo app e pela API (1).</summary>
    AppAndApi = 1,

    /// <summary>Confirmação só pela API (2).</summary>
    ApiOnly = 2
}
