/*
 * Code-behind for a Blazor page that lists option groups (side dishes), the options (items) inside
 * them and the options that belong to no group. On start it loads groups, items and active stock
 * items in parallel. The search text and group filter are applied by computed properties, which
 * are worked out again each time they are read. Price and active-state edits go through the item
 * or side dish service, and the changed entry in the local list is swapped for the server's copy.
 * A success message then goes to MenuLink.NotifyUpdated, while a failure shows an error toast. A
 * shared busy flag is raised during each save, and a set of collapsed ids tracks which sections
 * are folded.
 */
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Item.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.SideDish.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Models.Stock;
using Microsoft.AspNetCore.Components;

namespace RalriVan.Components.Pages.MenuPanel;

public partial class MenuPanelOptions
{
    [Inject] private IMenuLinkService MenuLink { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IStockService StockService { get; set; } = default!;
    [Inject] private IItemService ItemService { get; set; } = default!;
    [Inject] private ISideDishService SideDishService { get; set; } = default!;

    private bool isLoading = true;
    private bool busy;
    private List<SideDishResponse> groups = [];
    private List<ItemResponse> options = [];
    private List<StockItemResponse> stockItems = [];
    /// <summary>
    /// Ids of folded sections; ToggleAll adds Guid.Empty along with the group ids, so that key is
    /// in the set too after a collapse-all.
    /// </summary>
    private readonly HashSet<Guid> collapsed = [];
    private string? search;
    private Guid? groupFilter;

    private SideDishEditor groupEditor = null!;
    private ItemEditor itemEditor = null!;

    private IReadOnlyList<(Guid Id, string Name)> GroupFilters =>
        groups.OrderBy(g => g.Name).Select(g => (g.Id, g.Name ?? string.Empty)).ToList();

    /// <summary>
    /// With a search active, groups that have no matching options are hidden. Without one, every
    /// group that passes the group filter is shown, including groups with no items.
    /// </summary>
    private IEnumerable<SideDishResponse> VisibleGroups => groups
        .Where(g => groupFilter == null || g.Id == groupFilter)
        .Where(g => string.IsNullOrWhiteSpace(search) || OptionsOf(g).Count > 0)
        .OrderBy(g => g.Name);

    /// <summary>
    /// Options whose id appears in no group's Items. For example, if the groups hold ids A and B
    /// and the options are A, B and C, only C is returned, and only if it matches the search.
    /// </summary>
    private List<ItemResponse>? Ungrouped
    {
        get
        {
            var grouped = groups.SelectMany(g => g.Items ?? []).Select(i => i.Id).ToHashSet();
            return Filter(options.Where(o => !grouped.Contains(o.Id)));
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Both loads run at the same time, and isLoading is cleared only once both have finished.
        await Task.WhenAll(LoadAsync(), LoadStockItemsAsync());
        isLoading = false;
    }

    private async Task LoadStockItemsAsync()
    {
        var items = await StockService.GetItemsAsync();
        // Inactive stock items are dropped, and a null response becomes an empty list.
        stockItems = (items ?? []).Where(i => i.Active).ToList();
    }

    private async Task LoadAsync()
    {
        var groupsTask = SideDishService.GetAllAsync();
        var optionsTask = ItemService.GetAllAsync();
        await Task.WhenAll(groupsTask, optionsTask);

        // Result is read only after WhenAll has completed, so it returns at once; a null response
        // from either service becomes an empty list.
        groups = groupsTask.Result ?? [];
        options = optionsTask.Result ?? [];
    }

    private List<ItemResponse> OptionsOf(SideDishResponse group)
    {
        // Group entries are matched to options by id alone, so an id with no matching option adds
        // nothing.
        var ids = (group.Items ?? []).Select(i => i.Id).ToHashSet();
        return Filter(options.Where(o => ids.Contains(o.Id)));
    }

    private List<ItemResponse> Filter(IEnumerable<ItemResponse> source) => source
        .Where(o => string.IsNullOrWhiteSpace(search) || (o.Name ?? "").Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
        .OrderBy(o => o.Name)
        .ToList();

    /// <summary>
    /// If the price is unchanged, this resolves to true without calling the service. Otherwise it
    /// resends the current name and active flag with the new price.
    /// </summary>
    private Task<bool> SetPrice(ItemResponse option, decimal price) => price == option.Price
        ? Task.FromResult(true)
        : UpdateOptionAsync(option, new UpdateItemRequest(option.Name ?? string.Empty, option.Active, price), "Preço atualizado.");

    private async Task SetOptionActive(ItemResponse option, bool active) =>
        await UpdateOptionAsync(option,
            new UpdateItemRequest(option.Name ?? string.Empty, active, option.Price),
            active ? "Complemento ativado." : "Complemento pausado.");

    /// <summary>
    /// Returns false and shows the server's error (or a default message) when the call fails or
    /// returns no data. The finally block resets busy even if the call throws.
    /// </summary>
    private async Task<bool> UpdateOptionAsync(ItemResponse option, UpdateItemRequest request, string success)
    {
        busy = true;
        try
        {
            var result = await ItemService.UpdateAsync(option.Id, request);
            if (!result.Success || result.Data is null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o complemento.");
                return false;
            }

            options = options.Select(o => o.Id == option.Id ? result.Data : o).ToList();
            MenuLink.NotifyUpdated(success);
            return true;
        }
        finally
        {
            busy = false;
        }
    }

    private async Task SetGroupActive(SideDishResponse group, bool active)
    {
        busy = true;
        try
        {
            // The whole group is resent with only the active flag changed. Item ids come from the
            // group's current Items, or an empty list if that is null.
            var result = await SideDishService.UpdateAsync(group.Id, new UpdateSideDishRequest(
                group.Name ?? string.Empty,
                group.MinSelection,
                group.MaxSelection,
                active,
                group.Items?.Select(i => i.Id).ToList() ?? [],
                group.Highlight,
                group.Kind,
                group.RepeatOptions));

            if (!result.Success || result.Data is null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o grupo.");
                return;
            }

            // Replaces the group with the same id by the returned copy, so later reads see the
            // saved state.
            groups = groups.Select(g => g.Id == group.Id ? result.Data : g).ToList();
            MenuLink.NotifyUpdated(active ? "Grupo ativado." : "Grupo pausado.");
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Does nothing if the editor reference is still null.
    /// </summary>
    private Task EditOptionAsync(ItemResponse option) => itemEditor?.OpenEditAsync(option) ?? Task.CompletedTask;

    /// <summary>
    /// False when there are no groups, so ToggleAll then takes the collapse path.
    /// </summary>
    private bool AllCollapsed => groups.Count > 0 && groups.All(g => collapsed.Contains(g.Id));

    private void ToggleAll()
    {
        if (AllCollapsed)
        {
            collapsed.Clear();
            return;
        }

        collapsed.UnionWith(groups.Select(g => g.Id));
        collapsed.Add(Guid.Empty);
    }

    /// <summary>
    /// Adding an id that is already present or removing one that is absent changes nothing, so
    /// repeated calls are harmless.
    /// </summary>
    private void SetCollapsed(Guid groupId, bool value)
    {
        if (value)
        {
            collapsed.Add(groupId);
        }
        else
        {
            collapsed.Remove(groupId);
        }
    }
}
