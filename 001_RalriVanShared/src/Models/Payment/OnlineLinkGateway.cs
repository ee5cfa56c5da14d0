namespace RalriVan.Shared.Models.Payment;

/// <summary>
/// Gateway de link de pagamento disponível pra uma loja (do map online/linkGateways
/// de /payments/options). O cliente escolhe um desses pra redirecionar ao checkout
/// externo, onde paga em cripto.
/// </summary>
public record OnlineLinkGateway(Guid Id, string Name);
