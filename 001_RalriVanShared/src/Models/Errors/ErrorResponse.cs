namespace RalriVan.Shared.Models.Errors;

/// <summary>
/// Corpo de erro que a API devolve: a mensagem, o código de <see cref="Constants.ErrorRespondCode"/>
/// e os erros de cada campo.
/// </summary>
public record ErrorResponse(string Message, string? ErrorCode = null, IReadOnlyList<ErrorDetail>? Errors = null);

/// <summary>Erro de um campo do pedido.</summary>
public record ErrorDetail(string Property, string Message);
