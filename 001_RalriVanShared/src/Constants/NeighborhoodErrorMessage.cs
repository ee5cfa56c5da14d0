/*
 * Portuguese messages for neighborhood lookup, names that must be unique within a city, missing
 * names, deletion blocked by past orders, and neighborhoods not available for delivery.
 */
namespace RalriVan.Shared.Constants;

public static class NeighborhoodErrorMessage
{
    public const string NotFoundMessage = "Bairro não encontrado.";
    public const string AlreadyExistsMessage = "Já existe um bairro com este nome nesta cidade.";
    /// <summary>
    /// Same text as CityErrorMessage.NotFoundMessage.
    /// </summary>
    public const string CityNotFoundMessage = "Cidade não encontrada.";
    public const string ValidationErrorMessage = "Informe o nome do bairro.";
    public const string InUseMessage = "Este bairro já foi usado em pedidos e não pode ser excluído.";
    public const string InactiveMessage = "Este bairro não está disponível para entrega.";
}
