namespace RalriVan.Shared.Enums;
/// <summary>
/// Códigos de erro que o back-end retorna em <see cref="ErrorResponse"/>.
/// </summary>
public enum ErrorCode
{
    /// <summary>
    /// Internal is zero, so an ErrorResponse whose code was never set reads as Internal.
    /// </summary>
    Internal = 0,
    VersionConflict = 1,
    NotFound = 2,
    BadRequest = 3,
    Conflict = 4,
    Other = 5,
    Unauthorized = 6,
    ItemAlreadyExists = 7,
    UnprocessableEntity = 8,
    ExternalServiceError = 9,
    CashRegisterClosed = 10,
    TableUnavailable = 11,
    AccountDisabled = 12,
    OutOfStock = 13
}
