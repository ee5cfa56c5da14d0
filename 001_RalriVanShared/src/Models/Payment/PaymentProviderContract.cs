using System;
using System.Collections.Generic;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Payment;

/// <summary>
/// Everything a gateway needs to charge one payment; PaymentId and OrderId tie the gateway's answer
/// back to our records.
/// </summary>
public class PaymentProviderRequest
{
    public Guid PaymentId { get; set; }
    public Guid OrderId { get; set; }
    /// <summary>
    /// Total to charge for the order, as a decimal so money keeps exact cents.
    /// </summary>
    public decimal Amount { get; set; }
    public string? CustomerName { get; set; }
    /// <summary>
    /// First and last name are sent apart from CustomerName for gateways that want the payer's name
    /// in two fields.
    /// </summary>
    public string? PayerFirstName { get; set; }
    public string? PayerLastName { get; set; }
    public string? CustomerPhone { get; set; }
    public string? CustomerEmail { get; set; }
    public PaymentMethod PaymentMethod { get; set; }
    
    // Optional fields for checkout API
    public string? CardToken { get; set; }
    /// <summary>
    /// Null when the caller gives no installment count; only card checkout fills it.
    /// </summary>
    public int? Installments { get; set; }
    public string? PaymentMethodId { get; set; }
    public string? PaymentTypeId { get; set; }
    public string? Issuer { get; set; }
    public string? PayerDocument { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Identificador ÚNICO do comprador (geralmente o telefone normalizado do cliente).
    /// Quando preenchido, o Asaas usa esse valor — em vez de concatenar nome + telefone —
    /// como customer.external_reference, evitando que compradores com o mesmo nome
    /// gerem customers duplicados no painel Asaas.
    /// </summary>
    public string? DeviceId { get; set; }
    /// <summary>
    /// URL para onde o gateway (Asaas/MercadoPago) deve devolver o cliente após pagamento
    /// confirmado — usado como callbackUrl conforme recomendação dos gateways (JavaScript
    /// redirect é bloqueado por Safari/ITP em fluxos de cartão de crédito/3DS).
    /// </summary>
    public string? ReturnUrl { get; set; }
    /// <summary>
    /// Data em que o comprador foi cadastrado/primeiro registrado no nosso sistema.
    /// Usado pelo Asaas em customer.dateCreated para mostrar "Cliente desde" correto
    /// no painel em vez da data de hoje.
    /// </summary>
    public DateTimeOffset? PayerRegisteredAt { get; set; }
    /// <summary>
    /// Optional, so pickup orders and gateways that ignore addresses can leave it null.
    /// </summary>
    public PaymentProviderAddress? DeliveryAddress { get; set; }
    public List<PaymentProviderItem>? Items { get; set; }
}

/// <summary>
/// One order line as shown to the gateway; Quantity times UnitPrice gives the line total, e.g. 2 ×
/// 15.50 = 31.00.
/// </summary>
public class PaymentProviderItem
{
    public string Title { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Código único do item — gravado como "appId" no Asaas/MP pra que o pedido
    /// apareça no painel deles ligado ao nosso ProductId (e pra que reconcilição
    /// automática/manual funcione mesmo se o número do pedido mudar).
    /// </summary>
    public string? ExternalCode { get; set; }
}

/// <summary>
/// Every field is required by the record, so an empty complement must be passed as an empty string,
/// not left out.
/// </summary>
public record PaymentProviderAddress(
    string ZipCode,
    string StreetName,
    string StreetNumber,
    string Neighborhood,
    string City,
    string State,
    string Complement
);

/// <summary>
/// Gateway result for one payment; Outcome stays Pending until the gateway reports otherwise.
/// </summary>
public class PaymentProviderResponse
{
    public Guid PaymentId { get; set; }
    public PaymentStatus Outcome { get; set; } = PaymentStatus.Pending;
    /// <summary>
    /// Gateway-side numeric id, null until the gateway has created the payment.
    /// </summary>
    public long? Id { get; set; }
    public string? QrCodeText { get; set; }
    public string? QrCodeBase64 { get; set; }
    // Para pagamento via checkout com cartão + 3DS: se o gateway devolver um
    // redirecionamento de desafio (ex: Mercado Pago challenge externo), o frontend
    // abre essa URL para o cliente autenticar na operadora do cartão. Null quando
    // o pagamento foi concluído na hora (sem 3DS) ou ao pagar via PIX.
    public string? ChallengeUrl { get; set; }
    /// <summary>
    /// Set when the buyer must be sent to a hosted checkout page rather than paying inline.
    /// </summary>
    public string? CheckoutUrl { get; set; }
    public string? ExternalReference { get; set; }
    public Guid OrderId { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// Raw status text from the gateway, kept beside Outcome and the text shown to the buyer.
    /// </summary>
    public string? Status { get; set; }
    public string? UserFriendlyStatus { get; set; }
    public DateTime? ExpiresAt { get; set; }
}
