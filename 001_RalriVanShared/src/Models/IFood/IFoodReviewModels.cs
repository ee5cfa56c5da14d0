namespace RalriVan.Shared.Models.IFood;

// ═══════════════════════════════════════════════════════════════════
// Responses
// ═══════════════════════════════════════════════════════════════════

/// <summary>Página de feedbacks do iFood</summary>
public record IFoodReviewPageResponse(
    int Page,
    int PageSize,
    int Total,
    int PageCount,
    List<IFoodReviewResponse> Reviews
);

/// <summary>Feedback individual do iFood</summary>
public record IFoodReviewResponse(
    string Id,
    string Status,
    string? Visibility,
    string? Version,
    decimal Score,
    string? Comment,
    string? CustomerName,
    DateTimeOffset CreatedAt,
    string? IFoodOrderId,
    string? OrderShortId,
    int? OrderNumber,
    List<IFoodReviewReplyResponse> Replies,
    List<IFoodReviewQuestionResponse> Questions
);

/// <summary>Resposta do lojista a um feedback</summary>
public record IFoodReviewReplyResponse(
    string? Text,
    string? From,
    DateTimeOffset? CreatedAt
);

/// <summary>Pergunta/resposta complementar do feedback</summary>
public record IFoodReviewQuestionResponse(
    string? Title,
    List<string> Answers
);

// ═══════════════════════════════════════════════════════════════════
// Requests
// ═══════════════════════════════════════════════════════════════════

/// <summary>Parâmetros de filtro para listagem de reviews</summary>
public record IFoodReviewFilterRequest(
    int Page = 1,
    int PageSize = 20,
    DateTimeOffset? DateFrom = null,
    DateTimeOffset? DateTo = null
);

/// <summary>Payload para responder a um feedback</summary>
public record AnswerIFoodReviewRequest(string Text);
