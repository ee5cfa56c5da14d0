namespace RalriVan.Shared.Enums;

/// <summary>Tipos de proposta oferecidos na disputa de cancelamento do iFood.</summary>
public enum IFoodDisputeAlternativeType
{
    /// <summary>Reembolso ao cliente.</summary>
    Refund = 1,

    /// <summary>Benefício ao cliente.</summary>
    Benefit = 2,

    /// <summary>Tempo adicional para a entrega.</summary>
    AdditionalTime = 3
}
