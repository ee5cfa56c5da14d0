using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Food99;

/// <summary>
/// Resposta a um pedido de reembolso da 99Food. ReasonId é um dos motivos de
/// Food99RefundReasons, quando a resposta precisa de motivo.
/// </summary>
public record Food99RefundAnswerRequest(
    [property: Required] bool? Agree,
    string? ReasonId);
