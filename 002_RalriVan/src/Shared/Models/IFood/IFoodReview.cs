/*
 * Data shapes exchanged with the review service: a score summary, single reviews with their
 * questions and replies, a page of reviews, the list filter, and an action body that carries text.
 */
namespace RalriVan.Shared.Models.IFood;

public class IFoodReviewSummaryResponse
{
    /// <summary>
    /// Nullable; the page shows a dash when it is missing.
    /// </summary>
    public decimal? Score { get; set; }
    public int TotalReviewsCount { get; set; }
    public int ValidReviewsCount { get; set; }
}

public class IFoodReviewResponse
{
    public string Id { get; set; } = string.Empty;
    public int Score { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public string? Version { get; set; }
    public string? OrderId { get; set; }
    public int? OrderNumber { get; set; }
    public string? CustomerName { get; set; }
    public string? Comment { get; set; }
    /// <summary>
    /// Visibility and Status are free strings that the rules compare without regard to case; a
    /// status is accepted both plain and with the EVALUATION.STATUS. prefix.
    /// </summary>
    public string Visibility { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public List<IFoodReviewQuestionResponse> Questions { get; set; } = [];
    public List<IFoodReviewReplyResponse> Replies { get; set; } = [];
}

public class IFoodReviewQuestionResponse
{
    public string? Type { get; set; }
    public string? Title { get; set; }
    public List<string> Answers { get; set; } = [];
}

public class IFoodReviewReplyResponse
{
    public string? Id { get; set; }
    /// <summary>
    /// A From of MERCHANT, in any case, marks a store reply; anything else is treated as the
    /// customer's.
    /// </summary>
    public string? From { get; set; }
    public string? Text { get; set; }
    public DateTimeOffset? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

public class IFoodReviewPageResponse
{
    /// <summary>
    /// Shared by the response and the filter, so both default to 20 per page.
    /// </summary>
    public const int DefaultPageSize = 20;

    public List<IFoodReviewResponse> Reviews { get; set; } = [];
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = DefaultPageSize;
    public int Total { get; set; }
    /// <summary>
    /// The service can send 0 here; the page then shows no pager and the text "de 1".
    /// </summary>
    public int PageCount { get; set; }
}

public class IFoodReviewFilterRequest
{
    /// <summary>
    /// Leaves Page at 1 and PageSize at the default, with both dates null.
    /// </summary>
    public IFoodReviewFilterRequest()
    {
    }

    public IFoodReviewFilterRequest(int page, int pageSize, DateTimeOffset? since, DateTimeOffset? before)
    {
        Page = page;
        PageSize = pageSize;
        Since = since;
        Before = before;
    }

    public DateTimeOffset? Before { get; set; }
    public DateTimeOffset? Since { get; set; }
    public DateTime? Updated { get; set; }
    public string? OrderId { get; set; }
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = IFoodReviewPageResponse.DefaultPageSize;
}

public class IFoodReviewActionRequest
{
    public string? Text { get; set; }
    public int? StaringId { get; set; }
}
