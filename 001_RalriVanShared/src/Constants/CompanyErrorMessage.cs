namespace RalriVan.Shared.Constants;

/// <summary>
/// Portuguese messages for company data, for checking opening hours, and for a blocked company.
/// </summary>
public static class CompanyErrorMessage
{
    public const string CompanyNotFound = "Informações da empresa não encontradas";
    public const string InvalidOpeningDay = "Dia da semana inválido no horário de funcionamento.";
    /// <summary>
    /// The opening-hours rules as worded allow at most 3 shifts per day, with valid times and no
    /// overlap between shifts on the same day.
    /// </summary>
    public const string TooManyShifts = "Cada dia aceita no máximo 3 turnos.";
    public const string InvalidShiftTime = "Horário de turno inválido.";
    public const string OverlappingShifts = "Os turnos do mesmo dia não podem se sobrepor.";

    /// <summary>
    /// One blocking text is for a disabled company and one for an overdue monthly fee; the overdue
    /// text promises release once payment is confirmed.
    /// </summary>
    public const string CompanyDisabledMessage =
        "Esta empresa está desativada. Entre em contato com o suporte para regularizar e voltar a usar o sistema.";

    public const string PaymentOverdueMessage =
        "O sistema está bloqueado por mensalidade em atraso. Assim que o pagamento for confirmado, ele é liberado automaticamente.";
}
