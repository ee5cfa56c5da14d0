/*
 * Renders the stock items page as a hand-built Blazor render tree. It checks the user's role,
 * loads the item list from the stock service, and shows that list filtered by a search text and a
 * level view. Each row lets the user commit a counted balance, open a purchase or loss dialog,
 * toggle the item active, edit it, or jump to its movement history. The create/edit dialog and the
 * movement dialog are always in the tree and shown through flags, and every successful write calls
 * LoadAsync to replace the whole list. The two dialogs share fieldErrors and isSaving, while busy
 * guards the row-level count and activation calls.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Stock.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Stock;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.Stock
{
    /// <summary>
    /// Routable at /stock. The class builds its markup in BuildRenderTree rather than a template,
    /// so all rendering lives in the render methods further down.
    /// </summary>
    [Route("/stock")]
    public class StockItems : ComponentBase
    {
        /// <summary>
        /// Toast shows messages and the deactivation confirm. Navigation serves the role check and
        /// page links. AuthService is used only by the role check, and StockService does all
        /// loading and writes.
        /// </summary>
        [Inject] private IToastService Toast { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private IAuthService AuthService { get; set; } = default!;
        [Inject] private IStockService StockService { get; set; } = default!;

        /// <summary>
        /// Set once by the role check. While false the page renders only its header, so the
        /// toolbar, list and skeleton never appear.
        /// </summary>
        private bool _authorized;
        /// <summary>
        /// Starts true so the first render shows the skeleton. It is cleared only after the first
        /// load and stays true if the role check fails, where nothing reads it.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Guards row-level calls. SetActiveAsync returns early while it is set, and rows disable
        /// their balance input and active switch until the running count or toggle finishes.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Latest list from the service, replaced wholesale by LoadAsync after each successful
        /// write. VisibleItems filters it on every render.
        /// </summary>
        private List<StockItemResponse> items = [];
        /// <summary>
        /// Search text bound to the toolbar input; null or blank means no name filter.
        /// </summary>
        private string? search;

        /// <summary>
        /// Selected level view from the filter bar; null means no view filter, so every item
        /// passes.
        /// </summary>
        private StockView? view;

        /// <summary>
        /// Dropdown options built once per component from StockDisplay.Units, keeping that order,
        /// each pairing the display name with the unit value.
        /// </summary>
        private readonly List<UnitOption> unitOptions = StockDisplay.Units
            .Select(u => new UnitOption(StockDisplay.UnitName(u), u))
            .ToList();

        /// <summary>
        /// Views offered by the filter bar, as (view, label) pairs. The "all" choice is not a
        /// member here; it comes through the AllLabel parameter and a null value.
        /// </summary>
        private static readonly IReadOnlyList<(StockView, string)> viewFilters =
        [
            (StockView.Low, "Estoque baixo"),
            (StockView.Empty, "Zerados"),
            (StockView.Inactive, "Inativos"),
        ];

        /// <summary>
        /// Recomputed on each render: first a case-insensitive substring match of the trimmed
        /// search text against Name, then the view. Low keeps active items whose level is anything
        /// but Ok, so it includes empty ones; Empty keeps only active items at the Empty level;
        /// Inactive keeps only inactive ones. For example, with search " farinha " and view Low, an
        /// active "Farinha de trigo" at the Empty level is shown, while the same item when inactive
        /// is not.
        /// </summary>
        private IEnumerable<StockItemResponse> VisibleItems => items
            .Where(s => string.IsNullOrWhiteSpace(search)
                || s.Name.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
            .Where(s => view switch
            {
                StockView.Inactive => !s.Active,
                StockView.Empty => s.Active && StockDisplay.Level(s.Quantity, s.MinimumQuantity) == StockLevel.Empty,
                StockView.Low => s.Active && StockDisplay.Level(s.Quantity, s.MinimumQuantity) != StockLevel.Ok,
                _ => true,
            });

        /// <summary>
        /// Badge text for a level; any level other than Low or Empty reads as OK.
        /// </summary>
        private static string LevelText(StockLevel level) => level switch
        {
            StockLevel.Low => "Baixo",
            StockLevel.Empty => "Zerado",
            _ => "OK",
        };

        /// <summary>
        /// CSS class for the level badge, paired with LevelText; the fallback styles any other
        /// level as OK.
        /// </summary>
        private static string LevelCss(StockLevel level) => level switch
        {
            StockLevel.Low => "pn-tag-warn",
            StockLevel.Empty => "pn-tag-danger",
            _ => "pn-tag-ok",
        };

        /// <summary>
        /// Commits a counted balance from a row's number input as an Adjustment movement, whose
        /// quantity is the new balance rather than a difference. It returns true when the balance
        /// stands as entered, either because nothing changed or because the service accepted it. It
        /// returns false after showing the service's error.
        /// </summary>
        private async Task<bool> CountAsync(StockItemResponse item, decimal quantity)
        {
            // A commit equal to the current balance is a no-op: no movement is recorded and no
            // reload happens.
            if (quantity == item.Quantity)
            {
                return true;
            }

            // Raised before the call so the next render disables every row's balance input and
            // active switch. The finally block clears it even if the service throws.
            busy = true;

            try
            {
                // Adjustments carry no unit cost and no note.
                var result = await StockService.RegisterAsync(
                    new StockEntryRequest(item.Id, StockMovementType.Adjustment, quantity, null, null));

                if (!result.Success)
                {
                    // Falls back to a fixed message when the service gives no error text. items is
                    // not reloaded on failure.
                    Toast.Error(result.ErrorMessage ?? "Não foi possível lançar no estoque.");

                    return false;
                }

                // The toast uses the quantity from the returned movement, formatted with a sign
                // and the item's unit, not the typed value.
                Toast.Success(
                    $"{StockDisplay.Type(StockMovementType.Adjustment)} lançada: "
                    + $"{StockDisplay.Signed(result.Data!.Quantity, item.Unit)}.");
                // Reload so the row, its level badge and the view filters reflect the new balance.
                await LoadAsync();

                return true;
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>
        /// Opens the full movements list with no item filter; the per-row history button adds
        /// ?item= instead.
        /// </summary>
        private void OpenMovements() => Navigation.NavigateTo("/stock/movements");

        /// <summary>
        /// Runs the role check before any data is fetched, so the load happens only for authorized
        /// users.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // RoleAccess.EnsureAsync receives Navigation as well as AuthService, and its result
            // alone decides whether the page body renders.
            _authorized = await RoleAccess.EnsureAsync(AuthService, Navigation);

            if (!_authorized)
            {
                return;
            }

            // isLoading is cleared only after the list arrives, so the skeleton covers the whole
            // first fetch.
            await LoadAsync();

            isLoading = false;
        }

        /// <summary>
        /// Fetches all items and replaces the list. A null result becomes an empty list, which
        /// shows the empty state and keeps items.Count safe to read.
        /// </summary>
        private async Task LoadAsync()
        {
            var result = await StockService.GetItemsAsync();
            items = result ?? [];
        }

        // ---------------- Cadastro e edição ----------------

        private bool showModal;
        /// <summary>
        /// Shared by both dialogs. SaveItem returns early while it is set, and both dialogs disable
        /// their confirm button.
        /// </summary>
        private bool isSaving;
        /// <summary>
        /// Null in create mode and the item's Id in edit mode. It picks the dialog title, whether
        /// the opening balance field is shown, and which service call SaveItem makes.
        /// </summary>
        private Guid? editingId;
        /// <summary>
        /// Active flag carried through an edit so that saving the form keeps it; the form has no
        /// control for it.
        /// </summary>
        private bool editingActive = true;
        /// <summary>
        /// Per-field messages from the last failed save, keyed by the names the FieldError
        /// components are given ("Name", "MinimumQuantity", "Cost", "InitialQuantity", "Quantity").
        /// Both dialogs read it, and each open clears it.
        /// </summary>
        private Dictionary<string, string>? fieldErrors;
        /// <summary>
        /// Item dialog values. formUnit also sets the unit name shown in the numeric field labels.
        /// </summary>
        private string formName = string.Empty;
        private StockUnit formUnit = StockUnit.Unit;
        private decimal formMinimum;
        private decimal formCost;
        /// <summary>
        /// Opening balance, shown and sent only when creating.
        /// </summary>
        private decimal formInitial;

        /// <summary>
        /// Resets each form field to its blank default so a previous edit does not carry into a new
        /// item.
        /// </summary>
        private void OpenCreateModal()
        {
            editingId = null;
            editingActive = true;
            formName = string.Empty;
            formUnit = StockUnit.Unit;
            formMinimum = 0;
            formCost = 0;
            formInitial = 0;
            fieldErrors = null;
            showModal = true;
        }

        /// <summary>
        /// Loads the form from the row. formInitial is left as is because the opening balance field
        /// is hidden and not sent in edit mode.
        /// </summary>
        private void OpenEditModal(StockItemResponse item)
        {
            editingId = item.Id;
            editingActive = item.Active;
            formName = item.Name;
            formUnit = item.Unit;
            formMinimum = item.MinimumQuantity;
            formCost = item.Cost;
            fieldErrors = null;
            showModal = true;
        }

        /// <summary>
        /// Validates the name locally, then creates or updates depending on editingId. On failure
        /// the dialog stays open with the server's field errors; on success it closes and the list
        /// reloads.
        /// </summary>
        private async Task SaveItem()
        {
            // Drops repeated clicks while a save is in flight.
            if (isSaving)
            {
                return;
            }

            // Only the name is checked on the client. A blank or whitespace name never reaches the
            // service, and isSaving is not touched.
            if (string.IsNullOrWhiteSpace(formName))
            {
                Toast.Warning("O nome do insumo é obrigatório.");
                return;
            }

            isSaving = true;
            // Clears stale errors so a retry that fails differently shows only the new messages.
            fieldErrors = null;

            try
            {
                ApiResult<StockItemResponse> result;

                // Update sends the kept active flag, while create sends the opening balance. On
                // this page an existing item's balance changes only through RegisterAsync.
                if (editingId is Guid id)
                {
                    result = await StockService.UpdateItemAsync(id, new UpdateStockItemRequest(
                        formName.Trim(), formUnit, formMinimum, formCost, editingActive));
                }
                else
                {
                    result = await StockService.CreateItemAsync(new CreateStockItemRequest(
                        formName.Trim(), formUnit, formMinimum, formCost, formInitial));
                }

                if (!result.Success)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o insumo.");
                    // The dialog stays open so the FieldError components can show these next to
                    // their inputs.
                    fieldErrors = result.FieldErrors;
                    return;
                }

                // editingId is still set here, so the message tells create from update.
                Toast.Success(editingId is null ? "Insumo criado." : "Insumo atualizado.");
                // Closed before the reload, so the dialog is already hidden while the list is
                // fetched.
                showModal = false;
                await LoadAsync();
            }
            finally
            {
                // Cleared in finally so a thrown exception does not leave both confirm buttons
                // disabled.
                isSaving = false;
            }
        }

        // Desativar: o insumo deixa de baixar nas vendas.
        private async Task SetActiveAsync(StockItemResponse item, bool active)
        {
            // busy is the only re-entry guard, so a toggle made while a count or another toggle
            // runs is ignored.
            if (busy)
            {
                return;
            }

            busy = true;

            try
            {
                // Only deactivation asks for confirmation; activation goes straight to the update.
                // Cancelling returns through the finally, so busy is cleared and no request is
                // sent.
                if (!active
                    && !await Toast.ConfirmAsync(
                        $"Desativar o insumo \"{item.Name}\"? Ele deixa de baixar nas vendas.",
                        "Desativar insumo",
                        "Desativar",
                        "Cancelar"))
                {
                    return;
                }

                // Sends the row's current name, unit, minimum and cost, so only Active differs
                // from what the row shows.
                var result = await StockService.UpdateItemAsync(item.Id, new UpdateStockItemRequest(
                    item.Name, item.Unit, item.MinimumQuantity, item.Cost, active));

                if (!result.Success)
                {
                    // No reload on failure, so the list still holds the item with its previous
                    // Active value.
                    Toast.Error(result.ErrorMessage ?? "Não foi possível alterar o insumo.");
                    return;
                }

                Toast.Success(active
                    ? "Insumo ativado."
                    : "Insumo desativado. Ele deixa de baixar nas vendas.");
                // Reload so the row's tag, its disabled buttons and the Inactive view pick up the
                // change.
                await LoadAsync();
            }
            finally
            {
                busy = false;
            }
        }

        // ---------------- Movimentações ----------------

        private bool showMovement;
        /// <summary>
        /// Row snapshot taken when the dialog opens. Its Id is sent on save, and its Quantity and
        /// Unit drive the shown balance and preview. LoadAsync does not refresh it.
        /// </summary>
        private StockItemResponse? movementItem;
        /// <summary>
        /// Kind of movement chosen by the row button. It selects the labels and placeholder,
        /// whether cost is sent, and how the preview is computed.
        /// </summary>
        private StockMovementType movementType;
        /// <summary>
        /// Amount typed in the movement dialog. For an Adjustment it is the counted balance;
        /// otherwise it is the amount that moved.
        /// </summary>
        private decimal movementQuantity;
        /// <summary>
        /// Optional unit cost, sent only for purchases; null leaves the field blank.
        /// </summary>
        private decimal? movementCost;
        /// <summary>
        /// Free-text note; blank is sent as null.
        /// </summary>
        private string? movementNote;

        /// <summary>
        /// Dialog header made of the movement type name and the item name. It is empty before any
        /// item has been chosen.
        /// </summary>
        private string MovementTitle => movementItem is null
            ? ""
            : $"{StockDisplay.Type(movementType)} · {movementItem.Name}";

        /// <summary>
        /// Quantity field label: "counted" for adjustments, "lost" for losses, and "entered" for
        /// every other type, Purchase included.
        /// </summary>
        private string QuantityLabel => movementType switch
        {
            StockMovementType.Adjustment => "Quantidade contada",
            StockMovementType.Loss => "Quantidade perdida",
            _ => "Quantidade que entrou",
        };

        /// <summary>
        /// Note hint per type; types other than Purchase and Loss get the closing-count example.
        /// </summary>
        private string NotePlaceholder => movementType switch
        {
            StockMovementType.Purchase => "Ex.: nota 1234, fornecedor",
            StockMovementType.Loss => "Ex.: venceu, caiu no chão",
            _ => "Ex.: contagem de fechamento",
        };

        /// <summary>
        /// Balance the item would have after the movement, used for the "Fica em" line. With a
        /// balance of 10 and 4 typed, Purchase gives 14, Loss gives 6, and an Adjustment gives 4
        /// because the typed value is the new balance. A loss larger than the balance yields a
        /// negative figure: 3 − 5 = −2.
        /// </summary>
        private string? MovementPreview
        {
            get
            {
                // No item means the dialog has never been opened; the content fragment also
                // renders nothing then.
                if (movementItem is null)
                {
                    return null;
                }

                var result = movementType switch
                {
                    StockMovementType.Purchase => movementItem.Quantity + movementQuantity,
                    StockMovementType.Loss => movementItem.Quantity - movementQuantity,
                    _ => movementQuantity,
                };

                // A zero purchase or loss would just repeat the current balance, so no preview
                // shows until a quantity is typed. A zero adjustment still previews, since
                // counting zero is a real result.
                if (movementType != StockMovementType.Adjustment && movementQuantity == 0)
                {
                    return null;
                }

                // Formatted with the item's unit, as on the row's minimum line.
                return StockDisplay.Quantity(result, movementItem.Unit);
            }
        }

        /// <summary>
        /// Prepares and opens the movement dialog for one row, overwriting every movement field
        /// from the previous opening.
        /// </summary>
        private void OpenMovement(StockItemResponse item, StockMovementType type)
        {
            movementItem = item;
            movementType = type;
            // Adjustments start from the current balance floored at zero, matching the input's
            // minimum of 0, so a balance of −2 starts at 0. Other types start at 0.
            movementQuantity = type == StockMovementType.Adjustment
                ? Math.Max(0, item.Quantity)
                : 0;
            // Purchases start with the item's stored unit cost when it is positive; otherwise the
            // cost field starts empty.
            movementCost = type == StockMovementType.Purchase && item.Cost > 0
                ? item.Cost
                : null;
            movementNote = null;
            // Clears errors left by the item dialog or a previous movement, since both dialogs
            // share the same dictionary.
            fieldErrors = null;
            showMovement = true;
        }

        /// <summary>
        /// Registers the prepared movement and, on success, closes the dialog and reloads. Repeat
        /// clicks are held back by the Lançar button, which is disabled while isSaving is set.
        /// </summary>
        private async Task SaveMovement()
        {
            // Nothing to register before a row has been picked.
            if (movementItem is null)
            {
                return;
            }

            isSaving = true;
            fieldErrors = null;

            try
            {
                // Cost is dropped for non-purchases even if movementCost still holds a value. A
                // blank note is sent as null, and other notes are trimmed.
                var result = await StockService.RegisterAsync(new StockEntryRequest(
                    movementItem.Id,
                    movementType,
                    movementQuantity,
                    movementType == StockMovementType.Purchase ? movementCost : null,
                    string.IsNullOrWhiteSpace(movementNote) ? null : movementNote.Trim()));

                if (!result.Success)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível lançar no estoque.");
                    // The dialog stays open with the server's errors; the "Quantity" message
                    // appears under the quantity input.
                    fieldErrors = result.FieldErrors;
                    return;
                }

                // Same toast pattern as CountAsync: the type name plus the signed quantity from
                // the returned movement.
                Toast.Success(
                    $"{StockDisplay.Type(movementType)} lançada: "
                    + $"{StockDisplay.Signed(result.Data!.Quantity, movementItem.Unit)}.");
                // Hidden before the reload. items is replaced, but movementItem keeps its old
                // snapshot until the next OpenMovement.
                showMovement = false;
                await LoadAsync();
            }
            finally
            {
                isSaving = false;
            }
        }

        // ---------------- Tela ----------------

        private const string CssScope = "b-pf6dflajo4";

        /// <summary>
        /// Builds the page by hand. Sequence numbers are fixed per call site and grouped by block:
        /// the page in the low range, the toolbar from 100, the skeleton at 190, the empty state
        /// from 200, the list from 300, and the dialogs from 400 and 500. Blazor's diff matches
        /// frames by these numbers, and nested RenderFragments get their own builders, so they
        /// restart at 0. Elements emitted here carry the CssScope attribute, also written into raw
        /// markup strings, so the scoped styles reach them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pn-page");
            builder.AddAttribute(2, CssScope);
            builder.AddMarkupContent(3, $"<header class=\"pn-head\" {CssScope}><h1 {CssScope}>Insumos</h1></header>");

            // Unauthorized users see only the header; the flag comes from OnInitializedAsync.
            if (_authorized)
            {
                RenderToolbar(builder);

                // Shows the skeleton while the first load runs, the empty state when the
                // unfiltered list has no items, and otherwise the list. The empty state depends on
                // items, not VisibleItems, so filters that match nothing still render the list
                // card with no rows.
                if (isLoading)
                {
                    builder.OpenComponent<PanelSkeleton>(190);
                    builder.CloseComponent();
                }
                else if (items.Count == 0)
                {
                    RenderEmpty(builder);
                }
                else
                {
                    RenderList(builder);
                }
            }

            builder.CloseElement();

            // Both dialogs sit outside the page div and stay in the tree, with their Visible flags
            // deciding what shows. They render even for unauthorized users, where nothing opens
            // them.
            RenderItemDialog(builder);
            RenderMovementDialog(builder);
        }

        /// <summary>
        /// Builds the search box, the two labelled buttons, the FabMenu with the same actions, and
        /// the view filter bar.
        /// </summary>
        private void RenderToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "pn-toolbar");
            builder.AddAttribute(102, CssScope);

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "pn-toolbar-row");
            builder.AddAttribute(105, CssScope);

            builder.OpenElement(106, "label");
            builder.AddAttribute(107, "class", "pn-search");
            builder.AddAttribute(108, CssScope);
            builder.AddMarkupContent(109, $"<span class=\"e-icons e-search\" {CssScope}></span>");
            builder.OpenElement(110, "input");
            builder.AddAttribute(111, "type", "search");
            builder.AddAttribute(112, "placeholder", "Buscar insumo");
            builder.AddAttribute(113, "value", search);
            // Writes search on each keystroke. The EventCallback re-renders the page, so
            // VisibleItems is re-filtered as the user types.
            builder.AddAttribute(114, "oninput",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => search = e.Value?.ToString()));
            builder.AddAttribute(115, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<SfButton>(116);
            // Hidden on mobile by pn-hide-mobile; the FabMenu below offers the same two actions.
            builder.AddAttribute(117, "CssClass", "e-outline pn-action pn-hide-mobile");
            builder.AddAttribute(118, "IconCss", "e-icons e-changes-track");
            builder.AddAttribute(119, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMovements));
            builder.AddAttribute(120, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Movimentações")));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(121);
            builder.AddAttribute(122, "CssClass", "e-primary pn-action pn-hide-mobile");
            builder.AddAttribute(123, "IconCss", "e-icons e-plus");
            builder.AddAttribute(124, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
            builder.AddAttribute(125, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Novo insumo")));
            builder.CloseComponent();

            builder.OpenComponent<FabMenu>(126);
            builder.AddAttribute(127, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<FabMenuItem>(0);
                menu.AddAttribute(1, "Label", "Novo insumo");
                menu.AddAttribute(2, "OnClick", EventCallback.Factory.Create(this, OpenCreateModal));
                menu.CloseComponent();

                menu.OpenComponent<FabMenuItem>(3);
                menu.AddAttribute(4, "Label", "Movimentações");
                menu.AddAttribute(5, "Icon", "e-changes-track");
                menu.AddAttribute(6, "Secondary", true);
                menu.AddAttribute(7, "OnClick", EventCallback.Factory.Create(this, OpenMovements));
                menu.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();

            // Filter bar over viewFilters. OnSelect takes a nullable view, and null means no view
            // filter in VisibleItems.
            builder.OpenComponent<PanelFilters<StockView>>(128);
            builder.AddAttribute(129, "Items", viewFilters);
            builder.AddAttribute(130, "Selected", view);
            builder.AddAttribute(131, "AllLabel", "Todos");
            builder.AddAttribute(132, "OnSelect",
                EventCallback.Factory.Create<StockView?>(this, value => view = value));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Shown only when the list holds no items at all; its button opens the create dialog like
        /// the toolbar one.
        /// </summary>
        private void RenderEmpty(RenderTreeBuilder builder)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "pn-empty");
            builder.AddAttribute(202, CssScope);
            builder.AddMarkupContent(203, $"<p {CssScope}>Nenhum insumo cadastrado.</p>");

            builder.OpenComponent<SfButton>(204);
            builder.AddAttribute(205, "CssClass", "e-primary pn-action");
            builder.AddAttribute(206, "IconCss", "e-icons e-plus");
            builder.AddAttribute(207, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
            builder.AddAttribute(208, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Novo insumo")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders one row per visible item: name and tags, minimum and cost, an editable balance,
        /// and the action buttons.
        /// </summary>
        private void RenderList(RenderTreeBuilder builder)
        {
            builder.OpenElement(300, "section");
            builder.AddAttribute(301, "class", "pn-card");
            builder.AddAttribute(302, CssScope);

            builder.OpenElement(303, "div");
            builder.AddAttribute(304, "class", "pn-list");
            builder.AddAttribute(305, CssScope);

            // Each iteration has its own s, so the callbacks created below act on the row they
            // were built for.
            foreach (var s in VisibleItems)
            {
                // Computed once per row and used for both the badge text and its CSS class.
                var level = StockDisplay.Level(s.Quantity, s.MinimumQuantity);

                builder.OpenElement(306, "div");
                // Inactive rows add pn-off; active rows concatenate null, leaving a trailing space
                // in the class.
                builder.AddAttribute(307, "class", "pn-item pn-plain " + (s.Active ? null : "pn-off"));
                builder.AddAttribute(308, CssScope);
                // Keying by Id keeps each row's child components tied to the same item when a
                // reload or a filter change adds, removes or reorders rows.
                builder.SetKey(s.Id);

                builder.OpenElement(309, "div");
                builder.AddAttribute(310, "class", "pn-main");
                builder.AddAttribute(311, CssScope);

                builder.OpenElement(312, "div");
                builder.AddAttribute(313, "class", "pn-name");
                builder.AddAttribute(314, CssScope);
                builder.OpenElement(315, "span");
                builder.AddAttribute(316, CssScope);
                builder.AddContent(317, s.Name);
                builder.CloseElement();

                // An inactive item shows only "Inativo" instead of a level badge.
                if (!s.Active)
                {
                    builder.AddMarkupContent(318, $"<span class=\"pn-tag\" {CssScope}>Inativo</span>");
                }
                else
                {
                    builder.OpenElement(319, "span");
                    builder.AddAttribute(320, "class", "pn-tag " + LevelCss(level));
                    builder.AddAttribute(321, CssScope);
                    builder.AddContent(322, LevelText(level));
                    builder.CloseElement();
                }

                // Items linked to a product get a "Revenda" tag.
                if (s.ProductId.HasValue)
                {
                    builder.AddMarkupContent(323, $"<span class=\"pn-tag\" {CssScope}>Revenda</span>");
                }

                builder.CloseElement();

                builder.OpenElement(324, "span");
                builder.AddAttribute(325, "class", "pn-sub");
                builder.AddAttribute(326, CssScope);
                builder.AddMarkupContent(327, "Mínimo ");
                builder.AddContent(328, StockDisplay.Quantity(s.MinimumQuantity, s.Unit));
                // Cost appears only when positive, formatted as currency with BrazilCulture and
                // followed by the unit name.
                builder.AddContent(329, s.Cost > 0
                    ? " · " + s.Cost.ToString("C2", BrazilCulture.Value) + " / " + StockDisplay.Unit(s.Unit)
                    : "");
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(330, "div");
                builder.AddAttribute(331, "class", "pn-fields");
                builder.AddAttribute(332, CssScope);
                builder.OpenElement(333, "div");
                builder.AddAttribute(334, "class", "pn-field");
                builder.AddAttribute(335, CssScope);
                builder.AddMarkupContent(336, $"<span class=\"pn-field-label\" {CssScope}>Saldo</span>");

                builder.OpenComponent<PanelNumber>(337);
                builder.AddAttribute(338, "Value", s.Quantity);
                // Whole numbers for items counted in units, three decimals for other units.
                builder.AddAttribute(339, "Decimals", s.Unit == StockUnit.Unit ? 0 : 3);
                builder.AddAttribute(340, "Suffix", StockDisplay.Unit(s.Unit));
                builder.AddAttribute(341, "Label", "Saldo");
                // Disabled while any count or toggle is running, and for inactive items.
                builder.AddAttribute(342, "Disabled", busy || !s.Active);
                // Committing a value records it as a counted balance through CountAsync.
                builder.AddAttribute(343, "OnCommit",
                    EventCallback.Factory.Create<decimal>(this, quantity => CountAsync(s, quantity)));
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(344, "div");
                builder.AddAttribute(345, "class", "pn-end st-end");
                builder.AddAttribute(346, CssScope);

                builder.OpenComponent<SfButton>(347);
                builder.AddAttribute(348, "CssClass", "e-small e-outline");
                // Purchase and loss buttons are off for inactive items. The switch below is
                // disabled only while busy, so inactive items can still be switched back on.
                builder.AddAttribute(349, "Disabled", !s.Active);
                builder.AddAttribute(350, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMovement(s, StockMovementType.Purchase)));
                builder.AddAttribute(351, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Entrada")));
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(352);
                builder.AddAttribute(353, "CssClass", "e-small e-outline");
                builder.AddAttribute(354, "Disabled", !s.Active);
                builder.AddAttribute(355, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMovement(s, StockMovementType.Loss)));
                builder.AddAttribute(356, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Perda")));
                builder.CloseComponent();

                builder.OpenComponent<PanelSwitch>(357);
                builder.AddAttribute(358, "On", s.Active);
                builder.AddAttribute(359, "Disabled", busy);
                // Toggling calls SetActiveAsync with the new value; turning an item off asks for
                // confirmation first.
                builder.AddAttribute(360, "OnChange",
                    EventCallback.Factory.Create<bool>(this, active => SetActiveAsync(s, active)));
                builder.CloseComponent();

                builder.OpenElement(361, "button");
                builder.AddAttribute(362, "type", "button");
                builder.AddAttribute(363, "class", "pn-icon-btn");
                builder.AddAttribute(364, "title", "Histórico");
                // Opens the movement history filtered to this item through the item query
                // parameter.
                builder.AddAttribute(365, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo($"/stock/movements?item={s.Id}")));
                builder.AddAttribute(366, CssScope);
                builder.AddMarkupContent(367, $"<span class=\"e-icons e-changes-track\" {CssScope}></span>");
                builder.CloseElement();

                builder.OpenElement(368, "button");
                builder.AddAttribute(369, "type", "button");
                builder.AddAttribute(370, "class", "pn-icon-btn");
                builder.AddAttribute(371, "title", "Editar");
                // Opens the item dialog in edit mode, filled with this row's values.
                builder.AddAttribute(372, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(s)));
                builder.AddAttribute(373, CssScope);
                builder.AddMarkupContent(374, $"<span class=\"e-icons e-edit\" {CssScope}></span>");
                builder.CloseElement();

                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Create/edit dialog whose title, opening balance field and save path all follow
        /// editingId. Closing it through the icon flows back into showModal via VisibleChanged.
        /// </summary>
        private void RenderItemDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(400);
            builder.AddAttribute(401, "Width", "480px");
            builder.AddAttribute(402, "IsModal", true);
            builder.AddAttribute(403, "ShowCloseIcon", true);
            builder.AddAttribute(404, "Header", editingId is null ? "Novo insumo" : "Editar insumo");
            builder.AddAttribute(405, "Visible", showModal);
            builder.AddAttribute(406, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showModal = value));
            builder.AddAttribute(407, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(0);
                dialog.AddAttribute(1, "Content", (RenderFragment)(content =>
                {
                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "class", "cg-form");
                    content.AddAttribute(2, CssScope);

                    content.OpenElement(3, "div");
                    content.AddAttribute(4, "class", "cg-field");
                    content.AddAttribute(5, CssScope);
                    content.AddMarkupContent(6, $"<label {CssScope}>Nome</label>");
                    content.OpenComponent<SfTextBox>(7);
                    content.AddAttribute(8, "Placeholder", "Ex.: Farinha de trigo, Queijo, Refrigerante lata");
                    content.AddAttribute(9, "Value", formName);
                    content.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formName = value));
                    // Each input gets Value, ValueChanged and ValueExpression, the same trio a
                    // @bind-Value binding supplies.
                    content.AddAttribute(11, "ValueExpression", (Expression<Func<string>>)(() => formName));
                    content.CloseComponent();
                    content.OpenComponent<FieldError>(12);
                    content.AddAttribute(13, "For", "Name");
                    content.AddAttribute(14, "Errors", fieldErrors);
                    content.CloseComponent();
                    content.CloseElement();

                    content.OpenElement(15, "div");
                    content.AddAttribute(16, "class", "cg-field");
                    content.AddAttribute(17, CssScope);
                    content.AddMarkupContent(18, $"<label {CssScope}>Unidade</label>");
                    // Bound to StockUnit values from unitOptions. The field settings map
                    // UnitOption's Text and Value properties.
                    content.OpenComponent<SfDropDownList<StockUnit, UnitOption>>(19);
                    content.AddAttribute(20, "DataSource", unitOptions);
                    content.AddAttribute(21, "Value", formUnit);
                    content.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<StockUnit>(this, value => formUnit = value));
                    content.AddAttribute(23, "ValueExpression", (Expression<Func<StockUnit>>)(() => formUnit));
                    content.AddAttribute(24, "ChildContent", (RenderFragment)(fields =>
                    {
                        fields.OpenComponent<DropDownListFieldSettings>(0);
                        fields.AddAttribute(1, "Text", "Text");
                        fields.AddAttribute(2, "Value", "Value");
                        fields.CloseComponent();
                    }));
                    content.CloseComponent();
                    content.CloseElement();

                    content.OpenElement(25, "div");
                    content.AddAttribute(26, "class", "st-row");
                    content.AddAttribute(27, CssScope);

                    content.OpenElement(28, "div");
                    content.AddAttribute(29, "class", "cg-field");
                    content.AddAttribute(30, CssScope);
                    content.OpenElement(31, "label");
                    content.AddAttribute(32, CssScope);
                    content.AddContent(33, "Estoque mínimo (");
                    // The label shows the currently chosen unit, so it updates as soon as the
                    // dropdown changes formUnit.
                    content.AddContent(34, StockDisplay.Unit(formUnit));
                    content.AddContent(35, ")");
                    content.CloseElement();
                    content.OpenComponent<SfNumericTextBox<decimal>>(36);
                    content.AddAttribute(37, "Min", 0m);
                    content.AddAttribute(38, "Format", "#,0.###");
                    // Up to three decimals, matching the row display for items not counted in
                    // units; Min keeps it at 0 or above.
                    content.AddAttribute(39, "Decimals", (int?)3);
                    content.AddAttribute(40, "Value", formMinimum);
                    content.AddAttribute(41, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => formMinimum = value));
                    content.AddAttribute(42, "ValueExpression", (Expression<Func<decimal>>)(() => formMinimum));
                    content.CloseComponent();
                    content.OpenComponent<FieldError>(43);
                    content.AddAttribute(44, "For", "MinimumQuantity");
                    content.AddAttribute(45, "Errors", fieldErrors);
                    content.CloseComponent();
                    content.CloseElement();

                    content.OpenElement(46, "div");
                    content.AddAttribute(47, "class", "cg-field");
                    content.AddAttribute(48, CssScope);
                    content.OpenElement(49, "label");
                    content.AddAttribute(50, CssScope);
                    content.AddContent(51, "Custo por ");
                    content.AddContent(52, StockDisplay.Unit(formUnit));
                    content.AddContent(53, " (R$)");
                    content.CloseElement();
                    content.OpenComponent<SfNumericTextBox<decimal>>(54);
                    content.AddAttribute(55, "Min", 0m);
                    // Cost is formatted as currency and cannot go below 0.
                    content.AddAttribute(56, "Format", "c2");
                    content.AddAttribute(57, "Value", formCost);
                    content.AddAttribute(58, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => formCost = value));
                    content.AddAttribute(59, "ValueExpression", (Expression<Func<decimal>>)(() => formCost));
                    content.CloseComponent();
                    content.OpenComponent<FieldError>(60);
                    content.AddAttribute(61, "For", "Cost");
                    content.AddAttribute(62, "Errors", fieldErrors);
                    content.CloseComponent();
                    content.CloseElement();

                    content.CloseElement();

                    // The opening balance appears only when creating; an existing item's balance
                    // is changed through a count or a movement.
                    if (editingId is null)
                    {
                        content.OpenElement(63, "div");
                        content.AddAttribute(64, "class", "cg-field");
                        content.AddAttribute(65, CssScope);
                        content.OpenElement(66, "label");
                        content.AddAttribute(67, CssScope);
                        content.AddContent(68, "Saldo atual (");
                        content.AddContent(69, StockDisplay.Unit(formUnit));
                        content.AddContent(70, ")");
                        content.CloseElement();
                        content.OpenComponent<SfNumericTextBox<decimal>>(71);
                        content.AddAttribute(72, "Min", 0m);
                        content.AddAttribute(73, "Format", "#,0.###");
                        content.AddAttribute(74, "Decimals", (int?)3);
                        content.AddAttribute(75, "Value", formInitial);
                        content.AddAttribute(76, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => formInitial = value));
                        content.AddAttribute(77, "ValueExpression", (Expression<Func<decimal>>)(() => formInitial));
                        content.CloseComponent();
                        content.OpenComponent<FieldError>(78);
                        content.AddAttribute(79, "For", "InitialQuantity");
                        content.AddAttribute(80, "Errors", fieldErrors);
                        content.CloseComponent();
                        content.CloseElement();
                    }

                    content.CloseElement();
                }));
                dialog.AddAttribute(2, "FooterTemplate", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<SfButton>(0);
                    footer.AddAttribute(1, "CssClass", "e-flat");
                    footer.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showModal = false));
                    footer.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Cancelar")));
                    footer.CloseComponent();

                    footer.OpenComponent<SfButton>(4);
                    footer.AddAttribute(5, "CssClass", "e-primary");
                    footer.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveItem));
                    // Disabled during any save, and its text switches to "Salvando..." meanwhile.
                    footer.AddAttribute(7, "Disabled", isSaving);
                    footer.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(0, isSaving ? "Salvando..." : "Salvar")));
                    footer.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Movement dialog whose header, labels, placeholder and preview all come from the computed
        /// properties over movementType and movementItem.
        /// </summary>
        private void RenderMovementDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(500);
            builder.AddAttribute(501, "Width", "440px");
            builder.AddAttribute(502, "IsModal", true);
            builder.AddAttribute(503, "ShowCloseIcon", true);
            builder.AddAttribute(504, "Header", MovementTitle);
            builder.AddAttribute(505, "Visible", showMovement);
            builder.AddAttribute(506, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showMovement = value));
            builder.AddAttribute(507, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(0);
                dialog.AddAttribute(1, "Content", (RenderFragment)(content =>
                {
                    // Before the first OpenMovement there is no item, so the dialog body is empty.
                    if (movementItem is not { } item)
                    {
                        return;
                    }

                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "class", "cg-form");
                    content.AddAttribute(2, CssScope);

                    content.OpenElement(3, "div");
                    content.AddAttribute(4, "class", "st-current");
                    content.AddAttribute(5, CssScope);
                    content.AddMarkupContent(6, $"<span {CssScope}>Saldo atual</span>");
                    content.OpenElement(7, "strong");
                    content.AddAttribute(8, CssScope);
                    // Balance taken from the snapshot captured when the dialog opened.
                    content.AddContent(9, StockDisplay.Quantity(item.Quantity, item.Unit));
                    content.CloseElement();
                    content.CloseElement();

                    content.OpenElement(10, "div");
                    content.AddAttribute(11, "class", "cg-field");
                    content.AddAttribute(12, CssScope);
                    content.OpenElement(13, "label");
                    content.AddAttribute(14, CssScope);
                    content.AddContent(15, QuantityLabel);
                    content.AddContent(16, " (");
                    content.AddContent(17, StockDisplay.Unit(item.Unit));
                    content.AddContent(18, ")");
                    content.CloseElement();
                    content.OpenComponent<SfNumericTextBox<decimal>>(19);
                    // The input floors at 0, so purchases and losses are typed as positive amounts
                    // and the type supplies the direction.
                    content.AddAttribute(20, "Min", 0m);
                    content.AddAttribute(21, "Format", "#,0.###");
                    content.AddAttribute(22, "Decimals", (int?)3);
                    content.AddAttribute(23, "Value", movementQuantity);
                    content.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => movementQuantity = value));
                    content.AddAttribute(25, "ValueExpression", (Expression<Func<decimal>>)(() => movementQuantity));
                    content.CloseComponent();
                    content.OpenComponent<FieldError>(26);
                    content.AddAttribute(27, "For", "Quantity");
                    content.AddAttribute(28, "Errors", fieldErrors);
                    content.CloseComponent();
                    content.CloseElement();

                    if (movementType == StockMovementType.Purchase)
                    {
                        content.OpenElement(29, "div");
                        content.AddAttribute(30, "class", "cg-field");
                        content.AddAttribute(31, CssScope);
                        content.OpenElement(32, "label");
                        content.AddAttribute(33, CssScope);
                        content.AddContent(34, "Custo por ");
                        content.AddContent(35, StockDisplay.Unit(item.Unit));
                        content.AddContent(36, " (R$, opcional)");
                        content.CloseElement();
                        // Nullable so the cost can be left empty; SaveMovement sends it only for
                        // purchases.
                        content.OpenComponent<SfNumericTextBox<decimal?>>(37);
                        content.AddAttribute(38, "Min", (decimal?)0m);
                        content.AddAttribute(39, "Format", "c2");
                        content.AddAttribute(40, "Value", movementCost);
                        content.AddAttribute(41, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => movementCost = value));
                        content.AddAttribute(42, "ValueExpression", (Expression<Func<decimal?>>)(() => movementCost));
                        content.CloseComponent();
                        content.CloseElement();
                    }

                    // The preview appears only when MovementPreview yields a value, so not for a
                    // zero purchase or loss.
                    if (MovementPreview is string preview)
                    {
                        content.OpenElement(43, "div");
                        content.AddAttribute(44, "class", "st-preview");
                        content.AddAttribute(45, CssScope);
                        content.AddContent(46, "Fica em ");
                        content.OpenElement(47, "strong");
                        content.AddAttribute(48, CssScope);
                        content.AddContent(49, preview);
                        content.CloseElement();
                        content.CloseElement();
                    }

                    content.OpenElement(50, "div");
                    content.AddAttribute(51, "class", "cg-field");
                    content.AddAttribute(52, CssScope);
                    content.AddMarkupContent(53, $"<label {CssScope}>Observação (opcional)</label>");
                    content.OpenComponent<SfTextBox>(54);
                    content.AddAttribute(55, "Placeholder", NotePlaceholder);
                    content.AddAttribute(56, "Value", movementNote);
                    content.AddAttribute(57, "ValueChanged", EventCallback.Factory.Create<string>(this, value => movementNote = value));
                    // Bound as string? because the note starts null and may stay null.
                    content.AddAttribute(58, "ValueExpression", (Expression<Func<string?>>)(() => movementNote));
                    content.CloseComponent();
                    content.CloseElement();

                    content.CloseElement();
                }));
                dialog.AddAttribute(2, "FooterTemplate", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<SfButton>(0);
                    footer.AddAttribute(1, "CssClass", "e-flat");
                    footer.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showMovement = false));
                    footer.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Cancelar")));
                    footer.CloseComponent();

                    footer.OpenComponent<SfButton>(4);
                    footer.AddAttribute(5, "CssClass", "e-primary");
                    footer.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveMovement));
                    // Shares isSaving with the item dialog's Save button.
                    footer.AddAttribute(7, "Disabled", isSaving);
                    footer.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(0, isSaving ? "Salvando..." : "Lançar")));
                    footer.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Dropdown row whose property names are the ones DropDownListFieldSettings maps as Text
        /// and Value.
        /// </summary>
        public record UnitOption(string Text, StockUnit Value);

        /// <summary>
        /// Filter views. The "all" choice is a null StockView? rather than a member.
        /// </summary>
        private enum StockView
        {
            Low,
            Empty,
            Inactive,
        }
    }
}
