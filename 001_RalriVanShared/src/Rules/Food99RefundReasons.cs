using System;
using System.Collections.Generic;

namespace RalriVan.Shared.Rules;

/// <summary>
/// A refund refusal reason pairs a lowercase code with its Portuguese display label.
/// </summary>
public record Food99RefundReason(string Id, string Label);

/// <summary>
/// Motivos da loja para recusar o reembolso pedido pelo cliente na 99Food, e a janela para responder.
/// </summary>
public static class Food99RefundReasons
{
    /// <summary>
    /// Counted from the customer's request (Food99RefundApplyAt); after it the store can no longer
    /// answer.
    /// </summary>
    public static readonly TimeSpan AnswerWindow = TimeSpan.FromHours(24);

    /// <summary>
    /// Order here is the order callers get when listing reasons; codes are unique and lowercase
    /// with a "food99_" prefix.
    /// </summary>
    public static readonly IReadOnlyList<Food99RefundReason> All =
    [
        new("food99_order_complete", "O pedido saiu completo"),
        new("food99_items_as_ordered", "Os itens saíram conforme o pedido"),
        new("food99_sealed_package", "O pedido saiu lacrado e bem embalado"),
        new("food99_delivered_on_time", "O pedido foi entregue no prazo"),
        new("food99_other", "Outro motivo"),
    ];
}
