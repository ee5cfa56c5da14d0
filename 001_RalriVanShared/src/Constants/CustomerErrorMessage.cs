/*
 * Portuguese messages for customer lookup, duplicate phone numbers, deletion blocked by existing
 * orders, and a saved delivery address that cannot be found.
 */
namespace RalriVan.Shared.Constants;

public static class CustomerErrorMessage
{
    public const string NotFoundMessage = "Cliente não encontrado.";
    public const string AlreadyExistsMessage = "Cliente já cadastrado com este telefone.";
    public const string HasOrdersMessage = "Este cliente tem pedidos e não pode ser excluído.";

    public const string SavedAddressNotFoundMessage =
        "Endereço salvo não encontrado. Informe o endereço de entrega.";
}
