/*
 * AppNavigation builds the drawer's fixed menu tree and decides what happens when an entry is
 * tapped. GoAsync checks an entry's Route against the two action constants. Those two send the tap
 * to the IMenuLinkService, and any other route goes to NavigationManager.NavigateTo. MenuShortcuts
 * and Groups build new NavNode objects on every call, so the class keeps no state and needs no
 * call order. Changing an entry on a returned tree does not affect the next call.
 */
using RalriVan.Services.Menu;
using Microsoft.AspNetCore.Components;

namespace RalriVan.Utilities;

/// <summary>Resolves what each drawer entry does when tapped: most entries are
/// in-app routes, two are actions (open / share the saved menu link).</summary>
public static class AppNavigation
{
    /// <summary>Drawer pseudo-routes. Never navigated to — they run an action
    /// instead of navigating.</summary>
    public const string OpenMenuAction = "action:open-menu";
    /// <summary>
    /// GoAsync matches these strings exactly and case-sensitively. Only an identical Route runs an
    /// action, and anything else, even a different casing of these values, is handed to NavigateTo
    /// as a URL.
    /// </summary>
    public const string ShareMenuAction = "action:share-menu";

    /// <summary>Runs a drawer entry's target: an action, or an in-app navigation.</summary>
    public static Task GoAsync(string route, NavigationManager navigation, IMenuLinkService menuLink)
    {
        // A string switch compares by value, so a route built elsewhere with the same text still
        // counts as an action.
        switch (route)
        {
            case OpenMenuAction:
                // The service's task is returned without awaiting it. The caller awaits it, and
                // any failure from opening or sharing reaches the caller there.
                return menuLink.OpenAsync();
            case ShareMenuAction:
                return menuLink.ShareAsync();
            // Every route that is not an action lands here, including the Cardápio tab links from
            // MenuTab and MarketingSection. For example, MenuTab("Aparência") gives
            // "/cardapio?aba=Apar%C3%AAncia", and MarketingSection("Promoções") gives
            // "/cardapio?aba=Marketing&secao=Promo%C3%A7%C3%B5es".
            default:
                // NavigateTo is synchronous and returns nothing. The completed task keeps both
                // branches behind the single awaitable signature.
                navigation.NavigateTo(route);
                // This returns at once, so callers of a navigation route don't wait on the new
                // page loading.
                return Task.CompletedTask;
        }
    }

    /// <summary>Children of the Cardápio entry — the URL where each screen lives,
    /// plus the two menu-link actions.</summary>
    public static NavNode MenuShortcuts() => new()
    {
        Route = "grp-menu",
        Label = "Cardápio",
        Children =
        [
            new() { Route = MenuTab("Complementos"), Label = "Complementos" },
            new() { Route = MarketingSection("Promoções"), Label = "Promoções" },
            new() { Route = MarketingSection("Cupons"), Label = "Cupons de desconto" },
            new() { Route = MenuTab("Aparência"), Label = "Aparência do cardápio" },
            new() { Route = OpenMenuAction, Label = "Ver meu cardápio" },
            new() { Route = ShareMenuAction, Label = "Compartilhar link do cardápio" },
        ],
    };

    /// <summary>Marketing opened on a specific section.</summary>
    private static string MarketingSection(string section)
        => MenuTab("Marketing") + "&secao=" + Uri.EscapeDataString(section);

    /// <summary>Cardápio internal tab — a query parameter, not a child route.</summary>
    private static string MenuTab(string tab) => "/cardapio?aba=" + Uri.EscapeDataString(tab);

    /// <summary>Fixed drawer structure — order is here, not user-customisable.</summary>
    public static List<NavNode> Groups() =>
    [
        new()
        {
            // The "grp-" routes start with no slash and match neither action constant. Expanded is
            // set only on this first group, so the operations group is the one marked open in the
            // tree Groups returns. The others keep the NavNode default.
            Route = "grp-operacao", Label = "Operação",
            Icon = "e-icons e-grid-view", Expanded = true,
            Children =
            [
                new() { Route = "/inicio", Label = "Início", Icon = "e-icons e-home" },
                new() { Route = "/order-manager", Label = "Gestor de Pedidos", Icon = "e-icons e-kanban" },
                new() { Route = "/waiter", Label = "Gestão de Mesas", Icon = "e-icons e-grid-view" },
                new() { Route = "/kitchen", Label = "Cozinha", Icon = "e-icons e-food-and-drinks" },
                new() { Route = "/order", Label = "Pedidos", Icon = "e-icons e-list-ordered" },
                new() { Route = "/cardapio", Label = "Cardápio", Icon = "e-icons e-food-and-drinks" },
                new() { Route = "/cashregister", Label = "Caixa", Icon = "e-icons e-changes-track" },
            ]
        },
        new()
        {
            Route = "grp-estoque", Label = "Estoque",
            Icon = "e-icons e-box",
            Children =
            [
                new() { Route = "/stock", Label = "Insumos", Icon = "e-icons e-list-unordered" },
                new() { Route = "/stock/movements", Label = "Movimentações", Icon = "e-icons e-changes-track" }
            ]
        },
        new()
        {
            Route = "grp-cadastros", Label = "Cadastros",
            Icon = "e-icons e-user",
            Children =
            [
                new() { Route = "/table", Label = "Mesas", Icon = "e-icons e-grid-view" },
                new() { Route = "/customer", Label = "Clientes", Icon = "e-icons e-people" },
                new() { Route = "/neighborhood", Label = "Bairros", Icon = "e-icons e-location" },
                new() { Route = "/city", Label = "Cidades", Icon = "e-icons e-building-block" },
                new() { Route = "/courier", Label = "Entregadores", Icon = "e-icons e-export" },
                new() { Route = "/user", Label = "Usuários", Icon = "e-icons e-user" }
            ]
        },
        new()
        {
            Route = "grp-reports", Label = "Relatórios",
            Icon = "e-icons e-chart-line",
            Children =
            [
                new() { Route = "/report", Label = "Resumo de vendas", Icon = "e-icons e-chart-line" },
                new() { Route = "/cashregister-report", Label = "Relatório de caixa", Icon = "e-icons e-changes-track" },
                new() { Route = "/cart-report", Label = "Carrinhos", Icon = "e-icons e-cart" },
                new() { Route = "/stock-report", Label = "Estoque", Icon = "e-icons e-list-unordered" },
                new() { Route = "/payment", Label = "Pagamentos", Icon = "e-icons e-circle-check" }
            ]
        },
        new()
        {
            Route = "grp-settings", Label = "Configurações",
            Icon = "e-icons e-settings",
            Children =
            [
                new() { Route = "/setting", Label = "Empresa", Icon = "e-icons e-building-block" },
                new() { Route = "/integrations", Label = "Integrações", Icon = "e-icons e-link",
                    MatchPrefix = true }
            ]
        }
    ];
}
