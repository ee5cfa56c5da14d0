using RalriVan.Shared.Enums;

namespace RalriVan.Utilities;

// Text of a customer message: the greeting per segment and the composed body.
public static class CustomerMessages
{
    /// <summary>The greeting each segment shows. No name, the line stands alone.</summary>
    public static string Greeting(CustomerSegment? segment, string? name)
    {
        // A null, empty or all-space name yields null, so the greeting falls back to the nameless
        // form.
        var first = FirstName(name);
        // Birthday builds its own opening instead of using this one; every other segment starts
        // with it.
        var opening = first is null ? "Oi!" : $"Oi, {first}!";
        return segment switch
        {
            CustomerSegment.Inactive => opening + " Sentimos sua falta por aqui. Que tal pedir hoje?",
            CustomerSegment.Birthdays => first is null ? "Feliz aniversário! 🎉" : $"Feliz aniversário, {first}! 🎉",
            CustomerSegment.Frequent => opening + " Obrigado pela preferência de sempre.",
            CustomerSegment.New => opening + " Obrigado pelo seu pedido. Esperamos você de novo!",
            _ => opening
        };
    }

    /// <summary>The text with its link — and its coupon — on its own lines, so
    /// apps that recognize the link as one still do.</summary>
    public static string Compose(string text, string? link, string? couponCode, string? couponDescription)
    {
        // Only the text is trimmed; link and coupon are used as given.
        var message = text.Trim();
        // Without a link the coupon is dropped as well, since the coupon line exists to carry the
        // link.
        if (link is null) return message;
        if (couponCode is not null)
            return $"{message}\n\nUse o cupom {couponCode} ({couponDescription?.ToLowerInvariant()}): {link}";
        return message + "\n\n" + link;
    }

    /// <summary>
    /// Splitting on spaces only, with empties removed, so "  Ana  Maria " gives "Ana"; tabs or
    /// other whitespace do not split.
    /// </summary>
    private static string? FirstName(string? name) => name?.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
}
