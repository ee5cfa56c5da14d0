using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Menu;

/// <summary>
/// Pagamento do pedido já enviado pelo cliente (resumo exposto ao cardápio público).
/// Upfront: pagamento online antecipado obrigatório.
/// </summary>
public record MenuOrderPaymentResponse(
    Guid Id,
    PaymentMethod Method,
    decimal Amount,
    PaymentStatus Status,
    bool Upfront = false
);
