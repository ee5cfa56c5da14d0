using System;

namespace RalriVan.Shared.Models.Delivery;

/// <summary>Resposta do parceiro confirmando reembolso (cancelamento).</summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Estilos de Nomenclatura",
    Justification = "Nomes em PascalCase definidos pelo contrato DeliveryPartner v1.")]
public record PartnerDeliveryRefundResponse(
    string  Reason,
    decimal? StoreAmount,
    decimal? PartnerAmount,
    DateTimeOffset At);
