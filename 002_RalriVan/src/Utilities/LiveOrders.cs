namespace RalriVan.Utilities;

/// <summary>Regras de exibição dos fluxos ao vivo (Cozinha, Gestão de Mesas e Gestor de Pedidos).</summary>
public static class LiveOrders
{
    /// <summary>Quanto tempo pedidos concluídos e cancelados continuam aparecendo nos fluxos ao vivo.</summary>
    private static readonly TimeSpan FinishedWindow = TimeSpan.FromDays(1);

    /// <summary>
    /// Computed on every read, so the cutoff moves with the clock. A finished order shows while it
    /// is newer than this instant.
    /// </summary>
    public static DateTimeOffset FinishedSince => DateTimeOffset.UtcNow - FinishedWindow;
}
