// Stand-in for the backend API, written for RalriVan: what an order takes from stock and gives
// back.
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Rules;

namespace DegustApi.Store;

/// <summary>
/// For the order endpoints, inside DataStore.Write. With the stock mode on, each line takes
/// quantity × (the product's recipe, or its resale item, plus each chosen option's recipe × the
/// option's quantity) as sale movements. "Block" refuses a sale that would take an item below zero
/// (409 sem_estoque) and takes nothing; both modes return warnings for the items that end at or
/// below their minimum.
/// </summary>
public static class StockLedger
{
    public static List<StockWarningResponse> Consume(DataStore s, Guid orderId, int orderNumber,
        IEnumerable<OrderProductResponse> lines, string userName, DateTimeOffset now)
    {
        if (s.StockMode == StockMode.Disabled)
            return [];

        var needs = Needs(s, lines);
        var items = needs.Keys.Select(id => s.StockItems.First(i => i.Id == id)).ToList();
        if (s.StockMode == StockMode.Block)
        {
            var missing = items.Where(i => i.Balance(s) < needs[i.Id])
                .Select(i => StockDisplay.Warning(new StockWarningResponse(i.Name, i.Balance(s), i.Unit))).ToList();
            if (missing.Count > 0)
                throw StockException.ThrowOutOfStock(string.Join(", ", missing));
        }

        foreach (var item in items)
            s.StockMovements.Add(new StockMovementRecord(Guid.NewGuid(), item.Id, StockMovementType.Sale, -needs[item.Id],
                null, orderId, orderNumber, userName, "", now));

        return [.. items
            .Where(i => StockDisplay.Level(i.Balance(s), i.MinimumQuantity) != StockLevel.Ok)
            .Select(i => new StockWarningResponse(i.Name, i.Balance(s), i.Unit))];
    }

    /// <summary>Gives back what is still taken by an order (a cancellation), as saleReturn movements.</summary>
    public static void Return(DataStore s, Guid orderId, int orderNumber, string userName, DateTimeOffset now)
    {
        var taken = s.StockMovements
            .Where(m => m.OrderId == orderId && m.Type is StockMovementType.Sale or StockMovementType.SaleReturn)
            .GroupBy(m => m.StockItemId)
            .Select(g => (Id: g.Key, Quantity: -g.Sum(m => m.Quantity)))
            .Where(x => x.Quantity > 0)
            .ToList();
        foreach (var (id, quantity) in taken)
            s.StockMovements.Add(new StockMovementRecord(Guid.NewGuid(), id, StockMovementType.SaleReturn, quantity,
                null, orderId, orderNumber, userName, "", now));
    }

    /// <summary>The quantity of each active stock item the lines use.</summary>
    public static Dictionary<Guid, decimal> Needs(DataStore s, IEnumerable<OrderProductResponse> lines)
    {
        var needs = new Dictionary<Guid, decimal>();
        void Add(Guid stockItemId, decimal quantity)
        {
            if (s.StockItems.Any(i => i.Id == stockItemId && i.Active))
                needs[stockItemId] = needs.GetValueOrDefault(stockItemId) + quantity;
        }

        foreach (var line in lines)
        {
            if (s.StockItems.FirstOrDefault(i => i.ProductId == line.Product.Id && i.Active) is { } resale)
                Add(resale.Id, line.Quantity);
            else
                foreach (var r in s.ProductRecipes.GetValueOrDefault(line.Product.Id) ?? [])
                    Add(r.StockItemId, r.Quantity * line.Quantity);
            foreach (var option in line.Items ?? [])
                foreach (var r in s.OptionRecipes.GetValueOrDefault(option.Id) ?? [])
                    Add(r.StockItemId, r.Quantity * option.Quantity * line.Quantity);
        }
        return needs;
    }
}
