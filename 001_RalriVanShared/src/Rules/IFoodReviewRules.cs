/*
 * Holds the iFood review rules shared by app and API: the status and origin codes, reply length
 * limits, and the time windows for answering and editing. CanAnswer uses the window from review
 * creation, and CanEdit uses the window from the newest merchant reply found by StoreReply.
 * VisibilityName and StatusName translate codes for display.
 */
namespace RalriVan.Shared.Rules;

using RalriVan.Shared.Models.IFood;

/// <summary>Regras das avaliações do iFood, no Shared para app e API concordarem.</summary>
public static class IFoodReviewRules
{
    /// <summary>
    /// Review status and origin codes are compared without regard to case everywhere in this class.
    /// </summary>
    public const string NotReplied = "NOT_REPLIED";
    public const string Replied = "REPLIED";
    public const string Published = "PUBLISHED";
    public const string FromMerchant = "MERCHANT";
    public const string PrivateVisibility = "PRIVATE";
    public const string PolicyUrl = "https://portal.ifood.com.br/evaluation-policies";
    /// <summary>
    /// Reply length bounds in characters. Nothing in this class enforces them.
    /// </summary>
    public const int AnswerMinLength = 10;
    public const int AnswerMaxLength = 300;

    /// <summary>
    /// O prazo de resposta é de 5 dias corridos a partir da criação da avaliação.
    /// </summary>
    public static readonly TimeSpan AnswerWindow = TimeSpan.FromDays(5);
    /// <summary>
    /// Measured from the newest merchant reply, not from the review.
    /// </summary>
    public static readonly TimeSpan EditWindow = TimeSpan.FromMinutes(10);

    public static DateTimeOffset AnswerDeadline(IFoodReviewResponse review) => review.CreatedAt + AnswerWindow;

    /// <summary>A resposta da própria loja, se houver. Nunca a do cliente.</summary>
    public static IFoodReviewReplyResponse? StoreReply(IFoodReviewResponse review)
        => review.Replies.Where(r => string.Equals(r.From, FromMerchant, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(r => r.CreatedAt).FirstOrDefault();

    /// <summary>
    /// The deadline is exclusive: exactly five days after creation, answering is already refused.
    /// </summary>
    public static bool CanAnswer(IFoodReviewResponse review, DateTimeOffset now)
        => string.Equals(review.Status, NotReplied, StringComparison.OrdinalIgnoreCase) && now < AnswerDeadline(review);

    /// <summary>
    /// Editing needs status "REPLIED" and a merchant reply, and must come within ten minutes of
    /// that reply. A reply created at 14:00 can be edited until just before 14:10.
    /// </summary>
    public static bool CanEdit(IFoodReviewResponse review, DateTimeOffset now)
        => string.Equals(review.Status, Replied, StringComparison.OrdinalIgnoreCase)
           && StoreReply(review) is { CreatedAt: var answered }
           && now < answered + EditWindow;

    public static string VisibilityName(string? visibility) => visibility?.ToUpperInvariant() switch
    {
        "PUBLIC" => "Pública",
        PrivateVisibility => "Privada",
        _ => visibility ?? ""
    };

    /// <summary>
    /// Unknown codes pass through unchanged, and null becomes an empty string.
    /// </summary>
    public static string StatusName(string? status) => status?.ToUpperInvariant() switch
    {
        "CREATED" => "Em análise",
        NotReplied => "Aguardando resposta",
        Replied => "Respondida",
        Published => "Publicada",
        "DISCARDED" => "Descartada",
        "INVALID" => "Inválida",
        _ => status ?? ""
    };
}
