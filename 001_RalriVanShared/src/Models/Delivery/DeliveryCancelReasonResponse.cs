namespace RalriVan.Shared.Models.Delivery;

/// <summary>
/// Motivo que o parceiro aceita para cancelar a entrega: o código enviado de volta no
/// cancelamento e o texto mostrado à loja.
/// </summary>
public record DeliveryCancelReasonResponse(string Code, string Description);
