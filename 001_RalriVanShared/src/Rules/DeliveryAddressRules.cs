namespace RalriVan.Shared.Rules;

/// <summary>Regras de endereço de entrega compartilhadas. Estrutura no cadastro, linha única no pedido.</summary>
public static class DeliveryAddressRules
{
    /// <summary>"S/N" = sem número (casa sem numeração).</summary>
    public const string NoNumber = "S/N";

    /// <summary>Limite do número (casa ou apartamento + bloco).</summary>
    public const int NumberMaxLength = 20;

    /// <summary>Número para exibição reservada: só a inicial visível.</summary>
    public static string MaskNumber(string? number)
    {
        // Null and blank give an empty string; one character or "S/N" stay unmasked since masking
        // hides nothing there.
        var trimmed = number?.Trim() ?? string.Empty;
        if (trimmed.Length <= 1 || trimmed.Equals(NoNumber, StringComparison.OrdinalIgnoreCase)) return trimmed;
        var initial = trimmed[0];
        // Example: "123A" becomes "1•••".
        return initial + new string('•', trimmed.Length - 1);
    }

    /// <summary>Monta a linha única que vai para <c>Order.DeliveryAddress</c>.</summary>
    public static string? Line(string? address, string? number)
    {
        var street = address?.Trim();
        var num = number?.Trim();
        // With no street the number alone is kept, so an order can carry just "S/N".
        if (string.IsNullOrEmpty(street)) return string.IsNullOrEmpty(num) ? null : num;
        return string.IsNullOrEmpty(num) ? street : $"{street}, {num}";
    }

    /// <summary>Acrescenta o bairro à linha de endereço.</summary>
    public static string? WithDistrict(string? line, string? district)
    {
        // Blank parts are dropped, so no dangling " - " separator appears.
        var parts = new[] { line?.Trim(), district?.Trim() }.Where(p => !string.IsNullOrEmpty(p)).ToList();
        return parts.Count > 0 ? string.Join(" - ", parts) : null;
    }

    /// <summary>Cidade e UF na mesma linha ("Cidade - UF", "Cidade", "UF").</summary>
    public static string? CityLine(string? city, string? state)
    {
        var parts = new[] { city?.Trim(), state?.Trim() }.Where(p => !string.IsNullOrEmpty(p)).ToList();
        return parts.Count > 0 ? string.Join(" - ", parts) : null;
    }

    /// <summary>CEP normalizado ("XXXXX-XXX") a partir de qualquer entrada (com ou sem máscara/espaços): só dígitos, em 8 exatos; null se não houver 8 dígitos ou for todo zero.</summary>
    public static string? ZipCode(string? value)
    {
        // Every non-digit is discarded; "01310-100" and "01310 100" both give "01310100".
        var digits = new string((value ?? "").Where(char.IsDigit).ToArray());
        // All-zero CEPs are rejected; more or fewer than 8 digits also give null.
        return digits.Length == 8 && digits.Trim('0').Length > 0
            ? $"{digits[..5]}-{digits[5..]}"
            : null;
    }

    /// <summary>Campo vazio ou um CEP válido — só informado e errado é inválido.</summary>
    public static bool IsZipCode(string? value) => string.IsNullOrWhiteSpace(value) || ZipCode(value) is not null;

    /// <summary>Coordenadas presentes e dentro da faixa válida.</summary>
    public static bool HasLocation(double? latitude, double? longitude) =>
        latitude is >= -90 and <= 90 && longitude is >= -180 and <= 180;
}
