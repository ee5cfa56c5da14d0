/*
 * Helps pause an iFood store and explain why its operations are blocked. PauseDescription builds
 * the text sent with a pause from a reason's display name and an optional note. Blocking finds the
 * non-reopenable operation linked to a pause. Problems and OnlyPaused read an operation's error
 * checks, where a check coded "unavailabilities" marks the pause. Every message goes through Join,
 * which drops blank parts.
 */
namespace RalriVan.Shared.Rules;

using System.ComponentModel.DataAnnotations;
using System.Reflection;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.IFood;

public static class IFoodStoreRules
{
    /// <summary>
    /// Lists every value of the enum, in declaration order.
    /// </summary>
    public static IReadOnlyList<IFoodPauseReason> PauseReasons { get; } = Enum.GetValues<IFoodPauseReason>();

    /// <summary>Código da verificação que acusa a pausa da loja.</summary>
    public const string PauseCheckCode = "unavailabilities";

    public const string DefaultPauseDescription = "Pausa pelo PDV";
    public const string ClosedPauseDescription = "Loja fechada no PDV";
    /// <summary>
    /// Given in seconds.
    /// </summary>
    public const int StatusIntervalSeconds = 30;

    public static string ReasonName(IFoodPauseReason reason)
    {
        // Reads the Display attribute's Name from the enum field, and falls back to the member
        // name when there is no attribute or no Name.
        var field = typeof(IFoodPauseReason).GetField(reason.ToString());
        return field?.GetCustomAttribute<DisplayAttribute>()?.Name ?? reason.ToString();
    }

    /// <summary>Descrição enviada ao iFood: o motivo, com a observação quando houver.</summary>
    public static string PauseDescription(IFoodPauseReason? reason, string? note)
    {
        // With reason R and note " late ", the result is "R name: late". With only the note it is
        // "late", and with neither it is "Pausa pelo PDV".
        var observation = note?.Trim();
        if (reason is { } motive)
            return string.IsNullOrEmpty(observation) ? ReasonName(motive) : $"{ReasonName(motive)}: {observation}";
        return string.IsNullOrEmpty(observation) ? DefaultPauseDescription : observation;
    }

    /// <summary>A operação não reabrível presa à pausa informada.</summary>
    public static IFoodOperationStatusResponse? Blocking(IEnumerable<IFoodOperationStatusResponse> operations, string? pauseId)
        => operations.FirstOrDefault(o => o.Reopenable == false && o.ReopenableId == pauseId);

    /// <summary>
    /// Title, subtitle and description, joined with " · ", or null when all are blank.
    /// </summary>
    public static string? Message(IFoodOperationStatusResponse operation)
        => Join(operation.Title, operation.Subtitle, operation.Description);

    public static string? Message(IFoodStatusCheckResponse check)
        => Join(check.Title, check.Subtitle, check.Description);

    /// <summary>Tudo que impede as operações, no vocabulário da loja.</summary>
    public static string Problems(IFoodOperationStatusResponse operation)
    {
        // Only checks in the Error state count. A check with no message falls back to its code.
        var details = operation.Checks.Where(c => c.State == IFoodStoreState.Error)
            .Select(c => Message(c) ?? c.Code);
        var parts = new List<string?> { Message(operation) };
        parts.AddRange(details);
        // When the operation and its error checks have no text at all, the operation's own name is
        // returned.
        return Join(parts.ToArray()) ?? operation.Operation;
    }

    /// <summary>Verdadeiro quando a loja está pausada, sem outro impedimento.</summary>
    public static bool OnlyPaused(IFoodOperationStatusResponse operation)
    {
        var errors = operation.Checks.Where(c => c.State == IFoodStoreState.Error).ToList();
        // With no errors, this returns false, so a store that is working is not reported as only
        // paused.
        return errors.Count > 0 && errors.All(c => string.Equals(c.Code, PauseCheckCode, StringComparison.OrdinalIgnoreCase));
    }

    private static string? Join(params string?[] parts)
    {
        // Parts are trimmed, and null or whitespace parts are skipped, so ("A ", null, "B")
        // becomes "A · B".
        var text = string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p!.Trim()));
        return text.Length == 0 ? null : text;
    }
}
