/*
 * Carries only the number to give a newly created table.
 */
namespace RalriVan.Shared.Models.Table
{
    public record CreateTableRequest(int Number);
}
