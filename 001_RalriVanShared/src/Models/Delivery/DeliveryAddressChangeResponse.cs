namespace RalriVan.Shared.Models.Delivery;

/// <summary>Pedido do cliente para trocar o endereço de uma entrega do parceiro, à espera de resposta da loja.</summary>
public record DeliveryAddressChangeResponse(string Address, DateTimeOffset AnswerUntil);
