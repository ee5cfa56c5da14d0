/*
 * Gives Portuguese labels for payment states, such as "Estornado" for Refunded and "Contestado"
 * for ChargedBack; unlisted values use the enum name.
 */
namespace RalriVan.Shared.Enums;

public static class PaymentStatusNames
{
    public static string Of(PaymentStatus status) => status switch
    {
        PaymentStatus.Pending => "Pendente",
        PaymentStatus.Approved => "Aprovado",
        PaymentStatus.Rejected => "Recusado",
        PaymentStatus.Cancelled => "Cancelado",
        PaymentStatus.Refunded => "Estornado",
        PaymentStatus.ChargedBack => "Contestado",
        _ => status.ToString()
    };
}
