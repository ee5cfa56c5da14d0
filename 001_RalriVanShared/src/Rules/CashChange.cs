namespace RalriVan.Shared.Rules;

/// <summary>Troco calculado a partir do valor entregue em dinheiro.</summary>
public static class CashChange
{
    /// <summary>Quanto devolver ao cliente, ou null se não houve troco (valor exato, abaixo do total ou ausente).</summary>
    public static decimal? Of(decimal? changeFor, decimal amount) =>
        changeFor is { } received && received > amount ? received - amount : null;
}
