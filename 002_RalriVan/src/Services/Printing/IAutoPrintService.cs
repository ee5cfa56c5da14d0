using RalriVan.Shared.Models.Order;

namespace RalriVan.Services.Printing;

/// <summary>
/// Imprime automaticamente os pedidos na impressora cadastrada, sem o operador.
/// </summary>
public interface IAutoPrintService
{
    /// <summary>Abre a conexão em segundo plano.</summary>
    Task EnsureStartedAsync();

    /// <summary>Fecha a conexão.</summary>
    void Stop();

    /// <summary>
    /// Imprime o cupom do pedido enfileirado offline na impressora automática.
    /// </summary>
    Task<string> PrintOfflineAsync(OrderResponse order);
}
