/*
 * Portuguese messages for failing to look up the monthly fee, failing to generate its Pix charge,
 * and having no open fee to pay.
 */
namespace RalriVan.Shared.Constants;

public static class BillingErrorMessage
{
    public const string UnavailableMessage = "Não foi possível consultar a mensalidade agora. Tente de novo em instantes.";
    public const string PixUnavailableMessage = "Não foi possível gerar o Pix da mensalidade agora. Tente de novo em instantes.";
    public const string NothingToPayMessage = "Não há mensalidade em aberto.";
}
