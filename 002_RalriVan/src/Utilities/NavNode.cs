namespace RalriVan.Utilities;

/// <summary>
/// Uma entrada do menu lateral: grupo (rota "grp-", com filhos) ou item (rota do app ou ação).
/// </summary>
public class NavNode
{
    public string Route { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    public string? Icon { get; init; }

    /// <summary>Grupo aberto no menu; o clique no cabeçalho alterna.</summary>
    public bool Expanded { get; set; }

    /// <summary>Também fica ativo nas sub-rotas (Route + "/...").</summary>
    public bool MatchPrefix { get; init; }

    public List<NavNode>? Children { get; init; }

    /// <summary>
    /// Papéis que veem o grupo fora do menu do administrador; vazio, só o administrador o vê.
    /// </summary>
    public IReadOnlyList<string> Roles { get; init; } = [];
}
