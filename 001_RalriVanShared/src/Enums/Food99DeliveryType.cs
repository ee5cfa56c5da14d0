namespace RalriVan.Shared.Enums;

/// <summary>
/// Tipo de entrega de um pedido da 99Food.
/// </summary>
public enum Food99DeliveryType
{
    /// <summary>Retirada no balcão (0).</summary>
    Pickup = 0,

    /// <summary>Parceiro logístico 99 (1).</summary>
    Platform = 1,

    /// <summary>Entrega por conta do restaurante (2).</summary>
    Store = 2
}
