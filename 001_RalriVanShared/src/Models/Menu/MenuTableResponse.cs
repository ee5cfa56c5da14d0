/*
 * Positional record giving a table's number, status and active flag.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Menu
{
    public record MenuTableResponse(
        int Number,
        TableStatus Status,
        bool Active
    );
};
