/*
 * Maps Uber Direct refund reason codes to Portuguese labels through two separate tables. All is an
 * ordered list of lowercase codes, which Find matches exactly and which returns null when nothing
 * matches. Notices is a case-insensitive table of uppercase notice codes, including PARTNER
 * variants marked as the store's responsibility and a rejection entry; NoticeLabel reads it and
 * falls back to DefaultLabel. Neither table is built from the other, so a reason added to one does
 * not appear in the other's lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalriVan.Shared.Rules;

/// <summary>
/// A reason's machine code paired with the label shown for it.
/// </summary>
public record UberRefundReason(string Code, string Label);

/// <summary>
/// Canonical list + lookup of Uber Direct refund reasons.
/// </summary>
public static class UberRefundReasons
{
    /// <summary>
    /// Fallback label when no notice label is known for a code.
    /// </summary>
    public const string DefaultLabel = "Reembolso";

    /// <summary>
    /// Callers that enumerate All see the reasons in this order. Codes are lowercase and compared
    /// ordinally by Find, so Find("UBER_MISSING_ITEMS") returns null.
    /// </summary>
    public static readonly IReadOnlyList<UberRefundReason> All =
    [
        new("uber_never_received_order", "Cliente não recebeu o pedido"),
        new("uber_entire_order_wrong", "Pedido entregue errado"),
        new("uber_missing_items", "Faltaram itens"),
        new("uber_damaged_item", "Item danificado"),
        new("uber_order_delivered_late", "Entregue atrasado"),
        new("uber_delayed_pick_up", "Entregador atrasou na coleta"),
        new("uber_had_to_prepare_order_again", "Pedido teve que ser refeito"),
        new("uber_never_pick_up", "Entregador não buscou o pedido"),
        new("uber_courier_cancelled", "Entregador cancelou"),
        new("uber_safety_issue", "Problema de segurança do alimento"),
        new("uber_return_trip_issue", "Devolução não chegou à loja"),
    ];

    /// <summary>
    /// Linear search over All. A null code matches no entry and yields null rather than throwing.
    /// </summary>
    public static UberRefundReason? Find(string code) =>
        All.FirstOrDefault(r => r.Code == code);

    /// <summary>
    /// OrdinalIgnoreCase lets lowercase codes such as uber_missing_items hit these uppercase keys.
    /// Together with the trim in NoticeLabel, " UBER_MISSING_ITEMS " also resolves to "Faltaram
    /// itens".
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Notices =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["UBER_NEVER_RECEIVED_ORDER"] = "Cliente não recebeu o pedido",
            ["UBER_ENTIRE_ORDER_WRONG"] = "Pedido entregue errado",
            ["UBER_MISSING_ITEMS"] = "Faltaram itens",
            ["UBER_DAMAGED_ITEM"] = "Item danificado",
            ["UBER_ORDER_DELIVERED_LATE"] = "Entregue atrasado",
            ["UBER_HAD_TO_PREPARE_ORDER_AGAIN"] = "Pedido teve que ser refeito",
            ["UBER_RETURN_TRIP_ISSUE"] = "Devolução não chegou à loja",
            ["UBER_NEVER_PICK_UP"] = "Entregador não buscou o pedido",
            ["UBER_SAFETY_ISSUE"] = "Problema de segurança do alimento",
            ["PARTNER_NEVER_RECEIVED_ORDER"] = "Cliente não recebeu o pedido (responsabilidade da loja)",
            ["PARTNER_ENTIRE_ORDER_WRONG"] = "Pedido entregue errado (responsabilidade da loja)",
            ["PARTNER_MISSING_ITEMS"] = "Faltaram itens (responsabilidade da loja)",
            ["PARTNER_DAMAGED_ITEM"] = "Item danificado (responsabilidade da loja)",
            ["PARTNER_ORDER_DELIVERED_LATE"] = "Entregue atrasado (responsabilidade da loja)",
            ["PARTNER_HAD_TO_PREPARE_ORDER_AGAIN"] = "Pedido teve que ser refeito (responsabilidade da loja)",
            ["PARTNER_RETURN_TRIP_ISSUE"] = "Devolução não chegou à loja (responsabilidade da loja)",
            ["PARTNER_NEVER_PICK_UP"] = "Entregador não buscou o pedido (responsabilidade da loja)",
            ["PARTNER_SAFETY_ISSUE"] = "Problema de segurança do alimento (responsabilidade da loja)",
            ["REFUND_REJECTED"] = "Reembolso recusado",
        };

    /// <summary>
    /// Label for an Uber notice code (case-insensitive, trimmed). Unknown or
    /// missing codes get DefaultLabel.
    /// </summary>
    public static string NoticeLabel(string? code) =>
        code is not null && Notices.TryGetValue(code.Trim(), out var label) ? label : DefaultLabel;
}
