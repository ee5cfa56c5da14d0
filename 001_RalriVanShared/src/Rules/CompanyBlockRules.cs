using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Rules;

/// <summary>Bloqueio da empresa (F156): o que continua acessível mesmo bloqueada por mensalidade — o próprio sistema tem que dizer por que e permitir pagar (login, tela de bloqueio, billing).</summary>
public static class CompanyBlockRules
{
    /// <summary>Header que informa o bloqueio da empresa.</summary>
    public const string Header = "X-Company-Block";

    /// <summary>Bloqueada por mensalidade, o sistema tem que continuar acessível para ela entender o que precisa pagar: entrar na conta (login, refresh, logout) e a tela do próprio bloqueio (GET /company/billing). Compara o path sem diferenciar maiúsculas, exato ou como prefixo de subcaminho.</summary>
    public static bool OpenWhileBlocked(CompanyBlockReason reason, string path) =>
        reason == CompanyBlockReason.OverduePayment && path is not null &&
        OpenWhileOverduePaths.Any(p => path.Equals(p, StringComparison.OrdinalIgnoreCase) ||
                                       path.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Entries must be exact lowercase-insensitive prefixes; "/api/v1/company/billing/x" is open,
    /// "/api/v1/company/billingx" is not.
    /// </summary>
    static readonly string[] OpenWhileOverduePaths =
    [
        "/api/v1/auth/login", "/api/v1/auth/refreshToken", "/api/v1/auth/logout", "/api/v1/company/billing",
    ];

    /// <summary>Código estável do motivo.</summary>
    public static string CodeOf(CompanyBlockReason reason) =>
        reason == CompanyBlockReason.OverduePayment ? "pagamento_pendente" : "empresa_desativada";

    /// <summary>Mensagem que aparece ao bloquear.</summary>
    public static string MessageOf(CompanyBlockReason reason) =>
        reason == CompanyBlockReason.OverduePayment
            ? "O sistema está bloqueado por mensalidade em atraso. Assim que o pagamento for confirmado, ele é liberado automaticamente."
            : "Esta empresa está desativada. Entre em contato com o suporte para regularizar e voltar a usar o sistema.";

    /// <summary>Motivo a partir do código do header; null = empresa livre.</summary>
    public static CompanyBlockReason? ReasonOf(string? code) => code switch
    {
        "empresa_desativada" => CompanyBlockReason.Disabled,
        "pagamento_pendente" => CompanyBlockReason.OverduePayment,
        _ => null,
    };
}
