using System.Linq;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>Regras do entregador e do vínculo com o pedido.</summary>
public static class CourierRules
{
    /// <summary>Vínculo ainda em aberto. Entregue, recusado e cancelado não contam.</summary>
    public static bool IsActive(CourierAssignmentStatus? status) =>
        status is CourierAssignmentStatus.Sent
            or CourierAssignmentStatus.Accepted
            or CourierAssignmentStatus.PickedUp;

    /// <summary>Senha da equipe: 6+, maiúscula, número e símbolo.</summary>
    public const string PasswordRuleMessage =
        "A senha precisa ter pelo menos 6 caracteres, com uma letra maiúscula, um número e um símbolo.";

    /// <summary>Só os dígitos do telefone.</summary>
    public static string PhoneDigits(string? phone) => new((phone ?? string.Empty).Where(char.IsDigit).ToArray());

    /// <summary>10 ou 11 dígitos (fixo ou celular, com DDD).</summary>
    public static bool IsValidPhone(string? phone)
    {
        // Only digits are counted, so "(11) 98765-4321" has 11.
        return PhoneDigits(phone).Length is 10 or 11;
    }

    /// <summary>6+ caracteres, com maiúscula, número e símbolo.</summary>
    public static bool IsStrongPassword(string? password) =>
        !string.IsNullOrEmpty(password)
        && password.Length >= 6
        && password.Any(char.IsUpper)
        && password.Any(char.IsDigit)
        && password.Any(c => !char.IsLetterOrDigit(c));
}
