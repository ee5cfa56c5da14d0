/*
 * Carries the new status and active flag for a table.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Table;

public record UpdateTableRequest(
    [Required] Enums.TableStatus Status,
    [Required] bool Active
);
