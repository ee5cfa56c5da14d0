/*
 * Turns the iFood-specific fields of an order and its payments into Portuguese display text for
 * the order screens. Each method maps an OrderResponse, PaymentResponse or fee response without
 * side effects. Missing or blank inputs give null, so a caller can hide the line. Some methods
 * defer to OrderDisplay, IFoodPaymentNames and CashChange. Dates are shown in local time as dd/MM
 * HH:mm, and money in pt-BR currency. AdvancesBeforePreparation decides whether moving a scheduled
 * iFood order forward needs confirmation, and EarlyAdvanceText supplies that prompt.
 */
using System.Globalization;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.IFood;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Rules;

namespace RalriVan.Utilities;

/// <summary>Campos do pedido iFood com textos prontos para exibir.</summary>
public static class IFoodOrderDisplay
{
    /// <summary>
    /// Compared case-insensitively, so turbo in any casing counts.
    /// </summary>
    private const string TurboMode = "TURBO";
    /// <summary>
    /// Used as a case label against an upper-cased value, so it must stay upper case or it will
    /// never match.
    /// </summary>
    private const string PickupAreaMode = "PICKUP_AREA";

    /// <summary>
    /// Prefers the recommended start and falls back to the plain preparation start. It returns null
    /// only when both are null.
    /// </summary>
    public static DateTimeOffset? PreparationStart(OrderResponse o)
        => o.IFoodRecommendedPreparationStart ?? o.IFoodPreparationStart;

    public static bool IsTurbo(OrderResponse o) => string.Equals(o.IFoodDeliveryMode, TurboMode, StringComparison.OrdinalIgnoreCase);

    public static bool IsDineIn(OrderResponse o) => string.Equals(o.IFoodOrderType, "DINE_IN", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The mode is upper-cased only for matching. An unrecognised mode is returned as received, and
    /// a null mode falls through to the default arm and returns null.
    /// </summary>
    public static string? TakeoutModeText(OrderResponse o) => o.IFoodTakeoutMode?.ToUpperInvariant() switch
    {
        PickupAreaMode => "Vaga no estacionamento",
        "DEFAULT" => "Balcão",
        _ => o.IFoodTakeoutMode,
    };

    public static string? PickupAreaText(OrderResponse o)
    {
        // Blank parts are dropped. A code of 12 with a blank description shows just 12, and when
        // both parts are blank the result is null.
        var parts = new[] { o.IFoodPickupAreaCode, o.IFoodPickupAreaDescription }.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
        return parts.Count > 0 ? string.Join(" · ", parts) : null;
    }

    /// <summary>
    /// Any status not listed, including null, maps to null, which makes DriverText hide the whole
    /// driver line.
    /// </summary>
    private static string? DriverStatusText(IFoodDriverStatus? status) => status switch
    {
        IFoodDriverStatus.Assigned => "Entregador designado",
        IFoodDriverStatus.GoingToOrigin => "Entregador a caminho da loja",
        IFoodDriverStatus.ArrivedAtOrigin => "Entregador chegou na loja",
        IFoodDriverStatus.Collected => "Pedido coletado",
        IFoodDriverStatus.ArrivedAtDestination => "Entregador chegou no cliente",
        IFoodDriverStatus.ReturningToOrigin => "Entregador voltando à loja",
        IFoodDriverStatus.ReturnedToOrigin => "Pedido devolvido à loja",
        _ => null,
    };

    public static string? DriverText(OrderResponse o)
    {
        var status = DriverStatusText(o.IFoodDriverStatus);
        if (status is null) return null;
        // The driver's name is appended only when it is not blank.
        return string.IsNullOrWhiteSpace(o.IFoodDriverName) ? status : $"{status} · {o.IFoodDriverName}";
    }

    public static string? LocalizerText(OrderResponse o)
    {
        if (string.IsNullOrWhiteSpace(o.IFoodCustomerLocalizer)) return null;
        // When there is no expiration, only the localizer is shown.
        return o.IFoodCustomerLocalizerExpiration is { } until
            ? $"{o.IFoodCustomerLocalizer} (até {until.ToLocalTime():dd/MM HH:mm})"
            : o.IFoodCustomerLocalizer;
    }

    /// <summary>Rótulo da data prometida do iFood para retirada ou consumo no local.</summary>
    public static string? ExpectedTimeLabel(OrderResponse o)
    {
        // Orders that OrderDisplay already treats as scheduled get no label here. The check order
        // means an order that counts as both takeout and dine-in is labelled Retirada, and any
        // other order type gets null.
        if (OrderDisplay.IsScheduled(o) || o.IFoodScheduledFor is null) return null;
        if (OrderDisplay.IsTakeout(o)) return "Retirada";
        if (IsDineIn(o)) return "Consumo no local";
        return null;
    }

    /// <summary>
    /// An unrecognised sponsor code is shown unchanged.
    /// </summary>
    private static string SponsorText(string sponsor) => sponsor.ToUpperInvariant() switch
    {
        "IFOOD" => "iFood",
        "MERCHANT" => "Loja",
        "CHAIN" => "Rede",
        "EXTERNAL" => "Parceiro",
        _ => sponsor,
    };

    /// <summary>
    /// An unrecognised target code is shown unchanged.
    /// </summary>
    private static string BenefitTargetText(string target) => target.ToUpperInvariant() switch
    {
        "CART" => "Carrinho",
        "DELIVERY_FEE" => "Entrega",
        "ITEM" => "Item",
        "PROGRESSIVE_DISCOUNT_ITEM" => "Combo",
        _ => target,
    };

    /// <summary>Benefícios do pedido agrupados por alvo e patrocinador: [rótulo, total da linha].</summary>
    public static IReadOnlyList<(string Label, decimal Amount)> BenefitLines(OrderResponse o)
        => (o.IFoodBenefits ?? [])
            .GroupBy(b => (b.Target, b.Sponsor))
            .Select(g => ($"{BenefitTargetText(g.Key.Target)} · pago por {SponsorText(g.Key.Sponsor)}", g.Sum(b => b.Value)))
            .ToList();

    /// <summary>
    /// A blank description falls back to a generic label.
    /// </summary>
    public static string FeeText(IFoodOrderFeeResponse fee) =>
        string.IsNullOrWhiteSpace(fee.Description) ? "Taxa adicional" : fee.Description;

    public static string PaymentText(PaymentResponse p) => IFoodPaymentNames.Label(p.Method, p.IFoodMethod, p.IFoodWallet, p.CardBrand);

    /// <summary>Troco pedido pelo cliente; null quando não há valor de troco informado.</summary>
    public static string? ChangeText(PaymentResponse p)
    {
        // A missing, zero or negative amount to change for gives no line at all.
        if (p.ChangeFor is not { } preferred || preferred <= 0) return null;
        // When CashChange.Of returns null, the line says no change is needed. Otherwise it shows
        // the returned amount to bring.
        return CashChange.Of(preferred, p.Amount) is not { } change
            ? "Troco para " + preferred.ToString("C", Br) + " · sem troco"
            : "Troco para " + preferred.ToString("C", Br) + " · levar " + change.ToString("C", Br);
    }

    /// <summary>Avançar o agendado antes do preparo exige justificativa (o preparo pertence ao iFood).</summary>
    public static bool AdvancesBeforePreparation(OrderResponse o, OrderStatus target)
        => o.Source == OrderSource.IFood
           && OrderDisplay.IsScheduled(o)
           && o.IFoodPreparationStart is { } preparationStart
           && DateTimeOffset.Now < preparationStart
           && target is OrderStatus.InPreparation or OrderStatus.ReadyForDelivery or OrderStatus.Finished;

    /// <summary>
    /// Dereferences IFoodPreparationStart with no check, so it should only be called after
    /// AdvancesBeforePreparation returned true, which guarantees that value is present. On a null
    /// value, Nullable.Value throws.
    /// </summary>
    public static string EarlyAdvanceText(OrderResponse o)
        => $"Pedido agendado: preparo às {o.IFoodPreparationStart!.Value.ToLocalTime():dd/MM HH:mm}. Avançar agora?";

    /// <summary>
    /// Fixes the currency format in ChangeText to pt-BR, so amounts read like R$ 50,00 whatever the
    /// current culture.
    /// </summary>
    private static readonly CultureInfo Br = new("pt-BR");
}
