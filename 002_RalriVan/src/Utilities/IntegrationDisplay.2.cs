using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Rules;

namespace RalriVan.Utilities;

/// <summary>
/// Presentation formatting for iFood integration data.
/// Labels the platform uses verbatim stay raw; only UI decisions are translated.
/// </summary>
public static class IntegrationDisplay
{
    /// <summary>
    /// Unknown codes are returned unchanged rather than hidden.
    /// </summary>
    public static string ReviewState(string code) => code.ToUpperInvariant() switch
    {
        "RUNNING" => "Executando",
        "SUCCESS" => "Com sucesso",
        "FAILED" => "Com erro",
        "NOT_EXECUTED" => "Não executado",
        _ => code
    };

    /// <summary>
    /// A non-valid status takes precedence over whether the review was answered. Otherwise the
    /// class is "ok" when a store reply exists and "neutral" when none does.
    /// </summary>
    public static string ReviewStatusCss(IFoodReviewResponse review)
    {
        var status = (review.Status ?? "").ToUpperInvariant();
        if (status is "EVALUATION.STATUS.NON_VALID" or "NON_VALID")
        {
            return "warn";
        }

        return IFoodReviewRules.StoreReply(review) is null ? "neutral" : "ok";
    }

    /// <summary>
    /// OrderId takes precedence over OrderNumber. The leading separator lets callers append the
    /// result directly after the date. Returns an empty string when neither is set.
    /// </summary>
    public static string ReviewOrder(IFoodReviewResponse review)
    {
        if (!string.IsNullOrWhiteSpace(review.OrderId))
        {
            return $" · Pedido {review.OrderId}";
        }

        return review.OrderNumber is null ? "" : $" · Pedido {review.OrderNumber}";
    }

    /// <summary>
    /// Score 3 gives three filled stars and two empty ones. A score of zero or less shows "-".
    /// </summary>
    public static string ReviewStars(int score)
        => score > 0 ? new string('★', score) + new string('☆', 5 - score) : "-";
}
