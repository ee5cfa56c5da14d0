/*
 * Pairs a name with a selected flag; records compare by value.
 */
namespace RalriVan.Shared.Models.Auth;

public record SelectItem(string Name, bool Selected);
