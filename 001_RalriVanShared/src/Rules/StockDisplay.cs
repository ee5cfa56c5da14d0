/*
 * Turns stock items, quantities, movement types and modes into Portuguese display text, and grades
 * a quantity against its minimum. Units lists the selectable units in display order.
 */
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Stock;

namespace RalriVan.Shared.Rules;

public static class StockDisplay
{
    /// <summary>
    /// Items linked to a product are labelled as resale instead of showing their unit.
    /// </summary>
    public static string Label(StockItemResponse item) =>
        item.ProductId is not null ? $"{item.Name} (revenda)" : $"{item.Name} ({Unit(item.Unit)})";

    /// <summary>
    /// Unit and any unlisted value show "un".
    /// </summary>
    public static string Unit(StockUnit unit) => unit switch
    {
        StockUnit.Kilogram => "kg",
        StockUnit.Gram => "g",
        StockUnit.Liter => "L",
        StockUnit.Milliliter => "ml",
        _ => "un"
    };

    public static string UnitName(StockUnit unit) => unit switch
    {
        StockUnit.Kilogram => "Quilo (kg)",
        StockUnit.Gram => "Grama (g)",
        StockUnit.Liter => "Litro (L)",
        StockUnit.Milliliter => "Mililitro (ml)",
        _ => "Unidade (un)"
    };

    /// <summary>
    /// Uses group separators and up to three decimals with trailing zeros dropped, so 2.000 prints
    /// as "2" in BrazilCulture.Value.
    /// </summary>
    public static string Number(decimal quantity) => quantity.ToString("#,0.###", BrazilCulture.Value);

    public static string Quantity(decimal quantity, StockUnit unit) => $"{Number(quantity)} {Unit(unit)}";

    /// <summary>
    /// Only positive values get "+". Zero and negative values get the minus sign, and a negative
    /// value is printed by its absolute amount, so zero shows as "−0".
    /// </summary>
    public static string Signed(decimal quantity, StockUnit unit) =>
        quantity > 0 ? $"+{Quantity(quantity, unit)}" : $"−{Quantity(-quantity, unit)}";

    public static string Type(StockMovementType type) => type switch
    {
        StockMovementType.Purchase => "Entrada",
        StockMovementType.Adjustment => "Contagem",
        StockMovementType.Loss => "Perda",
        StockMovementType.Sale => "Venda",
        StockMovementType.SaleReturn => "Devolução de venda",
        _ => type.ToString()
    };

    public static string Mode(StockMode mode) => mode switch
    {
        StockMode.WarnOnly => "Só avisar",
        StockMode.Block => "Bloquear venda",
        _ => "Desligado"
    };

    /// <summary>
    /// Zero or less is Empty, anything up to and including the minimum is Low, and the rest is Ok:
    /// a quantity of 5 with a minimum of 5 is Low.
    /// </summary>
    public static StockLevel Level(decimal quantity, decimal minimum)
    {
        if (quantity <= 0)
        {
            return StockLevel.Empty;
        }

        return quantity <= minimum ? StockLevel.Low : StockLevel.Ok;
    }

    /// <summary>
    /// A positive quantity is shown as is. Zero shows "zerado". A negative quantity shows "zerado"
    /// followed by the negative amount.
    /// </summary>
    public static string Warning(StockWarningResponse warning) =>
        warning.Quantity > 0
            ? $"{warning.Name} ({Quantity(warning.Quantity, warning.Unit)})"
            : $"{warning.Name} (zerado{(warning.Quantity < 0 ? $", {Quantity(warning.Quantity, warning.Unit)}" : "")})";

    public static readonly StockUnit[] Units =
    [
        StockUnit.Unit, StockUnit.Kilogram, StockUnit.Gram, StockUnit.Liter, StockUnit.Milliliter
    ];
}
