using System;
using System.Collections.Generic;
using System.Linq;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>
/// A cancel reason pairs the code sent to 99Food with its Portuguese label. RequiresDetail asks for
/// a written description; OnlyFor limits the reason to one delivery type.
/// </summary>
public record Food99CancelReason(int Id, string Label, bool RequiresDetail = false, Food99DeliveryType? OnlyFor = null);

/// <summary>
/// Motivos da loja para cancelar um pedido da 99Food, e a janela para responder ao pedido de
/// cancelamento do cliente.
/// </summary>
public static class Food99CancelReasons
{
    /// <summary>
    /// Counted from the customer's request (Food99CancelApplyAt); after it the store can no longer
    /// answer.
    /// </summary>
    public static readonly TimeSpan AnswerWindow = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Order here is the order callers get when listing reasons; ids are unique.
    /// </summary>
    public static readonly IReadOnlyList<Food99CancelReason> All =
    [
        new(1, "Loja fechada"),
        new(2, "Produto esgotado"),
        new(3, "Loja sem capacidade para atender agora"),
        new(4, "Endereço fora da área de entrega", OnlyFor: Food99DeliveryType.Store),
        new(5, "Sem entregador disponível", OnlyFor: Food99DeliveryType.Store),
        new(6, "Cliente pediu o cancelamento"),
        new(7, "Outro motivo", RequiresDetail: true),
    ];

    /// <summary>
    /// The reasons that apply to the order's delivery type: delivery reasons only when the store
    /// delivers. An order with no delivery type gets only the general reasons.
    /// </summary>
    public static IReadOnlyList<Food99CancelReason> For(Food99DeliveryType? deliveryType) =>
        All.Where(r => r.OnlyFor is null || r.OnlyFor == deliveryType).ToList();
}
