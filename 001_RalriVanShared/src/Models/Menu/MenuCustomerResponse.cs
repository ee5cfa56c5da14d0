namespace RalriVan.Shared.Models.Menu;

/// <summary>
/// Dados já salvos do cliente reconhecido pelo telefone.
/// HasBirthday indica que existe uma data de aniversário cadastrada para esse
/// cliente (nunca envia a data em si).
/// </summary>
public record MenuCustomerResponse(
    string Name,
    MenuSavedAddressResponse Address,
    bool HasBirthday = false
);
