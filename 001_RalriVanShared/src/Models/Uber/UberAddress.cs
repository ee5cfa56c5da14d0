/*
 * Positional record holding a postal address whose street part is a list of lines.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Uber;

public record UberAddress(
  List<string> StreetAddress,
  string City,
  string State,
  string ZipCode,
  string Country
);
