using System;

namespace RalriVan.Shared.Models.Delivery;

/// <summary>
/// Payload para o parceiro atualizar a movimentação logística de uma encomenda.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Estilos de Nomenclatura",
    Justification = "Nomes em PascalCase definidos pelo contrato DeliveryPartner v1.")]
public record PartnerDeliveryDetails(
    string?    CourierName = null,
    string?    CourierPhone = null,
    string?    CourierVehicle = null,
    string?    CourierPhotoUrl = null,
    double?    CourierLatitude = null,
    double?    CourierLongitude = null,
    DateTimeOffset? PickupEta = null,
    DateTimeOffset? DropoffEta = null,
    string?    ProofPhotoUrl = null,
    string?    DropCode = null
);
