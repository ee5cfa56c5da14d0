namespace RalriVan.Shared.Enums;

/// <summary>
/// Tipo de taxa cobrada na 99Food.
/// </summary>
public enum Food99FeeType
{
    /// <summary>Taxa de pedido pequeno (1).</summary>
    SmallOrder = 1,

    /// <summary>Gorjeta para o entregador (2).</summary>
    Tip = 2,

    /// <summary>Taxa de serviço (3).</summary>
    Service = 3,

    /// <summary>Complemento de pedido mínimo (4).</summary>
    MinimumTopUp = 4
}
