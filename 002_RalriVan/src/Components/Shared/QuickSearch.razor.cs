/*
 * Provides a keyboard-driven search panel over app screens, help topics and restaurant products,
 * opened by Open or by a JavaScript hotkey. A static list of pages is built once from the
 * navigation groups, the menu shortcuts and the help catalog. Open loads all products, and Filter
 * rebuilds the visible results from the trimmed term whenever it changes. Arrow keys and the mouse
 * move the selection, and Enter or a click closes the panel and navigates through
 * AppNavigation.GoAsync. After the first render the component registers itself with the JS hotkey
 * script, and DisposeAsync unregisters it.
 */
using RalriVan.Services.Menu;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Shared.Models.Product;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace RalriVan.Components.Shared
{
    /// <summary>
    /// Busca rápida: pesquisa tudo o que os botões do NavMenu
    /// alcançam (telas + itens do submenu Gerenciar de cada grupo) e, no Cardápio,
    /// também os produtos do restaurante.
    /// </summary>
    public class QuickSearch : ComponentBase, IAsyncDisposable
    {
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IMenuLinkService MenuLink { get; set; }
        [Inject] private IProductService ProductService { get; set; }

        /// <summary>
        /// Caps only product matches; matching pages are never limited.
        /// </summary>
        private const int MaxProducts = 8;

        // Mesmas páginas do NavMenu (grupos + itens dos submenus), montada uma única vez.
        private static readonly List<Result> Pages = AppNavigation.Groups()
            .Append(AppNavigation.MenuShortcuts())
            .SelectMany(group => (group.Children ?? new()).Select(
                page => new Result(page.Label, group.Label, page.Route)))
            .Concat(HelpCatalog.Topics.Select(topic => new Result(
                $"Como usar: {topic.Title}", "Ajuda", HelpCatalog.CenterRoute(topic.Id))))
            .ToList();

        private bool open;
        private bool focusPending;
        private string term = string.Empty;
        /// <summary>
        /// Starts as the shared static list; Filter only reassigns this field and never modifies
        /// the list, so Pages stays intact.
        /// </summary>
        private List<Result> results = Pages;
        private List<ProductResponse> products = new();
        /// <summary>
        /// Index into results; Filter resets it to 0, and the arrow keys and mouse hover move it.
        /// </summary>
        private int selected;
        private ElementReference input;
        private DotNetObjectReference<QuickSearch> selfRef;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A closed panel renders nothing at all, so Close only needs to clear the flag.
            if (!open) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "qs-backdrop");
            // A click on the backdrop outside the panel closes it.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(3, "b-kx8vcgtfs6");
            builder.CloseElement();
            builder.AddMarkupContent(4, "\n    ");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "qs-panel");
            builder.AddAttribute(7, "role", "dialog");
            builder.AddAttribute(8, "aria-label", "Busca rápida");
            builder.AddAttribute(9, "b-kx8vcgtfs6");

            builder.OpenElement(10, "label");
            builder.AddAttribute(11, "class", "pn-search");
            builder.AddAttribute(12, "b-kx8vcgtfs6");
            builder.AddMarkupContent(13, "<span class=\"e-icons e-search\" b-kx8vcgtfs6></span>\n            ");
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "type", "search");
            builder.AddAttribute(16, "placeholder", "Buscar tela ou produto");
            builder.AddAttribute(17, "value", term);
            // OnInput does not call StateHasChanged because the EventCallback re-renders after the
            // handler runs.
            builder.AddAttribute(18, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
            builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDownAsync));
            builder.AddAttribute(20, "b-kx8vcgtfs6");
            builder.AddElementReferenceCapture(21, value => input = value);
            builder.CloseElement();
            builder.CloseElement();

            if (results.Count == 0)
            {
                builder.AddMarkupContent(22, "<p class=\"qs-empty\" b-kx8vcgtfs6>Nada encontrado.</p>");
            }
            else
            {
                builder.OpenElement(23, "ul");
                builder.AddAttribute(24, "class", "qs-list");
                builder.AddAttribute(25, "b-kx8vcgtfs6");

                for (int i = 0; i < results.Count; i++)
                {
                    // A per-iteration copy, so each hover lambda selects its own row and not the
                    // final value of i.
                    int index = i;
                    Result result = results[i];

                    builder.OpenElement(26, "li");
                    builder.AddAttribute(27, "b-kx8vcgtfs6");
                    builder.OpenElement(28, "button");
                    builder.AddAttribute(29, "type", "button");
                    // Only the row at the selected index gets the sel class.
                    builder.AddAttribute(30, "class", "qs-item " + (index == selected ? "sel" : null));
                    builder.AddAttribute(31, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(result)));
                    builder.AddAttribute(32, "onmouseenter",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => selected = index));
                    builder.AddAttribute(33, "b-kx8vcgtfs6");
                    builder.OpenElement(34, "span");
                    builder.AddAttribute(35, "class", "qs-label");
                    builder.AddAttribute(36, "b-kx8vcgtfs6");
                    builder.AddContent(37, result.Label);
                    builder.CloseElement();
                    builder.AddMarkupContent(38, "\n                            ");
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "qs-hint");
                    builder.AddAttribute(41, "b-kx8vcgtfs6");
                    builder.AddContent(42, result.Hint);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        [JSInvokable]
        public void OpenFromShortcut() => InvokeAsync(Open);

        public async Task Open()
        {
            // Repeated shortcut presses while the panel is open are ignored, which also avoids
            // reloading products.
            if (open) return;

            open = true;
            // Focusing has to wait for OnAfterRenderAsync, because the input element only exists
            // after this render.
            focusPending = true;
            term = string.Empty;
            Filter();
            // The panel appears with the page list before the product load finishes.
            StateHasChanged();

            // Produtos do restaurante inteiro (não só da página aberta): carrega uma
            // vez por abertura do buscador.
            List<ProductResponse> loaded = await ProductService.ListAllAsync();
            // A null from the service is treated as no products.
            products = loaded ?? new List<ProductResponse>();
            Filter();
            StateHasChanged();
        }

        private void Close() => open = false;

        private void OnInput(ChangeEventArgs e)
        {
            term = e.Value?.ToString() ?? string.Empty;
            Filter();
        }

        private void Filter()
        {
            selected = 0;
            string search = term.Trim();

            // An empty or whitespace-only term lists every page and no products.
            if (search.Length == 0)
            {
                results = Pages;
                return;
            }

            // Matching pages come first, then up to eight products sorted by name. For example,
            // the term " pizza " becomes "pizza", and a product named Pizza Doce gets the hint of
            // its category name, or "Produto" when it has none, and the route
            // /cardapio?busca=Pizza%20Doce.
            results = Pages
                .Where(p => TextSearch.Contains(p.Label, search))
                .Concat(products
                    .Where(p => TextSearch.Contains(p.Name, search))
                    .OrderBy(p => p.Name)
                    .Take(MaxProducts)
                    .Select(p => new Result(
                        p.Name, p.Category?.Name ?? "Produto",
                        "/cardapio?busca=" + Uri.EscapeDataString(p.Name))))
                .ToList();
        }

        private async Task OnKeyDownAsync(KeyboardEventArgs e)
        {
            switch (e.Key)
            {
                case "ArrowDown":
                    // Wraps around: with 3 results, selected 2 becomes (2 + 1) % 3 = 0.
                    if (results.Count > 0) selected = (selected + 1) % results.Count;
                    break;
                case "ArrowUp":
                    // Adding Count keeps the value non-negative: selected 0 with 3 results becomes
                    // (0 - 1 + 3) % 3 = 2.
                    if (results.Count > 0) selected = (selected - 1 + results.Count) % results.Count;
                    break;
                case "Enter":
                    if (results.Count > 0) await RunAsync(results[selected]);
                    break;
                case "Escape":
                    Close();
                    break;
            }
        }

        private Task RunAsync(Result result)
        {
            // The panel is closed before navigating, so it is hidden when the target page renders.
            Close();
            return AppNavigation.GoAsync(result.Route, Navigation, MenuLink);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Created once on first render and handed to the hotkey script so it can call
                // OpenFromShortcut; it is disposed in DisposeAsync.
                selfRef = DotNetObjectReference.Create(this);

                try
                {
                    // If the script call fails with a JSException, the hotkey is unavailable and
                    // the panel opens only through Open.
                    await JS.InvokeVoidAsync("degustHotkeys.attach", selfRef);
                }
                catch (JSException) { /* atalho indisponível neste runtime */ }
            }

            if (open && focusPending)
            {
                // The flag is cleared before awaiting focus, so later renders while the panel is
                // open do not pull focus back to the input.
                focusPending = false;
                await input.FocusAsync();
            }
        }

        public async ValueTask DisposeAsync()
        {
            try
            {
                // JSException and a JSDisconnectedException from a closed connection are
                // swallowed, so disposal always reaches the reference cleanup.
                await JS.InvokeVoidAsync("degustHotkeys.detach");
            }
            catch (JSException)
            {
            }
            catch (JSDisconnectedException)
            {
            }

            // selfRef is null if the component never rendered.
            selfRef?.Dispose();
        }

        /// <summary>
        /// Label is the displayed text, Hint is the group, category or "Ajuda" shown beside it, and
        /// Route is passed to AppNavigation.GoAsync.
        /// </summary>
        private sealed record Result(string Label, string Hint, string Route);
    }
}
