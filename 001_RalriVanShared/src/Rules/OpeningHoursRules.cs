using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.IFood;

namespace RalriVan.Shared.Rules;

/// <summary>
/// Horário de funcionamento: até três turnos por dia, podendo um turno começar num dia e terminar no
/// seguinte. A semana é conhecida de ponta a ponta (domingo também). Compartilhado entre o site e o
/// aplicativo, de modo que os dois leem e gravam exatamente o mesmo horário.
/// </summary>
public static class OpeningHoursRules
{
    /// <summary>Semana inteira, segunda primeiro: a ordem em que os dias aparecem na edição e no resumo.</summary>
    public static IReadOnlyList<DayOfWeek> Week { get; } =
        [DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
         DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday];

    /// <summary>
    /// Validate enforces this limit per weekday.
    /// </summary>
    public const int MaxShiftsPerDay = 3;

    /// <summary>Margem somada ao fechamento ao calcular a próxima virada.</summary>
    private static readonly TimeSpan ClosingMargin = TimeSpan.FromSeconds(1);

    /// <summary>
    /// 24 × 60. It is also the duration of an all-day shift.
    /// </summary>
    public const int MinutesPerDay = 1440;

    /// <summary>Último instante do dia usado no iFood: um turno que chegue até a meia-noite é enviado
    /// encerrando às <c>23:59</c>.</summary>
    public const int LastIFoodMinute = 1439;

    public static string DayName(DayOfWeek day) => day switch
    {
        DayOfWeek.Monday => "Segunda",
        DayOfWeek.Tuesday => "Terça",
        DayOfWeek.Wednesday => "Quarta",
        DayOfWeek.Thursday => "Quinta",
        DayOfWeek.Friday => "Sexta",
        DayOfWeek.Saturday => "Sábado",
        _ => "Domingo",
    };

    /// <summary>Somente o início do nome do dia, para os cabeçalhos que pedem uma palavra por dia.</summary>
    public static string DayShortName(DayOfWeek day) => DayName(day)[..3];

    /// <summary>Minutos que um turno ocupa no dia.</summary>
    public static int DurationMinutes(OpeningShiftResponse shift)
    {
        // Start equal to End means 24 hours, not zero, so it must be checked before subtracting.
        if (AllDay(shift))
        {
            return MinutesPerDay;
        }

        var minutes = (int)(shift.End - shift.Start).TotalMinutes;
        // Example: 18:30 to 01:00 gives -1050 minutes, and 1440 - 1050 = 390.
        return minutes > 0 ? minutes : MinutesPerDay + minutes;
    }

    /// <summary>Turno que começa e termina no mesmo horário, que significa 24 horas.</summary>
    public static bool AllDay(OpeningShiftResponse shift) => shift.Start == shift.End;

    /// <summary>Turno que começa num dia e termina no seguinte (ex.: 18:30 até 01:00).</summary>
    public static bool CrossesMidnight(OpeningShiftResponse shift) => shift.End < shift.Start;

    /// <summary>Se algum turno cobre o momento informado. <paramref name="brazilNow"/> é a data e hora
    /// em Brasília: o dia anterior e as viradas de semana dependem dela.</summary>
    public static bool IsOpenAt(IEnumerable<OpeningShiftResponse> shifts, DateTime brazilNow)
    {
        // Comparisons use time of day only, so brazilNow must already be Brasília time.
        var now = brazilNow.TimeOfDay;
        var today = brazilNow.DayOfWeek;
        var yesterday = brazilNow.AddDays(-1).DayOfWeek;

        // Today's shift counts if it has started (a cross-midnight shift runs to the end of the
        // day). Yesterday's cross-midnight shift counts until its End. Both ends are inclusive.
        return shifts.Any(shift =>
            (shift.Day == today && (AllDay(shift)
                || (CrossesMidnight(shift) ? now >= shift.Start : now >= shift.Start && now <= shift.End)))
            || (shift.Day == yesterday && CrossesMidnight(shift) && now <= shift.End));
    }

    /// <summary>Próxima virada de abre/fecha de toda a semana (incluindo da semana seguinte, para a
    /// transição de domingo para segunda), para a mensagem "Volta a abrir/fechar em …". <c>null</c>
    /// quando não há virada alguma.</summary>
    public static DateTime? NextChange(IEnumerable<OpeningShiftResponse> shifts, DateTime brazilNow)
    {
        // The range covers yesterday through seven days ahead. Yesterday catches a cross-midnight
        // close that lands today, and the extra days reach the following week. All-day shifts
        // produce no turnover point.
        var boundaries = shifts.Where(s => !AllDay(s)).SelectMany(shift => Enumerable.Range(-1, 9)
            .Select(offset => brazilNow.Date.AddDays(offset))
            .Where(day => day.DayOfWeek == shift.Day)
            .SelectMany(day => new[] { day + shift.Start, day.AddDays(CrossesMidnight(shift) ? 1 : 0) + shift.End + ClosingMargin }));

        // Only moments strictly after now count. The earliest one wins, and an empty set gives
        // null.
        return boundaries.Where(moment => moment > brazilNow).Order().Cast<DateTime?>().FirstOrDefault();
    }

    /// <summary>Se há algum turno naquele dia da semana.</summary>
    public static bool OpensOn(IEnumerable<OpeningShiftResponse> shifts, DayOfWeek day)
        => shifts.Any(shift => shift.Day == day);

    /// <summary>O turno como aparece na tela, no formato de 24 horas: <c>11:00 às 15:00</c>.</summary>
    public static string ShiftText(OpeningShiftResponse shift)
        => AllDay(shift) ? "24 horas" : $@"{shift.Start:hh\:mm} às {shift.End:hh\:mm}";

    /// <summary>O horário de um dia: turnos em sequência separados por "e" (ex.: 11:00 às 15:00 e
    /// 18:30 às 00:00).</summary>
    public static string DayText(IEnumerable<OpeningShiftResponse> shifts, DayOfWeek day)
        => string.Join(" e ", shifts.Where(s => s.Day == day).OrderBy(s => s.Start).Select(ShiftText));

    /// <summary>Resumo compacto do horário: dias seguidos com o mesmo horário, um por linha, como
    /// aparece na confirmação do cadastro e no formulário.</summary>
    public static IReadOnlyList<string> Summary(IEnumerable<OpeningShiftResponse> shifts)
    {
        var list = shifts.ToList();
        var lines = new List<string>();
        // -1 means no group is open. Flush does nothing while groupText is null.
        var groupStart = -1;
        string? groupText = null;

        void Flush(int endIndex)
        {
            if (groupText is null)
            {
                return;
            }

            var heading = DayShortName(Week[groupStart]);
            // Only a run that spans Monday through Sunday reads as "every day". Example: Monday to
            // Friday with the same hours gives "Seg a Sex".
            var label = groupStart == 0 && endIndex == Week.Count - 1
                ? "Todos os dias"
                : endIndex == groupStart ? heading : $"{heading} a {DayShortName(Week[endIndex])}";
            lines.Add($"{label} · {groupText}");
        }

        for (var i = 0; i < Week.Count; i++)
        {
            var text = OpensOn(list, Week[i]) ? DayText(list, Week[i]) : null;
            // A closed day (null) always closes the current group, so closed days never appear or
            // merge.
            if (text != groupText || text is null)
            {
                Flush(i - 1);
                groupStart = i;
                groupText = text;
            }
        }

        // Flushes the final group, which may end on Sunday.
        Flush(Week.Count - 1);
        return lines;
    }

    /// <summary>Lista de turnos como o iFood os guarda: cada turno funciona só no dia em que começa e
    /// não pode encostar na virada da meia-noite, então um turno que a atravessa é repartido — a noite
    /// termina às <c>23:59</c> do dia em que começa e a madrugada começa às <c>00:00</c> do dia seguinte.</summary>
    public static List<IFoodShiftResponse> ToIFood(IEnumerable<OpeningShiftResponse> shifts)
    {
        var parts = new List<IFoodShiftResponse>();
        foreach (var shift in shifts)
        {
            // Truncates to whole minutes. Seconds are dropped.
            var start = (int)shift.Start.TotalMinutes;
            var end = (int)shift.End.TotalMinutes;

            if (AllDay(shift))
            {
                // A 24-hour shift becomes 00:00 plus 1439 minutes, ending at 23:59.
                parts.Add(new IFoodShiftResponse(shift.Day, TimeSpan.Zero, LastIFoodMinute));
            }
            else if (!CrossesMidnight(shift))
            {
                parts.Add(new IFoodShiftResponse(shift.Day, shift.Start, end - start));
            }
            else
            {
                // Example: 18:30 to 01:00 gives 18:30 plus 329 minutes on the start day, then
                // 00:00 plus 60 minutes on the next day. A part of zero length is skipped.
                if (LastIFoodMinute > start)
                {
                    parts.Add(new IFoodShiftResponse(shift.Day, shift.Start, LastIFoodMinute - start));
                }
                if (end > 0)
                {
                    parts.Add(new IFoodShiftResponse(NextDay(shift.Day), TimeSpan.Zero, end));
                }
            }
        }
        // Sorted with Monday first, then by start time, matching Week.
        return parts.OrderBy(s => Week.ToList().IndexOf(s.Day)).ThenBy(s => s.Start).ToList();
    }

    /// <summary>
    /// Wraps Saturday (6) around to Sunday (0).
    /// </summary>
    public static DayOfWeek NextDay(DayOfWeek day) => (DayOfWeek)(((int)day + 1) % 7);

    /// <summary>Valida os turnos do formulário: até <see cref="MaxShiftsPerDay"/> por dia, sem
    /// sobreposição (um turno de 24 horas não fica ao lado de outro). Devolve a mensagem do primeiro
    /// problema ou <c>null</c> quando está tudo certo.</summary>
    public static string? Validate(IReadOnlyCollection<OpeningShiftRequest> shifts)
    {
        foreach (var group in shifts.GroupBy(s => s.Day))
        {
            // Checked before the other rules, so an out-of-range day stops validation right away.
            if (!Enum.IsDefined(group.Key))
            {
                return "Dia da semana inválido no horário de funcionamento.";
            }
            if (group.Count() > MaxShiftsPerDay)
            {
                return $"Cada dia aceita no máximo {MaxShiftsPerDay} turnos.";
            }
            // Both ends must fall in [00:00, 24:00). A full day is written as equal start and end.
            if (group.Any(s => s.Start < TimeSpan.Zero || s.Start >= TimeSpan.FromDays(1) ||
                s.End < TimeSpan.Zero || s.End >= TimeSpan.FromDays(1)))
            {
                return "Horário de turno inválido.";
            }

            var ordered = group.Select(s => new OpeningShiftResponse(s.Day, s.Start, s.End))
                .OrderBy(s => s.Start).ToList();
            // A 24-hour shift fills the whole day, so no other shift can share that day.
            if (ordered.Count > 1 && ordered.Any(AllDay))
            {
                return "Os turnos do mesmo dia não podem se sobrepor.";
            }
            for (var i = 1; i < ordered.Count; i++)
            {
                // Shifts are sorted by start, so only a shift that crosses midnight can sit last.
                // Touching ends count as an overlap.
                if (CrossesMidnight(ordered[i - 1]) || ordered[i].Start <= ordered[i - 1].End)
                {
                    return "Os turnos do mesmo dia não podem se sobrepor.";
                }
            }
        }

        // Repartidos como no iFood, os turnos também não podem se sobrepor: a madrugada de um turno
        // entra no dia seguinte e é julgada junto com os turnos dele.
        var parts = ToIFood(shifts.Select(s => new OpeningShiftResponse(s.Day, s.Start, s.End)))
            .GroupBy(p => p.Day);
        foreach (var group in parts)
        {
            var ordered = group.OrderBy(p => p.Start).ToList();
            for (var i = 1; i < ordered.Count; i++)
            {
                // After splitting, the early-morning part of a shift is checked against the shifts
                // of the next day. Here touching ends are allowed.
                if (ordered[i].Start.TotalMinutes < ordered[i - 1].Start.TotalMinutes + ordered[i - 1].DurationMinutes)
                {
                    return "Os turnos do mesmo dia não podem se sobrepor.";
                }
            }
        }

        return null;
    }
}
