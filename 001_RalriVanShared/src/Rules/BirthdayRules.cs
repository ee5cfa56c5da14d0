using System.Globalization;

namespace RalriVan.Shared.Rules;

/// <summary>Aniversário do cliente: só dia e mês (sem ano), dentro de um mês com tantos dias.</summary>
public static class BirthdayRules
{
    // Ano bissexto: 29/02 é uma data válida. O aniversário não tem ano, então não pertence a nenhum deles.
    const int LeapYear = 2000;

    /// <summary>Meses numerados (1–12).</summary>
    public static IReadOnlyList<int> Months { get; } = Enumerable.Range(1, 12).ToList();

    /// <summary>
    /// Both values must be present or both absent; only one of them set is invalid.
    /// </summary>
    public static bool IsValid(int? day, int? month)
    {
        if (day is null && month is null) return true;   // nenhum dos dois
        // The leap year accepts 29/02; DaysInMonth is reached only after the month is known to be
        // in 1–12.
        return day is >= 1 && month is >= 1 and <= 12
               && day <= DateTime.DaysInMonth(LeapYear, month!.Value);
    }

    /// <summary>Dias válidos do mês escolhido — todos os 31 enquanto nenhum foi escolhido.</summary>
    public static IReadOnlyList<int> Days(int? month) =>
        Enumerable.Range(1, month is >= 1 and <= 12 ? DateTime.DaysInMonth(LeapYear, month.Value) : 31).ToList();

    /// <summary>Mês por extenso ("Janeiro"…) — <c>int → nome</c>.</summary>
    public static string MonthName(int month) =>
        BrazilCulture.Value.TextInfo.ToTitleCase(BrazilCulture.Value.DateTimeFormat.GetMonthName(month));

    /// <summary>Forma curta ("25/12").</summary>
    public static string? Label(int? day, int? month) =>
        day is { } d && month is { } m ? $"{d:00}/{m:00}" : null;
}
