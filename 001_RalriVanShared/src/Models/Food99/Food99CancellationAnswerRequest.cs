using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Food99;

/// <summary>Resposta a um pedido de cancelamento da 99Food.</summary>
public record Food99CancellationAnswerRequest(
    [property: Required] bool? Agree);
