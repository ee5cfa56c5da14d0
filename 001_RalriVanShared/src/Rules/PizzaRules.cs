using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;

namespace RalriVan.Shared.Rules;

/// <summary>Pizza customization rules, shared by the portal and the menu.</summary>
public static partial class PizzaRules
{
    /// <summary>The "from ..." word shown before a pizza's price.</summary>
    public const string FromLabel = "a partir de ";

    public static string GroupName(PizzaPart part) => part switch
    {
        PizzaPart.Size => "Tamanho",
        PizzaPart.Flavor => "Sabores",
        PizzaPart.Edge => "Borda",
        _ => "Massa"
    };

    /// <summary>The pizza's size listed for this size item, if any.</summary>
    public static PizzaSizeResponse? Size(PizzaResponse pizza, Guid sizeId) => pizza.Sizes.FirstOrDefault(s => s.ItemId == sizeId);

    /// <summary>An item's price under a size; null when the pair is not listed.</summary>
    public static decimal? PriceOf(PizzaResponse pizza, Guid sizeId, Guid itemId)
        => pizza.Prices.FirstOrDefault(p => p.SizeId == sizeId && p.ItemId == itemId)?.Price;

    /// <summary>How a pizza with more than one flavor counts: their average, otherwise the most expensive chosen flavor.</summary>
    public static decimal Combine(PizzaPriceRule rule, IReadOnlyCollection<decimal> flavorPrices) => flavorPrices.Count == 0 ? 0m
        : rule != PizzaPriceRule.Average ? flavorPrices.Max()
        : Math.Round(flavorPrices.Average(), 2, MidpointRounding.AwayFromZero);

    /// <summary>The word shown before this pizza's base price: "from" for a pizza, otherwise nothing.</summary>
    public static string PricePrefix(PizzaResponse pizza) => pizza is not null ? FromLabel : string.Empty;

    /// <summary>The cheapest flavor listing whose size and flavor are both active; null when none is listed under those.</summary>
    public static decimal? FromPrice(PizzaResponse pizza, IReadOnlySet<Guid> activeItems)
        => CheapestFlavor(pizza, p => activeItems.Contains(p.SizeId) && activeItems.Contains(p.ItemId));

    /// <summary>The cheapest chosenable flavor listing under a menu size (null when it has none listed).</summary>
    public static decimal? SizeFromPrice(PizzaResponse pizza, Guid sizeId, IEnumerable<SideDishResponse> menuGroups)
        => SizeFromPrice(pizza, sizeId, menuGroups.Where(g => g.PizzaPart == PizzaPart.Flavor).SelectMany(OptionDisplay.MenuItems).Select(i => i.Id));

    /// <summary>The cheapest price among this size's listings of the flavors (null when none is listed).</summary>
    public static decimal? SizeFromPrice(PizzaResponse pizza, Guid sizeId, IEnumerable<Guid> flavorIds)
    {
        // Materialized once so the filter below does a set lookup per listing instead of
        // re-enumerating the ids.
        var flavors = flavorIds.ToHashSet();
        return CheapestFlavor(pizza, p => p.SizeId == sizeId && flavors.Contains(p.ItemId));
    }

    /// <summary>The cheapest listing among the flavors matching the filter; null when none of those prices a flavor.</summary>
    private static decimal? CheapestFlavor(PizzaResponse pizza, Func<PizzaPriceResponse, bool> filter)
        => pizza.Prices.Where(p => p.Part == PizzaPart.Flavor && filter(p)).Min(p => (decimal?)p.Price);

    /// <summary>The size chosen on a portal/ordered pizza, told by its side dish among the size group's items.</summary>
    public static PizzaSizeResponse? ChosenSize(PizzaResponse? pizza, IEnumerable<SideDishResponse>? groups, IEnumerable<ItemResponse> chosen)
    {
        // With no pizza there is no size to tell; callers get null rather than a size from another
        // product.
        if (pizza is null) return null;
        var sizeGroups = (groups ?? []).Where(g => g.PizzaPart == PizzaPart.Size).Select(g => g.Id).ToHashSet();
        // Only the first chosen item in any size group counts; a second size pick is ignored here.
        var pick = chosen.FirstOrDefault(o => o.SideDishId is { } g && sizeGroups.Contains(g));
        return pick is null ? null : Size(pizza, pick.Id);
    }

    /// <summary>How many choices a group accepts on this pizza: a flavor group's by the chosen size, otherwise the group's own.</summary>
    public static int MaxSelection(SideDishResponse group, PizzaSizeResponse? size)
        => group.PizzaPart == PizzaPart.Flavor && size is not null ? size.MaxFlavors : group.MaxSelection;

    /// <summary>What a group's choice shows as: on a pizza's part group, its listing under the chosen size (0 for the size group,
    /// before a size is chosen, or when not listed); the option's own price otherwise.</summary>
    public static decimal ShownPrice(PizzaResponse pizza, SideDishResponse group, ItemResponse item, PizzaSizeResponse? size)
        => (pizza is not null && group.PizzaPart is not null)
            ? (group.PizzaPart != PizzaPart.Size && size is not null ? PriceOf(pizza, size.ItemId, item.Id) ?? 0 : 0)
            : item.Price;

    /// <summary>The choices that fit: the ones offered under the chosen size, and not over the size's flavor count.</summary>
    public static List<ItemResponse> Fit(PizzaResponse? pizza, IEnumerable<SideDishResponse>? groups, IEnumerable<ItemResponse> chosen)
    {
        // Copied first so the caller's sequence is enumerated once and a non-pizza product gets
        // every choice back unchanged.
        var pick = chosen.ToList();
        if (pizza is null) return pick;

        // ToDictionary throws on two groups with the same id, so group ids must be unique.
        var byId = (groups ?? []).ToDictionary(g => g.Id);
        var size = ChosenSize(pizza, byId.Values, pick);
        // Running count shared across the filter, so the size's MaxFlavors keeps the first flavors
        // in chosen order and drops later ones; with MaxFlavors 2 and three flavors, the third is
        // dropped.
        var flavors = 0;
        return pick.Where(o =>
        {
            // Choices outside any known group, outside pizza parts, or in the size group itself
            // are never filtered out.
            if (o.SideDishId is not { } gid || !byId.TryGetValue(gid, out var group) || group.PizzaPart is null or PizzaPart.Size) return true;
            if (!Offered(pizza, group, o, size)) return false;
            // Before a size is chosen, flavors are not capped by count.
            return group.PizzaPart == PizzaPart.Flavor && size is not null ? ++flavors <= size.MaxFlavors : true;
        }).ToList();
    }

    /// <summary>The groups that apply: non-pizza groups and the size group always, the other parts only after a size is chosen;
    /// a crust whose only choice is already chosen is hidden.</summary>
    public static List<SideDishResponse> ShownGroups(PizzaResponse? pizza, IReadOnlyList<SideDishResponse> groups, IReadOnlyCollection<ItemResponse> chosen)
    {
        // A non-pizza product shows all its groups as they are.
        if (pizza is null) return groups.ToList();
        var size = ChosenSize(pizza, groups, chosen);
        return groups.Where(g =>
        {
            if (g.PizzaPart is null or PizzaPart.Size) return true;
            // Flavor, edge and crust wait for a size, because their listings and prices depend on
            // it.
            if (size is null) return false;
            if (g.PizzaPart != PizzaPart.Crust) return true;
            var only = OnlyChoice(pizza, g, size);
            // A crust with one choosable option already picked (e.g. by AutoPick) is hidden, as
            // there is nothing left to decide.
            return only is null || !chosen.Any(o => o.SideDishId == g.Id && o.Id == only.Id);
        }).ToList();
    }

    /// <summary>Chooses on its own what is no choice: a size or crust group left empty that has a single choosable listing under
    /// the chosen size gets that listing added.</summary>
    public static List<ItemResponse> AutoPick(PizzaResponse? pizza, IReadOnlyList<SideDishResponse> groups, IEnumerable<ItemResponse> chosen)
    {
        var pick = chosen.ToList();
        if (pizza is null) return pick;

        // Size groups run before crust groups, so a size auto-picked here is already in pick when
        // the crust's only choice is looked up under it.
        foreach (var g in groups.Where(g => g.PizzaPart is PizzaPart.Size or PizzaPart.Crust).OrderBy(g => g.PizzaPart))
        {
            // ChosenSize is read again each pass so it sees an item added earlier in this loop;
            // groups already holding a choice are left alone.
            if (OptionDisplay.CountIn(g, pick) == 0 && OnlyChoice(pizza, g, ChosenSize(pizza, groups, pick)) is { } only)
                pick.Add(OptionDisplay.Chosen(g, only, 1));
        }
        // Existing choices are kept; auto-picked items are only appended.
        return pick;
    }

    /// <summary>Whether a choice is sold under the chosen size: a size by the pizza's own sizes; a flavor, edge or crust by its
    /// listing under the size (before a size is chosen, every one passes); a non-pizza choice always.</summary>
    public static bool Offered(PizzaResponse? pizza, SideDishResponse group, ItemResponse item, PizzaSizeResponse? size)
        => pizza is null || group.PizzaPart is null
            || (group.PizzaPart == PizzaPart.Size ? Size(pizza, item.Id) is not null
                : size is null || PriceOf(pizza, size.ItemId, item.Id) is not null);

    /// <summary>A required group's only choosable listing under the size: offered and not sold out; null otherwise.</summary>
    private static ItemResponse? OnlyChoice(PizzaResponse pizza, SideDishResponse group, PizzaSizeResponse? size)
        => group.MinSelection > 0 && OptionDisplay.MenuItems(group).Where(i => !i.SoldOut && Offered(pizza, group, i, size)).ToList() is { Count: 1 } one ? one[0] : null;

    /// <summary>Prices a pizza whose choices are already resolved to items: the chosen size carries the flavors' combined price,
    /// each flavor 0, and each other item its listing under the size. Invalid choices return the problem; lenient pricing goes on
    /// and prices what is listed.</summary>
    public static PizzaPricing Price(PizzaResponse pizza, IReadOnlyCollection<PizzaPick> picks, bool lenient = false)
    {
        var prices = new Dictionary<Guid, decimal>();
        var sizes = picks.Where(p => p.Part == PizzaPart.Size).ToList();
        // Exactly one size pick with quantity 1 sets the size; two sizes or a doubled size leave
        // it null.
        var size = sizes.Count == 1 && sizes[0].Quantity == 1 ? Size(pizza, sizes[0].ItemId) : null;
        // Checks run in this order, so only the first problem found is reported; prices is still
        // empty at that point.
        if (size is null && !lenient) return new(PizzaProblem.MissingSize, prices);
        if (picks.Any(p => p.Quantity != 1) && !lenient) return new(PizzaProblem.RepeatedChoice, prices);

        var chosenFlavors = picks.Where(p => p.Part == PizzaPart.Flavor).ToList();
        // Lenient mode skips every check and prices whatever is listed, with unlisted items at 0.
        if (chosenFlavors.Count == 0 && !lenient) return new(PizzaProblem.MissingFlavor, prices);
        if (size is not null && chosenFlavors.Count > size.MaxFlavors && !lenient) return new(PizzaProblem.TooManyFlavors, prices);

        var flavors = new List<decimal>();
        foreach (var pick in picks.Where(p => p.Part != PizzaPart.Size))
        {
            // Without a size no listing can be found, so under lenient every non-size item prices
            // at 0.
            var price = size is not null ? PriceOf(pizza, size.ItemId, pick.ItemId) : null;
            if (price is null && !lenient) return new(PizzaProblem.UnavailableInSize, prices);
            if (pick.Part == PizzaPart.Flavor)
            {
                // An unlisted flavor adds nothing to the combination, so lenient pricing combines
                // only the listed flavors.
                if (price is { } p) flavors.Add(p);
                // A flavor's own line is 0 because its price is carried by the size line below, so
                // the total is not counted twice.
                prices[pick.ItemId] = 0m;
            }
            else
                prices[pick.ItemId] = price ?? 0m;
        }
        // Sizes are priced last so the flavors collected above are complete; with flavors 30 and
        // 40, Average makes the size 35, otherwise 40, and any extra size pick gets 0.
        foreach (var pick in sizes)
            prices[pick.ItemId] = size is not null && pick.ItemId == size.ItemId ? Combine(pizza.Rule, flavors) : 0m;
        return new(null, prices);
    }
}
