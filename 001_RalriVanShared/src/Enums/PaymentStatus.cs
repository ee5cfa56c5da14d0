namespace RalriVan.Shared.Enums;

/// <summary>
/// Estado de um pagamento lançado.
/// </summary>
public enum PaymentStatus
{
    /// <summary>Aguardando a liquidação.</summary>
    Pending = 1,

    /// <summary>Pago e liquidado.</summary>
    Approved = 2,

    /// <summary>O pagamento falhou.</summary>
    Rejected = 3,

    /// <summary>Foi pago e devolvido ao cliente.</summary>
    Refunded = 4,

    /// <summary>Cancelado antes de ser liquidado.</summary>
    Cancelled = 5,

    /// <summary>Estorno forçado pela operadora.</summary>
    ChargedBack = 6
}
