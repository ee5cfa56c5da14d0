using RalriVan.Models;

namespace RalriVan.Services.Setup.Interfaces;

/// <summary>
/// Os passos do guia de configuração.
/// </summary>
public enum SetupStepKind
{
    /// <summary>
    /// The order here is the order the guide shows the steps in.
    /// </summary>
    StoreData,
    OpeningHours,
    Menu,
    Delivery,
    Branding,
    ShareMenu,
}

/// <summary>
/// Avaliação da configuração da loja: quais passos já estão prontos e quais faltam.
/// </summary>
public interface ISetupGuideService
{
    /// <summary>O operador ocultou o guia.</summary>
    bool Dismissed { get; }

    /// <summary>Disparado quando o estado do guia muda.</summary>
    event Action? Changed;

    /// <summary>
    /// Checks each step again on every call, so the result follows the current state of the store.
    /// </summary>
    Task<IReadOnlyList<SetupStep>> GetStepsAsync();

    /// <summary>Marca o cardápio como compartilhado.</summary>
    void MarkShared();

    /// <summary>
    /// Hides the guide; Dismissed then reads true.
    /// </summary>
    void Dismiss();
}
