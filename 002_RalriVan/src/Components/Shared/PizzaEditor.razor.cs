using System;
using System.Collections.Generic;
using System.Linq;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;



namespace RalriVan.Components.Shared;

public partial class PizzaEditor : ComponentBase
{
    /// <summary>iFood prices a mixed pizza itself, so the field is just left alone there.</summary>
    [Parameter] public bool SellsOnIFood { get; set; }
    [Parameter, EditorRequired] public PizzaForm Form { get; set; } = PizzaForm.New();
    private static readonly List<RuleOption> RuleOptions =
    [
        new(PizzaPriceRule.Highest, "Sabor mais caro"),
        new(PizzaPriceRule.Average, "Média dos sabores"),
    ];

    /// <summary>One size: an id that decides edits vs. new rows.</summary>
    public sealed class SizeRow
    {
        public Guid? Id { get; init; }
        public string Name { get; set; } = string.Empty;
        public int Slices { get; set; } = 8;
        public int MaxFlavors { get; set; } = 2;
        public bool Active { get; set; } = true;
    }

    /// <summary>One flavor / edge / crust and its price per size.</summary>
    public sealed class OptionRow
    {
        public Guid? Id { get; init; }
        public string? ImageUrl { get; init; }

        public Microsoft.AspNetCore.Components.Forms.IBrowserFile? NewImage { get; set; }
        public string? NewPreview { get; set; }
        public bool ImageRemoved { get; set; }
        /// <summary>Only a saved row can have its photo changed: a new one has no id yet.</summary>
        public bool PhotoChanged => Id.HasValue && (NewImage is not null || ImageRemoved);
        public string Name { get; set; } = string.Empty;
        public bool Active { get; set; } = true;
        /// <summary>One column per size, in size order. Null when that (size, item) pair has no price.</summary>
        public List<decimal?> Prices { get; set; } = [];
    }

    public sealed class PizzaForm
    {
        public PizzaPriceRule Rule { get; set; } = PizzaPriceRule.Highest;
        /// <summary>init-only because <see cref="PizzaPriceTable"/> keeps the same instances: it edits the rows,
        /// never swaps them. A new row is added through <see cref="AddSize"/> / <see cref="AddOption"/>.</summary>
        public List<SizeRow> Sizes { get; private init; } = [];
        public List<OptionRow> Flavors { get; private init; } = [];
        public List<OptionRow> Edges { get; private init; } = [];
        public List<OptionRow> Crusts { get; private init; } = [];

        public static PizzaForm New()
        {
            // Two slices rules hold for this default size: 8 slices and up to 2 flavors, from the
            // SizeRow defaults.
            var form = new PizzaForm { Sizes = [new() { Name = "Grande" }] };
            form.AddOption(form.Flavors);
            // The crust price is 0 for the single size, so a pizza has a crust at no extra charge
            // until prices are set.
            form.Crusts.Add(new OptionRow { Name = "Tradicional", Prices = [0m] });

            return form;
        }

        public static PizzaForm From(ProductResponse product)
        {
            var pizza = product.Pizza;
            // A product without pizza data opens as a fresh form with one size, one empty flavor
            // and a free "Tradicional" crust.
            if (pizza is null) return New();

            var items = (product.SideDishes ?? [])
                .Where(g => g.PizzaPart is not null)
                .SelectMany(g => (g.Items ?? []).Select(i => (part: g.PizzaPart!.Value, item: i)))
                .ToList();

            // A size whose item is missing from the side dishes is dropped, so later price columns
            // only follow the sizes that were kept.
            var sizes = pizza.Sizes
                .Select(s => (size: s, item: items.FirstOrDefault(x =>
                    x.part == PizzaPart.Size && x.item.Id == s.ItemId).item))
                .Where(x => x.item is not null)
                .Select(x => new SizeRow
                {
                    Id = x.item.Id, Name = x.item.Name ?? string.Empty,
                    Slices = x.size.Slices, MaxFlavors = x.size.MaxFlavors, Active = x.item.Active
                })
                .ToList();

            // Rows are sorted by name, so the order shown after loading can differ from the order
            // rows were added in.
            List<OptionRow> option(PizzaPart part) => items
                .Where(x => x.part == part)
                .OrderBy(x => x.item.Name)
                .Select(x => new OptionRow
                {
                    Id = x.item.Id, Name = x.item.Name ?? string.Empty, Active = x.item.Active,
                    // Carrying the URL in makes a save that doesn't touch the photo (PhotoChanged false → nothing sent)
                    // leave the stored image alone.
                    ImageUrl = x.item.ImageUrl,
                    Prices = sizes.Select(s => PizzaRules.PriceOf(pizza, s.Id!.Value, x.item.Id)).ToList()
                })
                .ToList();

            return new PizzaForm
            {
                Rule = pizza.Rule, Sizes = sizes,
                Flavors = option(PizzaPart.Flavor), Edges = option(PizzaPart.Edge), Crusts = option(PizzaPart.Crust)
            };
        }

        public void AddSize()
        {
            Sizes.Add(new SizeRow());
            foreach (var option in AllOptions) option.Prices.Add(null); // keep each column aligned with its size
        }

        public void RemoveSize(SizeRow size)
        {
            var index = Sizes.IndexOf(size);
            // A size that is not in the list is ignored, so the price columns stay as they are.
            if (index < 0) return;

            Sizes.RemoveAt(index);
            // Prices has one column per size, so the column at the same index goes too; skipping
            // this would shift every later price onto the wrong size.
            foreach (var option in AllOptions) option.Prices.RemoveAt(index);
        }

        /// <summary>
        /// A new row starts with one empty price per existing size, so its columns line up with
        /// Sizes from the start.
        /// </summary>
        public void AddOption(List<OptionRow> rows) =>
            rows.Add(new OptionRow { Prices = Sizes.Select(_ => (decimal?)null).ToList() });

        /// <summary>Half-and-half is the common deal: copy the first flavor's prices to the rest.</summary>
        public void CopyFirstFlavorPrices()
        {
            if (Flavors.Count == 0) return;
            // Each flavor gets its own copy of the list; sharing the first flavor's list would
            // make a later edit on one flavor change them all.
            foreach (var flavor in Flavors.Skip(1)) flavor.Prices = [.. Flavors[0].Prices];
        }

        /// <summary>Cheapest flavor price across this product's sizes: the card's "A partir de".</summary>
        public decimal? FromPrice => (from f in Flavors
                                      where f.Active
                                      from price in f.Prices.Select((price, i) => (price, i))
                                      where price.price is not null && Sizes[price.i].Active
                                      select price.price)
                                     .Min();

        /// <summary>
        /// Names are trimmed here only, so the form keeps the spaces while the user edits, and the
        /// saved names have none.
        /// </summary>
        public SavePizzaRequest ToRequest() => new(
            Rule,
            Sizes.Select(s => new PizzaSizeRequest(s.Id, s.Name.Trim(), s.Slices, s.MaxFlavors, s.Active)).ToList(),
            Options(Flavors), Options(Edges), Options(Crusts));

        private static List<PizzaOptionRequest> Options(IEnumerable<OptionRow> rows) =>
            rows.Select(r => new PizzaOptionRequest(r.Id, r.Name.Trim(), r.Prices.ToList(), r.Active)).ToList();

        /// <summary>
        /// Covers every priced row, so adding or removing a size updates flavors, edges and crusts
        /// together.
        /// </summary>
        private IEnumerable<OptionRow> AllOptions => Flavors.Concat(Edges).Concat(Crusts);
    }

    /// <summary>Combo rule. Syncfusion on this surface picks the text from a field settings child.</summary>
    private sealed record RuleOption(PizzaPriceRule Rule, string Name);
}
