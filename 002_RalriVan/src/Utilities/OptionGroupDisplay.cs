using RalriVan.Shared.Models.SideDish;

namespace RalriVan.Utilities;

/// <summary>
/// Funções puras para exibir as regras de um Complemento (grupo) ao cliente no
/// sheet.
/// </summary>
public static class OptionGroupDisplay
{
    /// <summary>Ex.: "Opcional", "Obrigatório · 1", "Obrigatório · 1 a 2" (+ " · repete").</summary>
    public static string SelectionText(SideDishResponse group)
    {
        // The repeat flag only appends a suffix, e.g. "Obrigatório · 1 a 2 · repete".
        return Limits(group) + (group.RepeatOptions ? " · repete" : "");
    }

    private static string Limits(SideDishResponse group)
    {
        var min = group.MinSelection;
        var max = group.MaxSelection;
        if (min >= 1)
        {
            // Max zero means no upper limit, so a minimum with no maximum reads as "N ou mais".
            if (min == 1 && max == 1) return "Obrigatório · 1";
            if (max == 0) return $"Obrigatório · {min} ou mais";
            return $"Obrigatório · {min} a {max}";
        }
        // With min zero, max zero reads "Opcional"; e.g. max 3 gives "Opcional · até 3".
        return max == 0 ? "Opcional" : $"Opcional · até {max}";
    }
}
