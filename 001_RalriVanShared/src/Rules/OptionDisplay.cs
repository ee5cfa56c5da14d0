using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Menu;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;
using System.Linq;

namespace RalriVan.Shared.Rules
{
    /// <summary>
    /// Regras de exibição das escolhas (opcionais/bordas) associadas a um produto. Opções
    /// marcadas como <see cref="ItemResponse.Highlight"/> são o que o produto "já traz" (ex.:
    /// borda da pizza) e vêm primeiro; as demais aparecem com o preço quando somadas.
    /// </summary>
    public static class OptionDisplay
    {
        /// <summary>Opções marcadas em destaque.</summary>
        public static List<ItemResponse> Highlighted(IEnumerable<ItemResponse>? items) =>
            items?.Where(i => i.Highlight).ToList() ?? [];

        /// <summary>Opções em cinza: não destacadas, sem depender de flags pré-calculadas.</summary>
        public static List<ItemResponse> Extras(IEnumerable<ItemResponse>? items) =>
            items?.Where(i => !i.Highlight).ToList() ?? [];

        /// <summary>Todas as opções, destacadas primeiro.</summary>
        public static List<ItemResponse> Ordered(IEnumerable<ItemResponse>? items)
        {
            // Each part keeps its input order. Items are read twice, so a one-shot sequence would
            // leave the extras empty.
            var highlighted = Highlighted(items);
            var extras = Extras(items);
            return [.. highlighted, .. extras];
        }

        /// <summary>Nomes das opções em destaque (já vêm na pizza), com preço quando aplicável.</summary>
        public static List<string> HighlightTexts(IEnumerable<ItemResponse>? items, bool withPrices = true) =>
            Highlighted(items).Select(i => withPrices ? WithPrice(i) : Text(i)).ToList();

        /// <summary>Texto da opção com a quantidade na frente ("2× Borda de catupiri").</summary>
        public static string Text(ItemResponse item) => Text(item.Name, item.Quantity);

        /// <summary>
        /// A quantity of 1 or less shows the bare name; a null name gives an empty string rather
        /// than "null".
        /// </summary>
        public static string Text(string? name, int quantity) =>
            quantity > 1 ? $"{quantity}× {name}" : name ?? string.Empty;

        /// <summary>Valor cobrado pela opção, multiplicado pela quantidade.</summary>
        public static decimal Total(ItemResponse item) => item.Price * item.Quantity;

        /// <summary>Nome da opção, com o acréscimo quando há preço.</summary>
        public static string WithPrice(ItemResponse item) => WithPrice(Text(item), Total(item));

        /// <summary>
        /// A zero or negative total shows no price. For example, 2 × 4.50 shows "+R$ 9,00" under
        /// the Brazilian culture.
        /// </summary>
        public static string WithPrice(string? name, decimal price) =>
            price > 0 ? $"{name} +{price.ToString("C", BrazilCulture.Value)}" : name ?? string.Empty;

        /// <summary>Preço unitário do produto: base mais a soma das opções (grupo "Produto é
        /// composto por" do Restaurant Admin), cada uma multiplicada pela própria quantidade.</summary>
        public static decimal UnitPrice(decimal basePrice, IEnumerable<ItemResponse>? options) =>
            basePrice + (options?.Sum(Total) ?? 0m);

        // Produto tipo Pizza não tem preço base próprio: o preço vem das opções escolhidas.
        public static decimal BasePrice(ProductResponse product) =>
            product.Pizza != null ? 0m : product.Price;

        /// <summary>
        /// A pizza's base is zero even if Price is set, so UnitPrice then equals just the sum of
        /// its options.
        /// </summary>
        public static decimal BasePrice(MenuProductResponse product) =>
            product.Pizza != null ? 0m : product.Price;

        /// <summary>Preço base efetivo da linha — unitário menos as opções que compõem o produto.</summary>
        public static decimal ChargedBase(decimal unitPrice, IEnumerable<ItemResponse>? options) =>
            unitPrice - (options?.Sum(Total) ?? 0m);

        // O cardápio do produto ("Produto é composto por"): os grupos SideDish que ele referencia, na
        // ordem em que o Restaurant Admin os organizou — os destacados na frente.
        public static List<SideDishResponse> MenuGroups(ProductResponse product) =>
            MenuGroups(product.SideDishes);

        /// <summary>
        /// Only active groups with at least one active item appear, so NeedsChoice ignores required
        /// groups that are empty.
        /// </summary>
        public static List<SideDishResponse> MenuGroups(MenuProductResponse product) =>
            MenuGroups(product.SideDishes);

        // O produto exige escolha quando algum grupo do cardápio tem seleção mínima.
        public static bool NeedsChoice(MenuProductResponse product) =>
            MenuGroups(product).Any(g => g.MinSelection > 0);

        /// <summary>
        /// Groups with a PizzaPart come first, ordered by that value. Groups without one sort last
        /// via int.MaxValue. Within each, highlighted groups come before required ones, and the
        /// original index keeps the admin's order as the final tie-break.
        /// </summary>
        private static List<SideDishResponse> MenuGroups(IEnumerable<SideDishResponse>? groups) =>
            (groups ?? [])
                .Where(g => g.Active && (g.Items ?? []).Any(i => i.Active))
                .Select((g, index) => (Group: g, Order: index))
                .OrderBy(x => (int?)x.Group.PizzaPart ?? int.MaxValue)
                .ThenByDescending(x => x.Group.Highlight)
                // Os grupos que o cliente precisa decidir vêm antes dos opcionais de adicionar —
                // o cardápio do produto é organizado a partir deles.
                .ThenByDescending(x => x.Group.MinSelection > 0)
                .ThenBy(x => x.Order)
                .Select(x => x.Group)
                .ToList();

        /// <summary>Itens ativos de um grupo, na ordem em que foram organizados.</summary>
        public static List<ItemResponse> MenuItems(SideDishResponse group) =>
            (group.Items ?? []).Where(i => i.Active).ToList();

        /// <summary>Opção que o cliente escolhe num grupo do cardápio do produto (com a quantidade,
        /// quando o grupo repete as opções).</summary>
        public static ItemResponse Chosen(SideDishResponse group, ItemResponse item, int quantity = 1) =>
            item with
            {
                SideDishId = group.Id,
                SideDishName = group.Name,
                Highlight = group.Highlight,
                Quantity = quantity
            };

        /// <summary>Quantidade de opções já escolhidas num grupo.</summary>
        public static int CountIn(SideDishResponse group, IEnumerable<ItemResponse> chosen) =>
            chosen.Where(o => o.SideDishId == group.Id).Sum(o => o.Quantity);

        // As escolhas do cliente validadas contra o cardápio do produto: só grupos e itens ativos,
        // quantidade maior que 1 só onde o grupo repete as opções, mínimos e máximos de cada grupo
        // respeitados e, nas pizzas, o preço calculado pelas regras de pizza. Quando algo não bate
        // com as regras do cardápio, devolve null.

        public static List<ItemResponse>? Current(ProductResponse product, IEnumerable<ItemResponse> chosen) =>
            Current(product.SideDishes, product.Pizza, chosen);

        /// <summary>
        /// Returns null when any choice breaks the menu rules, and an empty list when nothing was
        /// chosen and nothing is required.
        /// </summary>
        public static List<ItemResponse>? Current(MenuProductResponse product, IEnumerable<ItemResponse> chosen) =>
            Current(product.SideDishes, product.Pizza, chosen);

        /// <summary>
        /// Validation runs in two passes. Each chosen option is checked against the active groups
        /// first, then every active group's count is compared with its limits, so a group with
        /// MinSelection &gt; 0 and nothing chosen still fails.
        /// </summary>
        private static List<ItemResponse>? Current(
            IEnumerable<SideDishResponse>? sideDishes, PizzaResponse? pizza, IEnumerable<ItemResponse> chosen)
        {
            var groups = (sideDishes ?? []).Where(g => g.Active && MenuItems(g).Count != 0).ToList();
            var options = new List<ItemResponse>();
            foreach (var option in chosen)
            {
                // An option whose SideDishId is null, or names an inactive or unknown group,
                // matches nothing here and makes the whole choice invalid.
                var group = groups.FirstOrDefault(g => g.Id == option.SideDishId);
                var item = group == null ? null : MenuItems(group).FirstOrDefault(i => i.Id == option.Id);
                // Quantidade maior que 1 só nos grupos que repetem as opções.
                if (group == null || item == null || option.Quantity < 1 ||
                    (option.Quantity > 1 && !group.RepeatOptions))
                    return null;
                // The stored option is rebuilt from the menu item, not from what the client sent,
                // so name and price come from the menu; only the quantity is kept.
                options.Add(Chosen(group, item, option.Quantity));
            }
            foreach (var group in groups)
            {
                var count = CountIn(group, options);
                // MaxSelection of zero means no upper limit. For example, with Min 1 and Max 2,
                // three chosen units return null.
                if (count < group.MinSelection || (group.MaxSelection > 0 && count > group.MaxSelection))
                    return null;
            }
            // Pricing happens only after every group passed its limits; a pizza pricing problem
            // also turns the whole result into null.
            return Priced(pizza, groups, options);
        }

        /// <summary>Pizza com grupos de sabor: as escolhas marcadas como parte da pizza
        /// carregam a quantidade escolhida, e o preço vem calculado pelas regras de pizza —
        /// sem pizza no produto, as escolhas passam direto.</summary>
        public static List<ItemResponse>? Priced(
            PizzaResponse? pizza, IEnumerable<SideDishResponse> groups, List<ItemResponse> chosen)
        {
            if (pizza == null) return chosen;
            // Only options from groups with a PizzaPart reach the pizza rules. Options without a
            // returned price keep their menu price.
            var pricing = PizzaRules.Price(pizza, Picks(groups, chosen), false);
            if (pricing.Problem != null)
                return null;
            return chosen.Select(o =>
                pricing.Prices.TryGetValue(o.Id, out var price) ? o with { Price = price } : o).ToList();
        }

        private static List<PizzaPick> Picks(IEnumerable<SideDishResponse>? groups, IEnumerable<ItemResponse> chosen)
        {
            // ToDictionary throws if two groups share the same Id.
            var parts = (groups ?? [])
                .Where(g => g.PizzaPart != null)
                .ToDictionary(g => g.Id, g => g.PizzaPart!.Value);
            return chosen
                .Where(o => o.SideDishId != null && parts.ContainsKey(o.SideDishId.Value))
                .Select(o => new PizzaPick(parts[o.SideDishId!.Value], o.Id, o.Quantity))
                .ToList();
        }

        /// <summary>
        /// As opções escolhidas viram as escolhas do pedido: uma por item, com o grupo do
        /// cardápio de origem e a quantidade. Sem opções, devolve null.
        /// </summary>
        public static List<OptionChoice>? Choices(IEnumerable<ItemResponse>? items)
        {
            // Options without a SideDishId are dropped, so an order can't point back to their
            // group.
            var choices = (items ?? [])
                .Where(i => i.SideDishId != null)
                .Select(i => new OptionChoice(i.SideDishId!.Value, i.Id, i.Quantity))
                .ToList();
            // An empty list becomes null, meaning no choices, rather than an empty collection.
            return choices.Count != 0 ? choices : null;
        }

        /// <summary>
        /// Chave que identifica o conjunto de opções escolhidas — usa a quantidade de cada
        /// opção, assim o carrinho distingue, por exemplo, "1 Borda + 3 Adicionais" de
        /// "2 Bordas + 2 Adicionais" e soma só linhas iguais.
        /// </summary>
        public static string Key(IEnumerable<ItemResponse>? items) =>
            string.Join(",", (items ?? [])
                .Select(i => i.Quantity > 1 ? $"{i.SideDishId}:{i.Id}x{i.Quantity}" : $"{i.SideDishId}:{i.Id}")
                .OrderBy(s => s, System.StringComparer.Ordinal));
    }
}
