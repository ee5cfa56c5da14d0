namespace RalriVan.Shared.Enums;

/// <summary>
/// Situação do entregador em uma entrega da 99Food.
/// </summary>
public enum Food99CourierStatus
{
    /// <summary>Entregador designado (120).</summary>
    Assigned = 120,

    /// <summary>Chegou no restaurante (130).</summary>
    ArrivedAtStore = 130,

    /// <summary>Coletou o pedido (140).</summary>
    Taken = 140,

    /// <summary>Chegou no cliente (150).</summary>
    ArrivedAtCustomer = 150,

    /// <summary>Entrega finalizada (160).</summary>
    Finished = 160,

    /// <summary>Cancelado (170).</summary>
    Cancelled = 170,

    /// <summary>Reatribuído (180).</summary>
    Reassigned = 180,

    /// <summary>Abortado (190).</summary>
    Aborted = 190
}
