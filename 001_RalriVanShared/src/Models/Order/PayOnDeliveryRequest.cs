using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Order;

/// <summary>
/// Request para registrar intenção de pagamento na entrega (modo dispositivo).
/// </summary>
public record PayOnDeliveryRequest(
    Guid OrderId,
    Guid CartKey,
    PaymentMethod Method,
    decimal? ChangeFor = null);
