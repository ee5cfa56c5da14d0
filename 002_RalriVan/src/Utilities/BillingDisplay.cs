using RalriVan.Shared.Models.Billing;
using RalriVan.Shared.Rules;
using Microsoft.Maui.Devices;

namespace RalriVan.Utilities;

/// <summary>Rendering of the billing state shown on the home screen — whether
/// the store can pay from here, and the one-line notice about the invoice.</summary>
public static class BillingDisplay
{
    /// <summary>Whether this install can pay the invoice — not on Android.</summary>
    public static bool PaysInApp => DeviceInfo.Platform != DevicePlatform.Android;

    /// <summary>The one-line notice above the invoice card: due in days, tomorrow,
    /// today, or overdue, plus the count of open invoices when there are several.</summary>
    public static string Notice(BillingInvoiceResponse invoice, int pendingCount)
    {
        // Some cultures write abbreviated months with a period; removing every "." makes a March
        // 2025 reference read "mar/2025".
        var month = invoice.Reference.ToString("MMM/yyyy", BrazilCulture.Value).Replace(".", "");
        // "C" with the Brazilian culture gives the real-sign currency format, e.g. 89.9 becomes
        // "R$ 89,90".
        var amount = invoice.Amount.ToString("C", BrazilCulture.Value);
        // Negative days mean overdue: -3 becomes "venceu há 3 dia(s)". Two or more days gives the
        // plural "vence em N dias".
        var notice = invoice.DaysToDue switch
        {
            > 1 => $"A mensalidade de {month} ({amount}) vence em {invoice.DaysToDue} dias.",
            1 => $"A mensalidade de {month} ({amount}) vence amanhã.",
            0 => $"A mensalidade de {month} ({amount}) vence hoje.",
            _ => $"A mensalidade de {month} ({amount}) venceu há {-invoice.DaysToDue} dia(s)."
        };
        // A count of 0 or 1 leaves the notice alone; 3 appends " 3 mensalidades em aberto.".
        return pendingCount <= 1 ? notice : $"{notice} {pendingCount} mensalidades em aberto.";
    }
}
