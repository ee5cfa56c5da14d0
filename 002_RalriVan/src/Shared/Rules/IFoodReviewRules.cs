/*
 * Decides from a review's visibility, status, creation time and replies whether the store may
 * answer it or edit its answer, and maps status and visibility codes to Portuguese labels. All
 * string comparisons ignore case, and reply ordering treats a missing timestamp as the earliest.
 */
using RalriVan.Shared.Models.IFood;

namespace RalriVan.Shared.Rules;

/// <summary>
/// Business decisions for iFood reviews, customer replies, and store answers.
/// </summary>
public static class IFoodReviewRules
{
    /// <summary>
    /// Answers are allowed up to three days after creation; the page flags trimmed answer lengths
    /// outside 10 to 300.
    /// </summary>
    public const int AnswerDeadlineDays = 3;
    public const int AnswerMinLength = 10;
    public const int AnswerMaxLength = 300;
    private const string PublicVisibility = "PUBLIC";
    private const string ValidReview = "VALID";
    private const string Customer = "CUSTOMER";
    private const string Merchant = "MERCHANT";

    /// <summary>
    /// Returns the newest reply that is not from the store; any other sender counts, including a
    /// null From, not only CUSTOMER.
    /// </summary>
    public static IFoodReviewReplyResponse? LatestCustomerReply(IFoodReviewResponse review)
    {
        return review.Replies
            .Where(reply => !IsMerchantReply(reply))
            .OrderByDescending(reply => reply.CreatedAt ?? DateTimeOffset.MinValue)
            .FirstOrDefault();
    }

    /// <summary>
    /// A null CreatedAt sorts as MinValue, so a dated store reply wins over an undated one.
    /// </summary>
    public static IFoodReviewReplyResponse? StoreReply(IFoodReviewResponse review)
    {
        return review.Replies
            .Where(IsMerchantReply)
            .OrderByDescending(reply => reply.CreatedAt ?? DateTimeOffset.MinValue)
            .FirstOrDefault();
    }

    /// <summary>
    /// Keeps the review's offset: a review created at 10:00 on day D has its deadline at 10:00 on
    /// day D+3.
    /// </summary>
    public static DateTimeOffset AnswerDeadline(IFoodReviewResponse review)
    {
        return review.CreatedAt
            .AddDays(AnswerDeadlineDays);
    }

    /// <summary>
    /// All four conditions must hold: the review is public, it is valid in either status form, now
    /// is at or before the deadline (inclusive), and there is no store reply yet.
    /// </summary>
    public static bool CanAnswer(IFoodReviewResponse review, DateTimeOffset now)
    {
        return string.Equals(review.Visibility, PublicVisibility, StringComparison.OrdinalIgnoreCase)
            && (string.Equals(review.Status, ValidReview, StringComparison.OrdinalIgnoreCase)
                || string.Equals(review.Status, "EVALUATION.STATUS." + ValidReview, StringComparison.OrdinalIgnoreCase))
            && now <= AnswerDeadline(review)
            && StoreReply(review) is null;
    }

    /// <summary>
    /// Editing needs only an existing store reply and a deadline that has not passed; visibility
    /// and status are not checked.
    /// </summary>
    public static bool CanEdit(IFoodReviewResponse review, DateTimeOffset now)
    {
        return now <= AnswerDeadline(review) && StoreReply(review) is not null;
    }

    public static string StatusName(string? status)
    {
        // Null or any other code falls to the pending label.
        return (status ?? "").ToUpperInvariant() switch
        {
            "EVALUATION.STATUS.VALID" or "VALID" => "Válida",
            "EVALUATION.STATUS.NON_VALID" or "NON_VALID" => "Não válida",
            _ => "Pendente de análise"
        };
    }

    public static string VisibilityName(string? visibility)
    {
        // Null or any unknown value falls to Não informada.
        return (visibility ?? "").ToUpperInvariant() switch
        {
            "PUBLIC" => "Pública",
            "REGULAR" => "Comum",
            "INTERNAL" => "Interna",
            _ => "Não informada"
        };
    }

    /// <summary>
    /// A null reply or a null From is never treated as a store reply.
    /// </summary>
    private static bool IsMerchantReply(IFoodReviewReplyResponse? reply)
    {
        return string.Equals(reply?.From, Merchant, StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsCustomerReply(IFoodReviewReplyResponse? reply)
    {
        return string.Equals(reply?.From, Customer, StringComparison.OrdinalIgnoreCase);
    }
}
