namespace RalriVan.Shared.Rules;

/// <summary>Quando o fechamento automático do caixa diário deve rodar.</summary>
public static class CashAutoCloseRules
{
    /// <summary>Horário civil do último fechamento esperado — hoje no horário dado (Brasília) ou, se ainda não deu a hora, o de ontem. O horário é dado em Brasília, não na zona do servidor, e convertido de volta para UTC.</summary>
    public static DateTimeOffset LastDue(TimeOnly time, DateTimeOffset now)
    {
        // The Brazil wall-clock time is used so that the "today" boundary falls at local midnight,
        // not UTC.
        var brazil = StoreRules.ToBrazil(now);
        var due = brazil.Date + time.ToTimeSpan();
        // Example: time 23:00 at 10:00 local gives yesterday 23:00; at 23:30 it gives today 23:00.
        if (due > brazil) due = due.AddDays(-1);   // ainda não deu a hora hoje: vale o de ontem
        // Unspecified kind is needed because ConvertTimeToUtc with a source zone rejects
        // Local-kind times.
        return new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(due, DateTimeKind.Unspecified), StoreRules.BrazilTimeZone));
    }
}
