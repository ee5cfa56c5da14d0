using Microsoft.AspNetCore.Components;

namespace RalriVan.Components.Shared;

/// <summary>
/// Seção reutilizável: cabeçalho opcional (título, subtítulo e ações) e
/// corpo. Sem título (<see cref="Title"/> em branco) nem ações, renderiza
/// só o corpo.
/// </summary>
public partial class SectionPanel
{
    /// <summary>
    /// A blank or whitespace title is not shown; with no actions either, the whole header is
    /// omitted.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Shown only when the header renders, which needs a title or actions.
    /// </summary>
    [Parameter]
    public string? Subtitle { get; set; }

    /// <summary>Ações à direita do cabeçalho (ex.: "Trocar foto", zoom...).</summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }
}
