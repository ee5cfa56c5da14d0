namespace RalriVan.Shared.Enums;

/// <summary>
/// Motivo da pausa da loja na 99Food.
/// </summary>
public enum Food99PauseReason
{
    /// <summary>Falha de equipamento (1001).</summary>
    EquipmentFailure = 1001,

    /// <summary>Falta de funcionários (1002).</summary>
    StaffAbsence = 1002,

    /// <summary>Falta de insumos (1003).</summary>
    MissingIngredients = 1003,

    /// <summary>Fechando mais cedo (1004).</summary>
    ClosingTime = 1004,

    /// <summary>Pico de vendas de balcão (1005).</summary>
    DineInRush = 1005,

    /// <summary>Outros (1006).</summary>
    Other = 1006
}
