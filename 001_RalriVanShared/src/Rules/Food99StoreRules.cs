namespace RalriVan.Shared.Rules;

using RalriVan.Shared.Enums;

/// <summary>Nomes mostrados na tela da loja da 99Food: estado, pausa e aceite de pedidos.</summary>
public static class Food99StoreRules
{
    /// <summary>
    /// Unlike the three methods below, an unknown state shows "Indeterminado" instead of the enum's
    /// own name.
    /// </summary>
    public static string StateName(Food99StoreState state) => state switch
    {
        Food99StoreState.Open => "Aberta",
        Food99StoreState.Paused => "Pausada",
        Food99StoreState.Closed => "Fechada",
        Food99StoreState.Disconnected => "Desconectada",
        Food99StoreState.ClosedForDay => "Fechada pelo expediente",
        Food99StoreState.Blocked => "Bloqueada",
        Food99StoreState.ClosedBySystem => "Fechada pelo sistema",
        _ => "Indeterminado"
    };

    /// <summary>
    /// A value without a label shows its enum name, or its number if it is not a defined member.
    /// </summary>
    public static string PauseTimeName(Food99PauseTime time) => time switch
    {
        Food99PauseTime.TenMinutes => "10 minutos",
        Food99PauseTime.TwentyMinutes => "20 minutos",
        Food99PauseTime.ThirtyMinutes => "30 minutos",
        Food99PauseTime.EndOfDay => "Até o fim do dia",
        _ => time.ToString()
    };

    public static string PauseReasonName(Food99PauseReason reason) => reason switch
    {
        Food99PauseReason.EquipmentFailure => "Falha de equipamento",
        Food99PauseReason.StaffAbsence => "Falta de funcionários",
        Food99PauseReason.MissingIngredients => "Falta de insumos",
        Food99PauseReason.ClosingTime => "Fechando mais cedo",
        Food99PauseReason.DineInRush => "Pico de vendas no balcão",
        Food99PauseReason.Other => "Outros",
        _ => reason.ToString()
    };

    /// <summary>
    /// Only the two named methods get a Portuguese label; any other value shows its enum name.
    /// </summary>
    public static string ConfirmMethodName(Food99ConfirmMethod method) => method switch
    {
        Food99ConfirmMethod.AppAndApi => "Pelo app e pela API",
        Food99ConfirmMethod.ApiOnly => "Só pela API",
        _ => method.ToString()
    };
}
