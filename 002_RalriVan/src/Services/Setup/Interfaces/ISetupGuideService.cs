namespace RalriVan.Services.Setup.Interfaces;

/// <summary>Passos do checklist do guia de primeiro sucesso.</summary>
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
    ShareMenu
}

/// <summary>
/// Done is computed on each request and is not persisted, apart from ShareMenu.
/// </summary>
public sealed record SetupStep(SetupStepKind Kind, bool Done);

/// <summary>
/// Checklist do painel do dono: deriva cada passo do estado real do servidor ativo.
/// </summary>
public interface ISetupGuideService
{
    /// <summary>
    /// One step per SetupStepKind, in enum order. Checks each step again on every call, so the
    /// result follows the current state of the store.
    /// </summary>
    Task<IReadOnlyList<SetupStep>> GetStepsAsync();

    /// <summary>Marca o cardápio como compartilhado (chave por servidor ativo).</summary>
    void MarkShared();

    /// <summary>
    /// Stored locally per active server, so switching servers can show the guide again.
    /// </summary>
    bool Dismissed { get; }

    /// <summary>
    /// Hides the guide; Dismissed then reads true.
    /// </summary>
    void Dismiss();

    /// <summary>Disparado ao concluir/dispensar.</summary>
    event Action? Changed;
}
