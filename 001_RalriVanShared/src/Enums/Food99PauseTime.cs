namespace RalriVan.Shared.Enums;

/// <summary>Por quanto tempo o cardápio fica pausado. Códigos da 99Food, não minutos.</summary>
public enum Food99PauseTime
{
    /// <summary>10 minutos (1).</summary>
    TenMinutes = 1,

    /// <summary>20 minutos (2).</summary>
    TwentyMinutes = 2,

    /// <summary>30 minutos (3).</summary>
    ThirtyMinutes = 3,

    /// <summary>Até o fim do dia (4).</summary>
    EndOfDay = 4
}
