using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Cart;
using RalriVan.Shared.Models.Customer;
using RalriVan.Shared.Models.Neighborhood;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Models.Table;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Models.Food99;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Models.User;

namespace RalriVan.Shared.Models.Order;

public record OrderResponse(
    Guid Id,
    int OrderNumber,
    decimal SubTotal,
    decimal? Freight,
    decimal? Discount,
    decimal TotalAmount,
    OrderStatus Status,
    OrderSource Source,

    /// <summary>Observações livres do pedido.</summary>
    string? Observation,

    string? DeliveryAddress,
    string? DeliveryAddressComplement,

    List<PaymentResponse> Payments,
    TableResponse? Table,
    NeighborhoodResponse? Neighborhood,

    /// <summary>Carrinho do pedido.</summary>
    CartResponse? Cart,

    CustomerResponse? Customer,
    ApplicationUserResponse? Attendant,

    List<OrderProductResponse>? OrderProducts,

    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt,

    /// <summary>Número de exibição do integrador (iFood displayId, legível ao
    /// cliente); nulo para pedidos que não vêm de integrador de delivery.</summary>
    string? IFoodDisplayId = null,

    /// <summary>Tipo de fulfillment do pedido iFood: DELIVERY, TAKEOUT, INDOOR.</summary>
    string? IFoodOrderType = null,

    /// <summary>Temporalidade do pedido iFood: IMMEDIATE, SCHEDULED.</summary>
    string? IFoodOrderTiming = null,

    /// <summary>Quem entrega o pedido iFood: MERCHANT, IFOOD.</summary>
    string? IFoodDeliveredBy = null,

    /// <summary>Código que o cliente do iFood apresenta no balcão
    /// para retirada; nulo para pedidos que não são iFood.</summary>
    string? IFoodPickupCode = null,

    /// <summary>Quando o lojista confirmou a entrega da retirada ao cliente
    /// iFood (nulo enquanto o pedido não foi entregue).</summary>
    DateTimeOffset? IFoodPickupConfirmedAt = null,

    /// <summary>Quando o cliente iFood solicitou o cancelamento
    /// (nulo enquanto o cliente não pediu).</summary>
    DateTimeOffset? IFoodCancellationRequestedAt = null,

    /// <summary>Início da janela de agendamento (nulo para pedidos imediatos).</summary>
    DateTimeOffset? IFoodScheduledFor = null,

    DateTimeOffset? IFoodScheduledUntil = null,
    DateTimeOffset? IFoodPreparationStart = null,
    string? IFoodCustomerLocalizer = null,
    string? IFoodCustomerDocument = null,
    string? CancellationReason = null,

    /// <summary>Avisos de estoque registrados para os itens do pedido;
    /// nulo quando não há avisos.</summary>
    List<StockWarningResponse>? StockWarnings = null,

    /// <summary>Motivo do desconto registrado pelo lojista; nulo para pedidos
    /// sem desconto justificado.</summary>
    string? DiscountReason = null,

    /// <summary>Cupom aplicado ao pedido; nulo quando nenhum cupom foi usado.</summary>
    string? CouponCode = null,

    /// <summary>Tipo do cupom aplicado (Percentage ou Amount); nulo se nenhum.</summary>
    CouponKind? CouponKind = null,

    /// <summary>Valor parametrizado do cupom: percentual (10 = 10%) quando
    /// CouponKind é Percentage, ou R$ fixo quando é Amount; nulo se nenhum.</summary>
    decimal? CouponValue = null,

    DeliveryPartner? DeliveryPartner = null,
    PartnerDeliveryStatus? PartnerDeliveryStatus = null,
    string? PartnerTrackingUrl = null,
    decimal? PartnerDeliveryFee = null,

    /// <summary>Nome do entregador que pegou a corrida no app do parceiro.
    /// Nulo até a atribuição chegar.</summary>
    string? CourierName = null,

    /// <summary>Status atual da corrida do parceiro. Nulo sem corrida configurada.</summary>
    CourierAssignmentStatus? CourierStatus = null,

    /// <summary>Número/protocolo da corrida no parceiro de entrega; nulo
    /// enquanto a corrida não foi criada.</summary>
    string? DeliveryNumber = null,

    /// <summary>Latitude da corrida/entrega no parceiro de entrega;
    /// nulo se nunca recebida.</summary>
    double? DeliveryLatitude = null,

    /// <summary>Longitude da corrida/entrega — ver
    /// `DeliveryLatitude`.</summary>
    double? DeliveryLongitude = null,

    DateTimeOffset? IFoodCustomerLocalizerExpiration = null,
    string? IFoodTakeoutMode = null,
    string? IFoodTakeoutObservations = null,
    string? IFoodPickupAreaCode = null,
    string? IFoodPickupAreaDescription = null,
    DateTimeOffset? IFoodRecommendedPreparationStart = null,
    DateTimeOffset? IFoodPreparationStartedAt = null,
    string? IFoodDeliveryMode = null,
    string? IFoodDeliveryDescription = null,
    IFoodDriverStatus? IFoodDriverStatus = null,
    string? IFoodDriverName = null,
    string? IFoodReturnCode = null,
    List<IFoodBenefitShareResponse>? IFoodBenefits = null,
    List<IFoodOrderFeeResponse>? IFoodFees = null,

    /// <summary>Código compartilhado entre o entregador do parceiro e
    /// o cliente para selar a entrega final; nulo até o parceiro emitir.</summary>
    string? PartnerDropCode = null,

    /// <summary>Dados exclusivos de pedidos do integrador 99Food.</summary>
    int? Food99OrderIndex = null,

    Food99DeliveryType? Food99DeliveryType = null,
    string? Food99HandoverCode = null,
    string? Food99Locator = null,
    string? Food99VirtualPhone = null,
    DateTimeOffset? Food99ExpectedArrival = null,
    Food99CourierStatus? Food99CourierStatus = null,
    string? Food99CancelApplyReason = null,
    DateTimeOffset? Food99CancelApplyAt = null,
    string? Food99RefundApplyReason = null,
    DateTimeOffset? Food99RefundApplyAt = null,
    DateTimeOffset? Food99CashConfirmedAt = null,
    decimal? Food99ShopPaidMoney = null,
    List<Food99OrderFeeResponse>? Food99Fees = null,
    decimal? Food99StoreSubsidy = null,
    decimal? Food99PlatformSubsidy = null,
    bool? Food99NeedCutlery = null,
    DateTimeOffset? Food99PartialCancelledAt = null,

    string? DeliveryReference = null,
    string? DeliveryDistrict = null,
    string? DeliveryCity = null,
    string? DeliveryState = null,
    string? DeliveryZipCode = null,

    string? Food99OrderId = null,

    /// <summary>Nome do cliente informado no pedido.</summary>
    string? CustomerName = null
);
