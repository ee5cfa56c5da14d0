/*
 * Maps the iFood and 99 Food connection, store and review states to Portuguese labels and CSS
 * class names. The CSS names are ok, warn, bad or neutral. Each method is a pure switch, so
 * unknown values land in a fallback arm instead of failing.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.IFood;

namespace RalriVan.Utilities;

/// <summary>Status e recursos das conexões com iFood (loja) e 99 Food (parceria).</summary>
public static class IntegrationDisplay
{
    public static string IFoodStatus(IFoodConnectionStatus? status) => status switch
    {
        IFoodConnectionStatus.Connected => "Conectado",
        IFoodConnectionStatus.Pending => "Pendente",
        _ => "Desconectado",
    };

    public static string IFoodStatusCss(IFoodConnectionStatus? status) => status switch
    {
        IFoodConnectionStatus.Connected => "ok",
        IFoodConnectionStatus.Pending => "warn",
        _ => "neutral",
    };

    public static string IFoodOperation(string operation) => Shared.Rules.IFoodMerchantDisplay.Operation(operation);

    public static string IFoodStoreState(IFoodStoreState state) => state switch
    {
        Shared.Enums.IFoodStoreState.Ok => "Aberta",
        Shared.Enums.IFoodStoreState.Warning => "Aberta com restrições",
        Shared.Enums.IFoodStoreState.Closed => "Fechada",
        Shared.Enums.IFoodStoreState.Error => "Com problema",
        _ => "Indisponível",
    };

    public static string IFoodStoreStateCss(IFoodStoreState state) => state switch
    {
        Shared.Enums.IFoodStoreState.Ok => "ok",
        Shared.Enums.IFoodStoreState.Error => "bad",
        _ => "warn",
    };

    /// <summary>
    /// Both null and the enum's zero value read as neutral. Any state not named here reads as bad.
    /// </summary>
    public static string Food99StateCss(Food99StoreState? state) => state switch
    {
        null or default(Food99StoreState) => "neutral",
        Food99StoreState.Open => "ok",
        Food99StoreState.Closed or Food99StoreState.Paused => "warn",
        _ => "bad",
    };

    /// <summary>Nota do iFood desenhada em até 5 estrelas.</summary>
    private const int MaxStars = 5;

    public static string ReviewStars(decimal score)
    {
        // Rounds half away from zero and then clamps to 0 to 5. A score of 2.5 shows ★★★☆☆, a
        // negative score shows five empty stars, and 7 shows five filled stars.
        var stars = Math.Clamp((int)Math.Round(score, MidpointRounding.AwayFromZero), 0, MaxStars);
        return new string('★', stars) + new string('☆', MaxStars - stars);
    }

    /// <summary>
    /// Prefers the store's order number over the iFood short id. With neither, it returns an empty
    /// string, so callers can append the result unconditionally.
    /// </summary>
    public static string ReviewOrder(IFoodReviewResponse review) =>
        review.OrderNumber is { } number ? $" · pedido #{number}"
        : review.OrderShortId is { } shortId ? $" · iFood #{shortId}"
        : "";

    /// <summary>
    /// The class is warn while IFoodReviewRules.CanAnswer, evaluated at the current UTC time,
    /// allows a reply.
    /// </summary>
    public static string ReviewStatusCss(IFoodReviewResponse review) =>
        Shared.Rules.IFoodReviewRules.CanAnswer(review, DateTimeOffset.UtcNow) ? "warn" : "neutral";
}
