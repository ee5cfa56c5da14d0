namespace RalriVan.Shared.Constants;

/// <summary>
/// Portuguese messages for city lookup, duplicate and missing names, and the two stated reasons a
/// city cannot be deleted: it has neighborhoods, or it appears in the company address.
/// </summary>
public static class CityErrorMessage
{
    public const string NotFoundMessage = "Cidade não encontrada.";
    public const string AlreadyExistsMessage = "Já existe uma cidade com este nome.";
    public const string ValidationErrorMessage = "Informe o nome da cidade.";
    public const string HasNeighborhoodsMessage = "Esta cidade tem bairros cadastrados e não pode ser excluída.";
    public const string UsedByCompanyMessage = "Esta cidade está no endereço da empresa e não pode ser excluída.";
}
