/*
 * Holds texts for answering and listing iFood reviews, covering input checks, refusals from iFood,
 * and reviews that cannot take an answer.
 */
namespace RalriVan.Shared.Constants;

/// <summary>
/// Mensagens para as avaliações do iFood (nota, resposta pública).
/// </summary>
public static class IFoodReviewErrorMessage
{
    public const string AnswerRequiredMessage = "Escreva a resposta.";
    public const string AnswerRejectedMessage = "O iFood recusou a resposta.";
    /// <summary>
    /// The listing checks need a valid page and an end date after the start date.
    /// </summary>
    public const string InvalidPageMessage = "Página inválida.";
    public const string FilterRejectedMessage = "O iFood recusou a consulta das avaliações.";
    public const string DateRangeMessage = "A data final precisa ser depois da inicial.";
    /// <summary>
    /// NotAnswerableMessage is the general case; LockedMessage gives the reason, a discarded review
    /// or one under moderation.
    /// </summary>
    public const string NotAnswerableMessage = "Esta avaliação não aceita mais resposta.";

    public const string LockedMessage =
        "Esta avaliação foi descartada ou está em moderação no iFood e não aceita resposta agora.";

    public const string NotFoundMessage = "Avaliação não encontrada no iFood.";
    /// <summary>
    /// Used for the case where iFood reviews cannot be reached; it asks the user to try again.
    /// </summary>
    public const string UnavailableMessage = "Não foi possível falar com as avaliações do iFood agora. Tente de novo.";
}
