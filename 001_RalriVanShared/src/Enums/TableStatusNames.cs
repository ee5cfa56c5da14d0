/*
 * Maps table availability states to Portuguese labels, or to the enum name otherwise.
 */
namespace RalriVan.Shared.Enums;

public static class TableStatusNames
{
    public static string Of(TableStatus status) => status switch
    {
        TableStatus.Available => "Disponível",
        TableStatus.Occupied => "Ocupada",
        TableStatus.Reserved => "Reservada",
        _ => status.ToString()
    };
}
