using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Menu;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests;

/// <summary>A pizza with two sizes (M: up to 2 flavors, L: up to 3); Portuguesa and the thick crust are sold only in L.</summary>
public class PizzaOptionTests
{
    static readonly DateTimeOffset Created = new(2025, 1, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// The number fills the last twelve digits, so G(701) ends in 000000000701; other test classes
    /// use it too.
    /// </summary>
    internal static Guid G(int n) => new($"00000000-0000-0000-0000-{n:D12}");

    static ItemResponse Item(int id, string name, decimal price = 0m, bool active = true, bool soldOut = false)
        => new(G(id), name, active, Created, null, price, SoldOut: soldOut);

    static SideDishResponse Group(int id, string name, PizzaPart? part, int min, int max, params ItemResponse[] items)
        => new(G(id), name, true, [.. items], Created, null, min, max, PizzaPart: part);

    static readonly ItemResponse M = Item(1, "Média"), L = Item(2, "Grande");
    static readonly ItemResponse C = Item(11, "Calabresa"), F = Item(12, "Frango"), P = Item(13, "Portuguesa");
    static readonly ItemResponse E = Item(21, "Catupiri");
    static readonly ItemResponse T = Item(31, "Fina"), K = Item(32, "Grossa");
    static readonly ItemResponse Bacon = Item(41, "Bacon", 4.50m);

    static readonly SideDishResponse SizeGroup = Group(101, "Tamanho", PizzaPart.Size, 1, 1, M, L);
    static readonly SideDishResponse FlavorGroup = Group(102, "Sabores", PizzaPart.Flavor, 1, 3, C, F, P);
    static readonly SideDishResponse EdgeGroup = Group(103, "Borda", PizzaPart.Edge, 0, 1, E);
    static readonly SideDishResponse CrustGroup = Group(104, "Massa", PizzaPart.Crust, 1, 1, T, K);
    static readonly SideDishResponse ExtraGroup = Group(105, "Adicionais", null, 0, 0, Bacon);
    static readonly SideDishResponse[] Groups = [SizeGroup, FlavorGroup, EdgeGroup, CrustGroup, ExtraGroup];

    /// <summary>
    /// M prices no Portuguesa and no thick crust, so choosing either in M is unavailable.
    /// </summary>
    static PizzaResponse Pizza(PizzaPriceRule rule = PizzaPriceRule.Average) => new(rule,
        [new(M.Id, 6, 2), new(L.Id, 8, 3)],
        [
            new(M.Id, C.Id, PizzaPart.Flavor, 40m), new(M.Id, F.Id, PizzaPart.Flavor, 50m),
            new(M.Id, E.Id, PizzaPart.Edge, 8m), new(M.Id, T.Id, PizzaPart.Crust, 0m),
            new(L.Id, C.Id, PizzaPart.Flavor, 55m), new(L.Id, F.Id, PizzaPart.Flavor, 65m),
            new(L.Id, P.Id, PizzaPart.Flavor, 60m), new(L.Id, E.Id, PizzaPart.Edge, 10m),
            new(L.Id, T.Id, PizzaPart.Crust, 0m), new(L.Id, K.Id, PizzaPart.Crust, 5m),
        ]);

    /// <summary>
    /// Marks the item as chosen in the group, with the quantity.
    /// </summary>
    static ItemResponse In(SideDishResponse group, ItemResponse item, int quantity = 1) => OptionDisplay.Chosen(group, item, quantity);

    static Guid[] Ids(IEnumerable<ItemResponse> items) => items.Select(i => i.Id).ToArray();

    /// <summary>
    /// Average (40 + 50) / 2 = 45, plus the edge's 8 = 53. Highest takes 50, giving 58. Flavors
    /// show 0 because their price sits on the size.
    /// </summary>
    [Theory]
    [InlineData(PizzaPriceRule.Average, 45, 53)]
    [InlineData(PizzaPriceRule.Highest, 50, 58)]
    public void Price_puts_the_combined_flavors_on_the_size_and_lists_the_rest_under_it(PizzaPriceRule rule, decimal size, decimal total)
    {
        var pricing = PizzaRules.Price(Pizza(rule),
        [
            new(PizzaPart.Size, M.Id), new(PizzaPart.Flavor, C.Id), new(PizzaPart.Flavor, F.Id),
            new(PizzaPart.Edge, E.Id), new(PizzaPart.Crust, T.Id),
        ]);

        Assert.Null(pricing.Problem);
        Assert.Equal(size, pricing.Prices[M.Id]);
        Assert.Equal(0m, pricing.Prices[C.Id]);
        Assert.Equal(0m, pricing.Prices[F.Id]);
        Assert.Equal(8m, pricing.Prices[E.Id]);
        Assert.Equal(0m, pricing.Prices[T.Id]);
        Assert.Equal(total, pricing.Total);
    }

    [Fact]
    public void Combine_rounds_the_average_half_away_from_zero()
    {
        // (30 + 40.01) / 2 = 35.005 → 35.01. No flavors combine to 0.
        Assert.Equal(35.01m, PizzaRules.Combine(PizzaPriceRule.Average, [30m, 40.01m]));
        Assert.Equal(40.01m, PizzaRules.Combine(PizzaPriceRule.Highest, [30m, 40.01m]));
        Assert.Equal(0m, PizzaRules.Combine(PizzaPriceRule.Average, []));
    }

    /// <summary>
    /// Two sizes, or one size with quantity 2, count as no size. A flavor with quantity 2 is a
    /// repeat. Three flavors pass M's limit of two.
    /// </summary>
    public static TheoryData<PizzaPick[], PizzaProblem> Problems => new()
    {
        { [new(PizzaPart.Flavor, C.Id)], PizzaProblem.MissingSize },
        { [new(PizzaPart.Size, M.Id), new(PizzaPart.Size, L.Id), new(PizzaPart.Flavor, C.Id)], PizzaProblem.MissingSize },
        { [new(PizzaPart.Size, M.Id, 2), new(PizzaPart.Flavor, C.Id)], PizzaProblem.MissingSize },
        { [new(PizzaPart.Size, M.Id), new(PizzaPart.Flavor, C.Id, 2)], PizzaProblem.RepeatedChoice },
        { [new(PizzaPart.Size, M.Id), new(PizzaPart.Edge, E.Id)], PizzaProblem.MissingFlavor },
        { [new(PizzaPart.Size, M.Id), new(PizzaPart.Flavor, C.Id), new(PizzaPart.Flavor, F.Id), new(PizzaPart.Flavor, P.Id)], PizzaProblem.TooManyFlavors },
        { [new(PizzaPart.Size, M.Id), new(PizzaPart.Flavor, P.Id)], PizzaProblem.UnavailableInSize },
        { [new(PizzaPart.Size, M.Id), new(PizzaPart.Flavor, C.Id), new(PizzaPart.Crust, K.Id)], PizzaProblem.UnavailableInSize },
    };

    [Theory]
    [MemberData(nameof(Problems))]
    public void Price_reports_the_first_problem(PizzaPick[] picks, PizzaProblem problem)
    {
        Assert.Equal(problem, PizzaRules.Price(Pizza(), picks).Problem);
    }

    [Fact]
    public void Lenient_price_combines_only_listed_flavors_and_prices_unlisted_items_at_zero()
    {
        // Portuguesa is not priced in M, so only Calabresa's 40 sits on the size, plus the edge's
        // 8 = 48. Without a size, both picks are still listed, at 0.
        var pricing = PizzaRules.Price(Pizza(),
            [new(PizzaPart.Size, M.Id), new(PizzaPart.Flavor, C.Id), new(PizzaPart.Flavor, P.Id), new(PizzaPart.Edge, E.Id)], lenient: true);
        var sizeless = PizzaRules.Price(Pizza(), [new(PizzaPart.Flavor, C.Id), new(PizzaPart.Edge, E.Id)], lenient: true);

        Assert.Null(pricing.Problem);
        Assert.Equal(48m, pricing.Total);
        Assert.Equal(40m, pricing.Prices[M.Id]);
        Assert.Equal(0m, pricing.Prices[P.Id]);
        Assert.Null(sizeless.Problem);
        Assert.Equal(0m, sizeless.Total);
        Assert.Equal(2, sizeless.Prices.Count);
    }

    [Fact]
    public void Offered_checks_sizes_against_the_pizza_and_other_parts_against_the_chosen_size()
    {
        var pizza = Pizza();
        var medium = PizzaRules.Size(pizza, M.Id);

        // Calabresa is not a size. Portuguesa is not sold in M, but with no size yet it is
        // offered. Groups with no pizza part, and a null pizza, offer everything.
        Assert.True(PizzaRules.Offered(pizza, SizeGroup, L, medium));
        Assert.False(PizzaRules.Offered(pizza, SizeGroup, C, null));
        Assert.False(PizzaRules.Offered(pizza, FlavorGroup, P, medium));
        Assert.True(PizzaRules.Offered(pizza, FlavorGroup, P, null));
        Assert.True(PizzaRules.Offered(pizza, ExtraGroup, Bacon, medium));
        Assert.True(PizzaRules.Offered(null, FlavorGroup, P, medium));
    }

    [Fact]
    public void Fit_drops_choices_not_sold_in_the_size_and_flavors_over_its_count()
    {
        var pizza = Pizza();
        // Portuguesa is not sold in M, so it is dropped without taking one of M's two flavor slots.
        var chosen = new[]
        {
            In(SizeGroup, M), In(FlavorGroup, P), In(FlavorGroup, C), In(FlavorGroup, F),
            In(EdgeGroup, E), In(CrustGroup, K), In(ExtraGroup, Bacon),
        };
        // Calabresa and Frango fill M's two slots. The thick crust is not sold in M. The extra has
        // no pizza part and always stays.
        Assert.Equal(Ids([M, C, F, E, Bacon]), Ids(PizzaRules.Fit(pizza, Groups, chosen)));

        // In L (three flavors) the same choices all fit.
        chosen[0] = In(SizeGroup, L);
        Assert.Equal(Ids([L, P, C, F, E, K, Bacon]), Ids(PizzaRules.Fit(pizza, Groups, chosen)));

        // Before a size is chosen nothing is capped.
        var sizeless = new[] { In(FlavorGroup, P), In(FlavorGroup, C), In(FlavorGroup, F), In(CrustGroup, K) };
        Assert.Equal(Ids([P, C, F, K]), Ids(PizzaRules.Fit(pizza, Groups, sizeless)));
    }

    [Fact]
    public void AutoPick_adds_the_only_choosable_size_and_crust_and_ShownGroups_hides_what_is_decided()
    {
        var pizza = Pizza();

        // Only the thin crust is priced in M, so it is added under the crust group. L prices both
        // crusts, so nothing is added there.
        var medium = PizzaRules.AutoPick(pizza, Groups, [In(SizeGroup, M)]);
        Assert.Equal(Ids([M, T]), Ids(medium));
        Assert.Equal(CrustGroup.Id, medium[1].SideDishId);
        Assert.Equal(Ids([L]), Ids(PizzaRules.AutoPick(pizza, Groups, [In(SizeGroup, L)])));

        // A sold-out thick crust leaves only the thin one in L.
        var soldOutCrust = CrustGroup with { Items = [T, K with { SoldOut = true }] };
        Assert.Equal(Ids([L, T]), Ids(PizzaRules.AutoPick(pizza, [SizeGroup, soldOutCrust], [In(SizeGroup, L)])));

        // With L inactive the size is picked first, then the crust under it.
        var onlyMedium = SizeGroup with { Items = [M, L with { Active = false }] };
        // The crust group comes first in the list, yet the size is still picked before it.
        Assert.Equal(Ids([M, T]), Ids(PizzaRules.AutoPick(pizza, [CrustGroup, onlyMedium], [])));

        // Before a size, only the size group and groups with no pizza part show. In M the crust is
        // decided, so its group is hidden. In L every group shows.
        Assert.Equal([SizeGroup, ExtraGroup], PizzaRules.ShownGroups(pizza, Groups, []));
        Assert.Equal([SizeGroup, FlavorGroup, EdgeGroup, ExtraGroup], PizzaRules.ShownGroups(pizza, Groups, medium));
        Assert.Equal(Groups, PizzaRules.ShownGroups(pizza, Groups, [In(SizeGroup, L)]));
    }

    [Fact]
    public void Current_validates_a_pizza_and_prices_it_from_the_menu()
    {
        var product = new MenuProductResponse(G(900), "Pizza", "", 30m, "", null,
            [SizeGroup, FlavorGroup, EdgeGroup, CrustGroup], SaleChannel.All, Pizza: Pizza());
        // Whatever price the client sent is replaced by the pizza rules.
        var chosen = new[] { In(SizeGroup, M), In(FlavorGroup, C) with { Price = 99m }, In(FlavorGroup, F), In(CrustGroup, T) };

        var options = OptionDisplay.Current(product, chosen);

        Assert.NotNull(options);
        // Average of 40 and 50 on the size. The product's own 30 does not add to the pizza's 45.
        Assert.Equal([45m, 0m, 0m, 0m], options.Select(o => o.Price));
        Assert.Equal(45m, OptionDisplay.UnitPrice(OptionDisplay.BasePrice(product), options));
        // Portuguesa is not sold in M.
        Assert.Null(OptionDisplay.Current(product, [In(SizeGroup, M), In(FlavorGroup, P), In(CrustGroup, T)]));
    }

    [Fact]
    public void Current_checks_groups_items_repeats_and_limits()
    {
        var a1 = Item(51, "Mal passada", 0m);
        var a2 = Item(52, "Ao ponto", 1m);
        var a3 = Item(53, "Bem passada", 2m);
        var off = Item(54, "Crua", active: false);
        var required = Group(201, "Ponto", null, 1, 2, a1, a2, a3, off);
        var repeatable = Group(202, "Molhos", null, 0, 0, Bacon) with { RepeatOptions = true };
        var inactive = Group(203, "Antigo", null, 0, 0, Item(55, "Velho")) with { Active = false };
        // Required, but every item is off: hidden from the menu, so it asks for no choice.
        var emptied = Group(204, "Tempero", null, 1, 1, Item(56, "Sal", active: false));
        var product = new MenuProductResponse(G(901), "Picanha", "", 60m, "", null,
            [required, repeatable, inactive, emptied], SaleChannel.All);

        // Price and name come from the menu, not from what was sent: 60 + 1 + 5 × 4.50 = 83.50.
        var ok = OptionDisplay.Current(product, [In(required, a2 with { Price = 0m, Name = "x" }), In(repeatable, Bacon, 5)]);
        Assert.NotNull(ok);
        Assert.Equal(["Ao ponto", "Bacon"], ok.Select(o => o.Name));
        Assert.Equal(83.50m, OptionDisplay.UnitPrice(OptionDisplay.BasePrice(product), ok));

        // Each case breaks one rule in turn: the required choice missing; a repeat in a group
        // without repeats; three choices over a maximum of two; an inactive item; an inactive
        // group; an item not marked as chosen in any group.
        Assert.Null(OptionDisplay.Current(product, []));
        Assert.Null(OptionDisplay.Current(product, [In(required, a1, 2)]));
        Assert.Null(OptionDisplay.Current(product, [In(required, a1), In(required, a2), In(required, a3)]));
        Assert.Null(OptionDisplay.Current(product, [In(required, a1), In(required, off)]));
        Assert.Null(OptionDisplay.Current(product, [In(required, a1), In(inactive, inactive.Items[0])]));
        Assert.Null(OptionDisplay.Current(product, [In(required, a1), Bacon]));
    }

    [Fact]
    public void MenuGroups_orders_pizza_parts_then_highlighted_then_required_and_drops_empty_groups()
    {
        var plain = Group(301, "Adicionais", null, 0, 0, Bacon);
        var required = Group(302, "Ponto", null, 1, 1, Item(61, "Ao ponto"));
        var highlighted = Group(303, "Destaque", null, 0, 0, Item(62, "Cheddar")) with { Highlight = true };
        var empty = Group(304, "Vazio", null, 1, 1, Item(63, "Fora", active: false));
        var inactive = Group(305, "Inativo", null, 1, 1, Item(64, "Algo")) with { Active = false };
        var product = new MenuProductResponse(G(902), "X", "", 10m, "", null,
            [plain, required, FlavorGroup, SizeGroup, highlighted, empty, inactive], SaleChannel.All);

        // Size comes before flavor whatever the listed order, then highlighted, then required,
        // then the rest. Groups with no active item, or inactive themselves, are dropped.
        Assert.Equal([SizeGroup, FlavorGroup, highlighted, required, plain], OptionDisplay.MenuGroups(product));
    }

    [Fact]
    public void Option_texts_prices_key_and_choices()
    {
        var sauce = In(ExtraGroup, Bacon, 2);
        var edge = In(EdgeGroup, E with { Price = 8m }) with { Highlight = true };

        // ICU versions differ on the space after "R$" (plain or no-break).
        Assert.Equal("2× Bacon +R$ 9,00", OptionDisplay.WithPrice(sauce).Replace('\u00a0', ' '));
        // An item with no price shows no price.
        Assert.Equal("Catupiri", OptionDisplay.WithPrice(In(EdgeGroup, E)));
        // Highlighted options come first.
        Assert.Equal(Ids([E, Bacon]), Ids(OptionDisplay.Ordered([sauce, edge])));
        // 20 + 9 + 8 = 37; ChargedBase takes the same 17 back off.
        Assert.Equal(37m, OptionDisplay.UnitPrice(20m, [sauce, edge]));
        Assert.Equal(20m, OptionDisplay.ChargedBase(37m, [sauce, edge]));
        // Entries go in group order, and "xN" is added only above 1, so the quantity is part of
        // the key.
        Assert.Equal(
            $"{EdgeGroup.Id}:{E.Id},{ExtraGroup.Id}:{Bacon.Id}x2",
            OptionDisplay.Key([sauce, edge]));
        Assert.NotEqual(OptionDisplay.Key([sauce]), OptionDisplay.Key([In(ExtraGroup, Bacon, 3)]));
        // Items not chosen in a group are skipped; when none is left the result is null.
        Assert.Equal([new OptionChoice(ExtraGroup.Id, Bacon.Id, 2)], OptionDisplay.Choices([sauce, Bacon]));
        Assert.Null(OptionDisplay.Choices([Bacon]));
    }

    [Fact]
    public void Pizza_is_never_sold_on_99Food()
    {
        Assert.True(SaleChannelRules.SellsPizza(SaleChannel.Delivery));
        // The 99Food flag alone rules pizza out, and with no channel nothing sells pizza.
        Assert.False(SaleChannelRules.SellsPizza(SaleChannel.Counter | SaleChannel.Food99));
        Assert.False(SaleChannelRules.SellsPizza(SaleChannel.None));
        Assert.Equal(SaleChannel.Counter, SaleChannelRules.ForPizza(SaleChannel.Counter | SaleChannel.Food99));
        // Dropping 99Food from 99Food alone leaves the other four channels.
        Assert.Equal(SaleChannel.Counter | SaleChannel.Table | SaleChannel.Delivery | SaleChannel.IFood, SaleChannelRules.ForPizza(SaleChannel.Food99));
    }
}
