// Stand-in for the backend API, written for RalriVan: a stock item (ingredient or resale
// product) and its movements.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Stock;

namespace DegustApi.Store;

/// <summary>
/// The balance is never stored: it is the sum of the item's movements. A resale item names the
/// product it is sold as (the product's "control by unit").
/// </summary>
public sealed class StockItemRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public StockUnit Unit { get; set; } = StockUnit.Unit;
    public decimal MinimumQuantity { get; set; }
    public decimal Cost { get; set; }
    public bool Active { get; set; } = true;
    public Guid? ProductId { get; set; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    public decimal Balance(DataStore store) =>
        store.StockMovements.Where(m => m.StockItemId == Id).Sum(m => m.Quantity);

    public StockItemResponse ToResponse(DataStore store) => new(
        Id, Name, Unit, Balance(store), MinimumQuantity, Cost, Active, CreatedAt, UpdatedAt, ProductId);
}

/// <summary>One change of a balance, signed: + in, − out; an order's sale names the order.</summary>
public sealed record StockMovementRecord(
    Guid Id,
    Guid StockItemId,
    StockMovementType Type,
    decimal Quantity,
    decimal? UnitCost,
    Guid? OrderId,
    int? OrderNumber,
    string UserName,
    string Note,
    DateTimeOffset CreatedAt)
{
    public StockMovementResponse ToResponse(DataStore store)
    {
        var item = store.StockItems.First(i => i.Id == StockItemId);
        return new(Id, StockItemId, item.Name, item.Unit, Type, Quantity, UnitCost, OrderId, OrderNumber, UserName, Note, CreatedAt);
    }
}
