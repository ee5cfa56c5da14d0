using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.IFood;

/// <summary>
/// Representa uma disputa ativa retornada pela API do iFood.
/// A presença de um registro desta lista num dado momento indica que a disputa está aberta.
/// Todos os campos refletem o JSON bruto do iFood sem nenhuma alteração de naming.
/// </summary>
public record IFoodDisputeResponse(
    string DisputeId,
    Guid? OrderExternalId,
    string Action,
    string HandshakeType,
    string? Message,
    DateTimeOffset? ExpiresAt,
    string TimeoutAction,
    List<string> AcceptReasons,
    decimal? RefundMaxAmount,
    decimal? BenefitMaxAmount,
    List<int> AdditionalTimeMinutes,
    List<string> AdditionalTimeReasons,
    List<IFoodDisputeItemResponse> Items,
    int? OrderNumber = null,
    List<IFoodDisputeEvidenceResponse>? Evidences = null);

/// <summary>
/// Item de fechamento da disputa conforme retornado pela API do iFood.
/// </summary>
public record IFoodDisputeItemResponse(
    int? Index,
    int Quantity,
    decimal Amount,
    string Reason);

/// <summary>
/// Metadados de evidência de disputa conforme retornado pela API do iFood.
/// </summary>
public record IFoodDisputeEvidenceResponse(
    string Id,
    string ContentType);

/// <summary>
/// Corpo da requisição para aceitar (fechar) uma disputa no iFood.
/// Reason deve ser um dos valores de AcceptReasons retornados na disputa (ex: CANCELLATION_ACCEPTANCE_REFUND_TOTAL).
/// DetailReason é texto livre conforme documentação do iFood.
/// </summary>
public record AcceptIFoodDisputeRequest(
    [Required] string Reason,
    [Required] string DetailReason);

/// <summary>
/// Corpo da requisição para rejeitar uma disputa no iFood.
/// Reason deve ser um dos valores de RejectionReasons disponíveis para aquela disputa.
/// </summary>
public record RejectIFoodDisputeRequest(
    [Required] string Reason);
