/*
 * Unlike the cent-based Uber records, this refund amount is a decimal.
 */
namespace RalriVan.Shared.Models.Uber
{
    public record UberRefundRequest(string Reason, decimal Amount, string Notes);
}
