using Microsoft.AspNetCore.Components;

namespace RalriVan.Components.Shared;

/// <summary>
/// Barra de salvar/descartar. Aparece apenas enquanto a tela está em modo
/// de edição.
/// </summary>
public partial class SaveBar
{
    /// <summary>Mostrar a barra (tela em modo de edição).</summary>
    [Parameter]
    public bool Visible { get; set; }

    /// <summary>Há um salvamento em andamento (desabilita as ações).</summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>
    /// Both buttons are disabled while Busy, so repeated clicks during a save are ignored.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback OnSave { get; set; }

    /// <summary>
    /// The bar never hides itself; the parent clears Visible after discarding.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback OnDiscard { get; set; }
}
