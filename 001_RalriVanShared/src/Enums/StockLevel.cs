namespace RalriVan.Shared.Enums;

/// <summary>Situação do saldo de um controle de estoque em relação ao mínimo do controle.</summary>
public enum StockLevel
{
    /// <summary>Acima do mínimo, ou o controle não tem mínimo definido.</summary>
    Ok,

    /// <summary>Igual ao mínimo ou abaixo dele, mas ainda tem saldo.</summary>
    Low,

    /// <summary>Zerado ou negativo.</summary>
    Empty
}
