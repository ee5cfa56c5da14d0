/*
 * Portuguese messages for banner lookup, duplicate titles and an end date that is not after the
 * start date.
 */
namespace RalriVan.Shared.Constants;

public static class BannerErrorMessage
{
    public const string BannerNotFound = "Banner não encontrado.";
    public const string BannerAlreadyExists = "Já existe um banner com este título.";
    public const string InvalidDateRange = "A data de término deve ser posterior à data de início.";
}
