using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Setup.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace RalriVan.Components.Layout;

/// <summary>
/// Side menu. Administrators see the full tree, the search button, the help center link, the
/// low-stock badge and the setup shortcut. Other profiles see only the groups whose roles they
/// hold, plus the theme toggle and logout.
/// </summary>
public class NavMenu : ComponentBase, IDisposable
{
    /// <summary>
    /// Nome exibido no topo do menu. Padrão é "RalriVan".
    /// </summary>
    [Parameter]
    public string BrandName { get; set; } = "RalriVan";

    // Ação do botão de busca — aberta do mesmo jeito pelo atalho Ctrl+K no layout.
    [Parameter]
    public EventCallback OnSearch { get; set; }

    [Inject] private ISetupGuideService SetupGuide { get; set; } = null!;
    [Inject] private IStockService StockService { get; set; } = null!;
    [Inject] private IMenuLinkService MenuLink { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ISessionService Session { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;

    // Atributo do CSS isolado do menu.
    private const string CssScope = "b-pctu3qqz0o";

    private const string LowStockTitle = "Insumos no mínimo ou abaixo";

    /// <summary>
    /// Base-relative path with a leading slash, without query string or trailing slash. For
    /// example, "stock/?page=2" becomes "/stock". IsActive compares routes against it.
    /// </summary>
    private string currentPath = "";

    // Quantidade de insumos no mínimo ou abaixo — alimenta o badge do item de estoque.
    // 0 esconde o badge.
    private int lowStockCount;
    /// <summary>
    /// MinValue makes the first check always fall outside the 30-second window.
    /// </summary>
    private DateTime lowStockCheckedAt = DateTime.MinValue;

    // Árvore COMPLETA — só o menu do administrador a usa. O perfil operacional vê
    // bem menos, então mostrar as 5 áreas seria ruído que ele nunca usa.
    private readonly List<NavNode> nodes = AppNavigation.Groups();

    /// <summary>
    /// Either the same list as nodes (administrator) or a filtered copy. Expanding a group mutates
    /// the NavNode itself, so the state is shared with nodes.
    /// </summary>
    private List<NavNode> visibleNodes = [];

    /// <summary>
    /// Assigned only after visibleNodes in OnInitializedAsync. Both refreshes return early while it
    /// is false, so they must be started after it is set.
    /// </summary>
    private bool isAdminMenu;

    private const string GettingStartedPath = "/primeiros-passos";

    // Mostrada só enquanto algo falta; zera quando tudo está pronto ou o guia dispensado.
    private string? setupProgress;

    // Reavaliada a cada navegação, mas no máximo nesse intervalo — avaliar lê o banco e um
    // clique de menu não justifica uma consulta.
    private DateTimeOffset setupRefreshedAt;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "degust-nav");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "degust-nav-head");
        builder.AddAttribute(5, CssScope);
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "degust-brand-text");
        builder.AddAttribute(8, CssScope);
        builder.AddContent(9, BrandName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n\n    ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "degust-tree-wrap");
        builder.AddAttribute(13, CssScope);
        builder.OpenElement(14, "nav");
        builder.AddAttribute(15, "class", "degust-menu");
        builder.AddAttribute(16, CssScope);

        if (isAdminMenu)
        {
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "degust-item degust-search");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearch));
            builder.AddAttribute(21, CssScope);
            builder.AddMarkupContent(22, $"<span class=\"e-icons e-search\" aria-hidden=\"true\" {CssScope}></span>\n");
            builder.AddMarkupContent(23, $"<span class=\"degust-item-label\" {CssScope}>Buscar</span>\n");
            builder.AddMarkupContent(24, $"<kbd class=\"degust-kbd\" {CssScope}>Ctrl K</kbd>");
            builder.CloseElement();
        }

        if (setupProgress is { } progress)
        {
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            // Marked active only on an exact match with GettingStartedPath. Subpaths don't count.
            builder.AddAttribute(27, "class", "degust-item degust-setup " + (currentPath == GettingStartedPath ? "active" : ""));
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(GettingStartedPath)));
            builder.AddAttribute(29, CssScope);
            builder.AddMarkupContent(30, $"<span class=\"degust-item-label\" {CssScope}>Primeiros passos</span>\n");
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "degust-badge");
            builder.AddAttribute(33, CssScope);
            builder.AddContent(34, progress);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Sequence numbers repeat on each iteration. That is valid inside a loop, because the
        // renderer matches frames by position within the loop.
        foreach (var group in visibleNodes)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "degust-group " + (group.Expanded ? "open" : ""));
            builder.AddAttribute(37, CssScope);

            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "class", "degust-group-head");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleGroup(group)));
            builder.AddAttribute(42, CssScope);
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "degust-group-label");
            builder.AddAttribute(45, CssScope);
            builder.AddContent(46, group.Label);
            builder.CloseElement();

            // Grupo fechado mostra o badge no cabeçalho; aberto, no próprio item.
            if (!group.Expanded && BadgeOf(group.Route) is { } groupBadge)
            {
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "degust-badge");
                builder.AddAttribute(49, "title", LowStockTitle);
                builder.AddAttribute(50, CssScope);
                builder.AddContent(51, groupBadge);
                builder.CloseElement();
            }

            builder.AddMarkupContent(52, $"<span class=\"degust-chevron e-icons e-chevron-down-fill\" {CssScope}></span>");
            builder.CloseElement();

            // A group without children renders only its header, even when expanded.
            if (group.Expanded && group.Children is { Count: > 0 } children)
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "degust-group-body");
                builder.AddAttribute(55, CssScope);

                foreach (var item in children)
                {
                    builder.OpenElement(56, "button");
                    builder.AddAttribute(57, "type", "button");
                    builder.AddAttribute(58, "class", "degust-item " + (IsActive(item) ? "active" : ""));
                    builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(item.Route)));
                    builder.AddAttribute(60, CssScope);
                    builder.OpenElement(61, "span");
                    builder.AddAttribute(62, "class", "degust-item-label");
                    builder.AddAttribute(63, CssScope);
                    builder.AddContent(64, item.Label);
                    builder.CloseElement();

                    if (BadgeOf(item.Route) is { } itemBadge)
                    {
                        builder.OpenElement(65, "span");
                        builder.AddAttribute(66, "class", "degust-badge");
                        builder.AddAttribute(67, "title", LowStockTitle);
                        builder.AddAttribute(68, CssScope);
                        builder.AddContent(69, itemBadge);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(70, "\n\n    ");

        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "degust-nav-foot");
        builder.AddAttribute(73, CssScope);

        if (isAdminMenu)
        {
            builder.OpenElement(74, "button");
            builder.AddAttribute(75, "class", "degust-logout");
            // Passing null leads to the help center without a preselected topic.
            builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(HelpCatalog.CenterRoute(null))));
            builder.AddAttribute(77, "title", "Central de ajuda");
            builder.AddAttribute(78, CssScope);
            builder.AddMarkupContent(79, $"<span {CssScope}>Central de ajuda</span>");
            builder.CloseElement();
        }

        builder.OpenComponent<ThemeToggle>(80);
        builder.CloseComponent();
        builder.AddMarkupContent(81, "\n        ");

        builder.OpenElement(82, "button");
        builder.AddAttribute(83, "class", "degust-logout");
        builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLogout));
        builder.AddAttribute(85, "title", "Sair");
        builder.AddAttribute(86, CssScope);
        builder.AddMarkupContent(87, $"<span {CssScope}>Sair</span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    // O badge de estoque aparece no grupo de estoque e no item de insumos.
    private string? BadgeOf(string route)
    {
        // "grp-estoque" is the stock group's route in the tree, and "/stock" is the supply-item
        // route. The badge only appears on these two.
        if (lowStockCount > 0 && (route == "grp-estoque" || route == "/stock"))
            return lowStockCount.ToString();

        return null;
    }

    private async Task RefreshLowStockAsync(bool force = false)
    {
        // Non-administrator profiles never query stock, so lowStockCount stays 0 and no badge
        // appears.
        if (!isAdminMenu)
            return;

        // Contar insumos lê o banco e roda a cada navegação. O estoque mexe bem menos
        // que a tela, então reusa a contagem enquanto a janela não vira.
        if (!force && DateTime.UtcNow - lowStockCheckedAt < TimeSpan.FromSeconds(30))
            return;

        // The timestamp is set before the await. A new navigation during the query won't start a
        // second one, and after a failure it waits for the window too.
        lowStockCheckedAt = DateTime.UtcNow;

        try
        {
            var settings = await StockService.GetSettingsAsync();
            // With stock disabled or no settings, the count is 0 and the badge disappears.
            var count = settings != null && settings.Mode != RalriVan.Shared.Enums.StockMode.Disabled
                ? settings.LowCount
                : 0;

            // Navegar não dispara render no Blazor interativo. O badge ficava com a contagem
            // de quando o menu montou, e o estoque zerava na tela só depois de um F5.
            if (count != lowStockCount)
            {
                lowStockCount = count;
                await InvokeAsync(StateHasChanged);
            }
        }
        catch
        {
            // O badge é informativo. Se a consulta falhar, o menu segue sem ele —
            // a tela de estoque continua dona do aviso real ao operador.
        }
    }

    /// <summary>
    /// O estoque não mexe a cada segundo, mas a etapa "importe o base" passa a valer sozinha
    /// assim que a base de ingredientes é salva. Reavalia no máximo 1×/min.
    /// </summary>
    private static readonly TimeSpan SetupRefreshInterval = TimeSpan.FromMinutes(1);

    private async Task RefreshSetupAsync()
    {
        // Dismissing the guide or a non-administrator profile clears the progress right away,
        // without touching the database.
        if (!isAdminMenu || SetupGuide.Dismissed)
        {
            setupProgress = null;
            return;
        }

        // Set before the query, so a failure also respects the 1-minute interval before trying
        // again.
        setupRefreshedAt = DateTimeOffset.UtcNow;

        try
        {
            var steps = await SetupGuide.GetStepsAsync();
            var done = steps.Count(s => s.Done);
            // All steps done gives null, and the shortcut disappears. Example: 3 of 5 gives "3/5".
            // With no steps, done == Count == 0, so it also disappears.
            var progress = done == steps.Count ? null : $"{done}/{steps.Count}";

            // Navegar não dispara render em Blazor interativo — sem o StateHasChanged o
            // badge ficava com a contagem de quando o menu montou.
            if (progress != setupProgress)
            {
                setupProgress = progress;
                await InvokeAsync(StateHasChanged);
            }
        }
        catch
        {
            // O progresso é informativo. Na dúvida o guia some do menu em vez de aparecer
            // com um número errado para quem já concluiu.
        }
    }

    // O guia avisa quando muda, e o menu reflete isso sem o operador navegar para lá.
    private void OnSetupChanged()
        => _ = InvokeAsync(async () =>
        {
            await RefreshSetupAsync();
            // RefreshSetupAsync already renders when the progress changes. This StateHasChanged
            // also covers a change that left setupProgress the same, such as a dismissal.
            StateHasChanged();
        });

    protected override async Task OnInitializedAsync()
    {
        // Subscribed before the awaits, so a navigation during loading isn't missed. Dispose
        // removes the subscription.
        Navigation.LocationChanged += OnLocationChanged;

        var roles = await AuthService.GetRolesAsync();

        // Prestadora e Suporte têm os mesmos papéis do Administrador e precisam do menu
        // completo — tratar só "Administrador" deixava o menu ERRADO ao abrir como eles.
        var isAdmin = RoleAccess.IsAdmin(roles);

        visibleNodes = isAdmin
            ? nodes
            : nodes.Where(n => n.Roles.Any(r => RoleAccess.Has(roles, r))).ToList();

        UpdateCurrentPath();

        isAdminMenu = isAdmin;
        // Fire-and-forget, because the badge mustn't delay the menu's first render. force ignores
        // the 30-second window.
        _ = RefreshLowStockAsync(force: true);

        // O guia some do menu assim que tudo estiver pronto — o operador não precisa voltar à
        // Central de ajuda para o atalho desaparecer.
        SetupGuide.Changed += OnSetupChanged;
        _ = RefreshSetupAsync();
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        UpdateCurrentPath();
        // LocationChanged can arrive outside the renderer's context, hence InvokeAsync.
        _ = InvokeAsync(StateHasChanged);

        // Vendas, produção e atingimento do mínimo mexem no estoque. Na tela de insumos a
        // página já recarrega e refina a contagem com o mínimo de cada item.
        _ = RefreshLowStockAsync(UrlRules.HasFirstSegment(currentPath, "stock"));

        if (DateTimeOffset.UtcNow - setupRefreshedAt >= SetupRefreshInterval)
            _ = RefreshSetupAsync();
    }

    private void UpdateCurrentPath()
    {
        var uri = Navigation.ToBaseRelativePath(Navigation.Uri);
        // Split('?') drops the query string before TrimEnd. The home page becomes "/" because the
        // empty string gets the slash.
        currentPath = "/" + uri.Split('?')[0].TrimEnd('/');
    }

    private bool IsActive(NavNode item)
    {
        // Comparison is case-insensitive. A prefix match needs the "/" separator, so "/stock"
        // doesn't activate on "/stockx".
        return string.Equals(item.Route, currentPath, StringComparison.OrdinalIgnoreCase)
            || (item.MatchPrefix && currentPath.StartsWith(item.Route + "/", StringComparison.OrdinalIgnoreCase));
    }

    private void ToggleGroup(NavNode group) => group.Expanded = !group.Expanded;

    private Task Go(string route) => AppNavigation.GoAsync(route, Navigation, MenuLink);

    private async Task HandleLogout()
    {
        await Session.LogoutAsync();
        // forceLoad: false keeps the SPA running. The session was already ended by LogoutAsync
        // before navigating.
        Navigation.NavigateTo("/login", forceLoad: false, replace: false);
    }

    public void Dispose()
    {
        Navigation.LocationChanged -= OnLocationChanged;
        SetupGuide.Changed -= OnSetupChanged;
    }
}
