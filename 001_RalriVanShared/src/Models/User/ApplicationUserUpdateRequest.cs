/*
 * Positional record carrying a user's editable fields: login, name, active flag, tax id and
 * address.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.User;

public record ApplicationUserUpdateRequest(
  string UserName,
  string Name,
  bool Active,
  string TaxId,
  string Address
);
