/*
 * Immutable record holding the user name, name, password, tax ID and address.
 */
namespace RalriVan.Shared.Models.Auth;

public record RegisterRequest(string UserName, string Name, string Password, string TaxId, string Address);
