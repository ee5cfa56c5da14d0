using System.Threading.Tasks;

namespace RalriVan.Services.Menu;

/// <summary>
/// Gera o link público do cardápio, para abrir ou compartilhar.
/// </summary>
public interface IMenuLinkService
{
    /// <summary>
    /// Public menu address used by the open and share actions.
    /// </summary>
    string Url { get; }

    /// <summary>Abre o cardápio no navegador do sistema.</summary>
    Task OpenAsync();

    /// <summary>Abre as opções de compartilhamento com o link do cardápio.</summary>
    Task ShareAsync();

    /// <summary>Compartilha um cupom.</summary>
    Task ShareCouponAsync(string? code, string? description);

    /// <summary>
    /// Avisa a página do cardápio de que houve mudança.
    /// </summary>
    void NotifyUpdated(string message);
}
