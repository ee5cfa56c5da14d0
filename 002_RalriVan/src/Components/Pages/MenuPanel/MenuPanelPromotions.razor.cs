/*
 * Renders an admin page that lists every promotion, filters the list on the client, and creates,
 * edits, pauses or deletes promotions through a modal form. On first load it fetches products and
 * categories in parallel for the form's pickers. It then pages through the promotion service until
 * all promotions are in memory. The list, the search text, the status filter and every form field
 * live in private fields; each handler changes them and Blazor re-renders from them. Saving,
 * toggling and deleting all go through the promotion service and, on success, reload the full list
 * instead of patching it locally.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Promotion.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.Promotion;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.MenuPanel
{
    /// <summary>
    /// Holds all page state in private fields. The form fields only matter while showModal is true,
    /// and OpenCreateModal or OpenEditModal overwrites them before each opening.
    /// </summary>
    public class MenuPanelPromotions : ComponentBase
    {
        /// <summary>
        /// Item shape for the kind drop-down. Its property names Text and Value are the names
        /// mapped in DropDownListFieldSettings, so renaming them breaks the binding.
        /// </summary>
        public record KindOption(string Text, PromotionKind Value);

        /// <summary>
        /// Number of promotions asked for per request when LoadAsync walks the pages. For example,
        /// with 250 promotions and three total pages, LoadAsync makes three calls.
        /// </summary>
        private const int PageSize = 100;

        /// <summary>
        /// Injected by the framework before OnInitializedAsync runs; the null-forgiving default
        /// only silences the compiler.
        /// </summary>
        [Inject] private IToastService Toast { get; set; } = default!;
        [Inject] private ICategoryService CategoryService { get; set; } = default!;
        [Inject] private IProductService ProductService { get; set; } = default!;
        [Inject] private IPromotionService PromotionService { get; set; } = default!;

        /// <summary>
        /// Built once per component instance from PromotionDisplay.Kinds, pairing each kind with
        /// its display name for the drop-down.
        /// </summary>
        private readonly List<KindOption> kindOptions = PromotionDisplay.Kinds
            .Select(k => new KindOption(PromotionDisplay.KindName(k), k)).ToList();

        /// <summary>
        /// True until OnInitializedAsync has loaded the pickers and the first promotion list. While
        /// true, the page shows a skeleton instead of the list or the empty state.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Set while a toggle or delete runs. It disables every status switch and makes
        /// DeletePromotion return early, so a second delete cannot start while one is pending.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Full list from the service, kept sorted active-first and then by name; search and status
        /// filtering happen in VisiblePromotions, not here.
        /// </summary>
        private List<PromotionResponse> promotions = [];
        /// <summary>
        /// Captured once when the component is created. The 'Em andamento' tag is judged against
        /// this instant until the component is recreated, not against the live clock.
        /// </summary>
        private readonly DateTime now = StoreRules.BrazilNow();
        /// <summary>
        /// Picker data sorted by name; empty until OnInitializedAsync finishes.
        /// </summary>
        private List<ProductResponse> products = [];
        private List<CategoryResponse> categories = [];

        /// <summary>
        /// Raw text from the search input. It is trimmed only when compared, so surrounding spaces
        /// do not affect the match.
        /// </summary>
        private string? search;
        /// <summary>
        /// Null means no status filter (the 'Todas' option); true keeps active promotions and false
        /// keeps paused ones.
        /// </summary>
        private bool? activeFilter;
        /// <summary>
        /// Options handed to PanelFilters; each value is compared with PromotionResponse.Active.
        /// </summary>
        private static readonly IReadOnlyList<(bool Value, string Label)> statusFilters =
        [
            (true, "Ativas"),
            (false, "Pausadas")
        ];

        // ── Modal (criar/editar) ────────────────────────────────────────────

        private bool showModal;
        /// <summary>
        /// Active flag of the promotion being edited. It is sent unchanged in the update request
        /// because the form has no control for it; new promotions start as true.
        /// </summary>
        private bool editingActive = true;
        /// <summary>
        /// Null while creating and the promotion id while editing. It picks the dialog header and
        /// the success message, and decides whether SavePromotion calls CreateAsync or UpdateAsync.
        /// </summary>
        private Guid? editingId;
        private string formName = string.Empty;
        private PromotionKind formKind = PromotionKind.Percent;
        private decimal formValue;
        private List<Guid> formProductIds = [];
        private List<Guid> formCategoryIds = [];
        /// <summary>
        /// Holds each selected channel as its own flag value; ChannelsValue ORs them into the
        /// single value the requests carry.
        /// </summary>
        private HashSet<PromotionChannel> formChannels = [];
        /// <summary>
        /// An empty set means no day restriction, as the field label tells the user.
        /// </summary>
        private HashSet<DayOfWeek> formDays = [];
        /// <summary>
        /// The time pickers need a DateTime, so only the TimeOfDay part of these is used.
        /// OpenEditModal puts the stored time on today's date, and SavePromotion reads TimeOfDay
        /// back.
        /// </summary>
        private DateTime? formStartTime;
        private DateTime? formEndTime;
        /// <summary>
        /// Only the date part is sent; SavePromotion converts these with DateOnly.FromDateTime.
        /// </summary>
        private DateTime? formStartDate;
        private DateTime? formEndDate;
        /// <summary>
        /// Field errors from the last failed save, keyed by field name as the FieldError components
        /// look them up; null shows no errors.
        /// </summary>
        private Dictionary<string, string>? fieldErrors;
        /// <summary>
        /// True while a save request runs. It disables the save button, changes its text, and makes
        /// SavePromotion return at once if clicked again.
        /// </summary>
        private bool isSaving;

        /// <summary>
        /// The meaning of formValue depends on the kind. Percent is a percent, Amount is
        /// an amount off per unit, and any other kind is the promotional price itself.
        /// </summary>
        private string ValueLabel => formKind switch
        {
            PromotionKind.Percent => "Desconto (%)",
            PromotionKind.Amount => "Desconto por unidade (R$)",
            _ => "Preço promocional (R$)"
        };

        /// <summary>
        /// Renders the toolbar and the status filter, then one of three states: skeleton, empty
        /// message or list. The dialog is always rendered, and its Visible parameter decides
        /// whether it shows. The empty message depends on the unfiltered promotions count, so a
        /// search or filter that matches nothing leaves an empty card rather than the message.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pn-toolbar");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pn-toolbar-row");

            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "pn-search");
            builder.AddMarkupContent(6, "<span class=\"e-icons e-search\"></span>");
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "type", "search");
            builder.AddAttribute(9, "placeholder", "Buscar promoção");
            builder.AddAttribute(10, "value", search);
            // Updates search on every keystroke. Because the handler is an EventCallback on this
            // component, the page re-renders and VisiblePromotions re-filters each time.
            builder.AddAttribute(11, "oninput",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => search = e.Value?.ToString()));
            builder.CloseElement();
            builder.CloseElement();

            // This button and the FabMenu after it offer the same create action; the
            // pn-hide-mobile class is applied only to this button.
            builder.OpenComponent<SfButton>(12);
            builder.AddComponentParameter(13, "CssClass", "e-primary pn-action pn-hide-mobile");
            builder.AddComponentParameter(14, "IconCss", "e-icons e-plus");
            builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(content => content.AddContent(17, "Nova promoção")));
            builder.CloseComponent();

            builder.OpenComponent<FabMenu>(18);
            builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<FabMenuItem>(20);
                menu.AddComponentParameter(21, "Label", "Nova promoção");
                menu.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, OpenCreateModal));
                menu.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();

            // Selected is null for 'Todas'. OnSelect assigns whatever the filter returns,
            // including null, straight to activeFilter.
            builder.OpenComponent<PanelFilters<bool>>(23);
            builder.AddComponentParameter(24, "Items", statusFilters);
            builder.AddComponentParameter(25, "Selected", activeFilter);
            builder.AddComponentParameter(26, "AllLabel", "Todas");
            builder.AddComponentParameter(27, "OnSelect",
                EventCallback.Factory.Create<bool?>(this, value => activeFilter = value));
            builder.CloseComponent();

            builder.CloseElement();

            if (isLoading)
            {
                builder.OpenComponent<PanelSkeleton>(28);
                builder.CloseComponent();
            }
            else if (promotions.Count == 0)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "pn-empty");
                builder.AddMarkupContent(31, "<p>Nenhuma promoção cadastrada.</p>");
                builder.OpenComponent<SfButton>(32);
                builder.AddComponentParameter(33, "CssClass", "e-primary pn-action");
                builder.AddComponentParameter(34, "IconCss", "e-icons e-plus");
                builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
                builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(content => content.AddContent(37, "Nova promoção")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(38, "section");
                builder.AddAttribute(39, "class", "pn-card");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "pn-list");

                // Iterates the filtered view, which re-evaluates the search and status filter on
                // each render.
                foreach (var p in VisiblePromotions)
                {
                    builder.OpenElement(42, "div");
                    // Concatenating null leaves 'pn-item pr-item ' for active promotions; paused
                    // ones also get pn-off.
                    builder.AddAttribute(43, "class", "pn-item pr-item " + (p.Active ? null : "pn-off"));
                    // Keys each row by promotion id so Blazor matches rows across renders when
                    // filtering or reloading changes the order, since every row reuses the same
                    // sequence numbers 42 to 70.
                    builder.SetKey(p.Id);

                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "pn-main");
                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "pn-name");
                    builder.OpenElement(48, "span");
                    builder.AddContent(49, p.Name);
                    builder.CloseElement();
                    // Checked against PromotionChannel.All and the fixed now field; what counts as
                    // running is decided in PromotionRules.IsRunning.
                    if (PromotionRules.IsRunning(p, PromotionChannel.All, now))
                    {
                        builder.AddMarkupContent(50, "<span class=\"pn-tag pn-tag-ok\">Em andamento</span>");
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "pn-end");

                    builder.OpenComponent<PanelSwitch>(53);
                    builder.AddComponentParameter(54, "On", p.Active);
                    builder.AddComponentParameter(55, "OnText", "Ativa");
                    builder.AddComponentParameter(56, "OffText", "Pausada");
                    // Disabled while any toggle or delete is in flight.
                    builder.AddComponentParameter(57, "Disabled", busy);
                    builder.AddComponentParameter(58, "OnChange",
                        EventCallback.Factory.Create<bool>(this, active => SetActiveAsync(p, active)));
                    builder.CloseComponent();

                    builder.OpenElement(59, "button");
                    builder.AddAttribute(60, "type", "button");
                    builder.AddAttribute(61, "class", "pn-icon-btn");
                    builder.AddAttribute(62, "title", "Editar");
                    // OpenEditModal copies this row's promotion into the form fields.
                    builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(p)));
                    builder.AddMarkupContent(64, "<span class=\"e-icons e-edit\"></span>");
                    builder.CloseElement();

                    builder.OpenElement(65, "button");
                    builder.AddAttribute(66, "type", "button");
                    builder.AddAttribute(67, "class", "pn-icon-btn");
                    builder.AddAttribute(68, "title", "Excluir");
                    builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeletePromotion(p)));
                    builder.AddMarkupContent(70, "<span class=\"e-icons e-trash\"></span>");
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // Showing and hiding is driven by showModal. VisibleChanged writes it back when the
            // user closes the dialog with the close icon, so the field stays in sync.
            builder.OpenComponent<SfDialog>(71);
            builder.AddComponentParameter(72, "Width", "min(620px, 96vw)");
            builder.AddComponentParameter(73, "IsModal", true);
            builder.AddComponentParameter(74, "ShowCloseIcon", true);
            // The header follows editingId, so it must be set before showModal turns the dialog
            // on.
            builder.AddComponentParameter(75, "Header", editingId is null ? "Nova promoção" : "Editar promoção");
            builder.AddComponentParameter(76, "Visible", showModal);
            builder.AddComponentParameter(77, "VisibleChanged",
                EventCallback.Factory.Create<bool>(this, value => showModal = value));
            builder.AddComponentParameter(78, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(79);
                // Content and footer are methods used as RenderFragments, so they read the current
                // form fields each time the dialog renders.
                dialog.AddComponentParameter(80, "Content", (RenderFragment)BuildModalContent);
                dialog.AddComponentParameter(81, "FooterTemplate", (RenderFragment)BuildModalFooter);
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the form inputs, each bound two ways to one form field through Value,
        /// ValueChanged and ValueExpression. Sequence numbers jump by three after every
        /// AddFieldError call because that helper uses its base number and the next two. For
        /// example, base 10 uses 10, 11 and 12, so the next element starts at 13.
        /// </summary>
        private void BuildModalContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cg-form");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "cg-field");
            builder.AddMarkupContent(4, "<label>Nome</label>");
            builder.OpenComponent<SfTextBox>(5);
            builder.AddComponentParameter(6, "Placeholder", "Ex.: Promoção de terça, Happy hour");
            builder.AddComponentParameter(7, "Value", formName);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formName = value));
            // Syncfusion inputs take this expression to identify the bound field, alongside Value
            // and ValueChanged.
            builder.AddComponentParameter(9, "ValueExpression", (Expression<Func<string>>)(() => formName));
            builder.CloseComponent();
            AddFieldError(builder, 10, "Name");
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "pr-row");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "cg-field");
            builder.AddMarkupContent(17, "<label>Tipo</label>");
            builder.OpenComponent<SfDropDownList<PromotionKind, KindOption>>(18);
            builder.AddComponentParameter(19, "DataSource", (IEnumerable<KindOption>)kindOptions);
            builder.AddComponentParameter(20, "Value", formKind);
            // Changing the kind re-renders the form, which updates ValueLabel and the number
            // format of the value input.
            builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<PromotionKind>(this, value => formKind = value));
            builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<PromotionKind>>)(() => formKind));
            builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(settings =>
            {
                settings.OpenComponent<DropDownListFieldSettings>(24);
                // Maps the drop-down's text and value to KindOption.Text and KindOption.Value by
                // property name.
                settings.AddComponentParameter(25, "Text", "Text");
                settings.AddComponentParameter(26, "Value", "Value");
                settings.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "cg-field");
            builder.OpenElement(29, "label");
            builder.AddContent(30, ValueLabel);
            builder.CloseElement();
            builder.OpenComponent<SfNumericTextBox<decimal>>(31);
            // Min 0 blocks negative values in the input. No upper limit is set here, not even for
            // percent.
            builder.AddComponentParameter(32, "Min", 0m);
            // Percent shows up to two decimals without a currency sign, for example 12.5. The
            // other kinds use the currency format with two decimals under the current culture.
            builder.AddComponentParameter(33, "Format", formKind == PromotionKind.Percent ? "0.##" : "c2");
            builder.AddComponentParameter(34, "Value", formValue);
            builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => formValue = value));
            builder.AddComponentParameter(36, "ValueExpression", (Expression<Func<decimal>>)(() => formValue));
            builder.CloseComponent();
            AddFieldError(builder, 37, "Value");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "cg-field");
            builder.AddMarkupContent(42, "<label>Produtos</label>");
            // Binds the selected product ids; ValueChanged replaces the whole list instead of
            // editing it in place.
            builder.OpenComponent<SfMultiSelect<List<Guid>, ProductResponse>>(43);
            builder.AddComponentParameter(44, "DataSource", (IEnumerable<ProductResponse>)products);
            builder.AddComponentParameter(45, "AllowFiltering", true);
            builder.AddComponentParameter(46, "Placeholder", "Escolha os produtos");
            builder.AddComponentParameter(47, "Mode", VisualMode.Box);
            builder.AddComponentParameter(48, "Value", formProductIds);
            builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<List<Guid>>(this, value => formProductIds = value));
            builder.AddComponentParameter(50, "ValueExpression", (Expression<Func<List<Guid>>>)(() => formProductIds));
            builder.AddComponentParameter(51, "ChildContent", (RenderFragment)(settings =>
            {
                settings.OpenComponent<MultiSelectFieldSettings>(52);
                settings.AddComponentParameter(53, "Text", "Name");
                // Shows each product's Name and stores its Id.
                settings.AddComponentParameter(54, "Value", "Id");
                settings.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "cg-field");
            builder.AddMarkupContent(57, "<label>Categorias inteiras</label>");
            builder.OpenComponent<SfMultiSelect<List<Guid>, CategoryResponse>>(58);
            builder.AddComponentParameter(59, "DataSource", (IEnumerable<CategoryResponse>)categories);
            builder.AddComponentParameter(60, "AllowFiltering", true);
            builder.AddComponentParameter(61, "Placeholder", "Escolha as categorias");
            builder.AddComponentParameter(62, "Mode", VisualMode.Box);
            builder.AddComponentParameter(63, "Value", formCategoryIds);
            builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<List<Guid>>(this, value => formCategoryIds = value));
            builder.AddComponentParameter(65, "ValueExpression", (Expression<Func<List<Guid>>>)(() => formCategoryIds));
            builder.AddComponentParameter(66, "ChildContent", (RenderFragment)(settings =>
            {
                settings.OpenComponent<MultiSelectFieldSettings>(67);
                settings.AddComponentParameter(68, "Text", "Name");
                settings.AddComponentParameter(69, "Value", "Id");
                settings.CloseComponent();
            }));
            builder.CloseComponent();
            // The only error slot for the two pickers is keyed ProductIds and sits under the
            // categories picker.
            AddFieldError(builder, 70, "ProductIds");
            builder.CloseElement();

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "cg-field");
            builder.AddMarkupContent(75, "<label>Onde vale</label>");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "pr-chips");
            // One toggle chip per channel. Clicking calls Toggle on formChannels, and the active
            // class follows set membership.
            foreach (var channel in PromotionDisplay.Channels)
            {
                builder.OpenElement(78, "button");
                builder.AddAttribute(79, "type", "button");
                builder.AddAttribute(80, "class", "pr-chip " + (formChannels.Contains(channel) ? "active" : ""));
                // Toggle changes the set in place; the EventCallback then re-renders, so the chip
                // class updates.
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(formChannels, channel)));
                builder.AddContent(82, PromotionDisplay.ChannelName(channel));
                builder.CloseElement();
            }
            builder.CloseElement();
            AddFieldError(builder, 83, "Channels");
            builder.CloseElement();

            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "cg-field");
            builder.AddMarkupContent(88, "<label>Dias (nenhum marcado = todos os dias)</label>");
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "pr-chips");
            // Same chip pattern for days. Leaving all days unselected sends an empty list.
            foreach (var day in PromotionDisplay.Week)
            {
                builder.OpenElement(91, "button");
                builder.AddAttribute(92, "type", "button");
                builder.AddAttribute(93, "class", "pr-chip " + (formDays.Contains(day) ? "active" : ""));
                builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(formDays, day)));
                builder.AddContent(95, PromotionDisplay.DayName(day));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "pr-row");

            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "cg-field");
            builder.AddMarkupContent(100, "<label>Das (opcional)</label>");
            builder.OpenComponent<SfTimePicker<DateTime?>>(101);
            builder.AddComponentParameter(102, "Format", "HH:mm");
            // Step 30 makes the picker's list offer times in half-hour increments.
            builder.AddComponentParameter(103, "Step", 30);
            builder.AddComponentParameter(104, "Value", formStartTime);
            builder.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => formStartTime = value));
            builder.AddComponentParameter(106, "ValueExpression", (Expression<Func<DateTime?>>)(() => formStartTime));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "cg-field");
            builder.AddMarkupContent(109, "<label>Até</label>");
            builder.OpenComponent<SfTimePicker<DateTime?>>(110);
            builder.AddComponentParameter(111, "Format", "HH:mm");
            builder.AddComponentParameter(112, "Step", 30);
            builder.AddComponentParameter(113, "Value", formEndTime);
            builder.AddComponentParameter(114, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => formEndTime = value));
            builder.AddComponentParameter(115, "ValueExpression", (Expression<Func<DateTime?>>)(() => formEndTime));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "pr-row");

            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "cg-field");
            builder.AddMarkupContent(120, "<label>Começa em (opcional)</label>");
            builder.OpenComponent<SfDatePicker<DateTime?>>(121);
            builder.AddComponentParameter(122, "Format", "dd/MM/yyyy");
            builder.AddComponentParameter(123, "Value", formStartDate);
            builder.AddComponentParameter(124, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => formStartDate = value));
            builder.AddComponentParameter(125, "ValueExpression", (Expression<Func<DateTime?>>)(() => formStartDate));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "cg-field");
            builder.AddMarkupContent(128, "<label>Termina em (opcional)</label>");
            builder.OpenComponent<SfDatePicker<DateTime?>>(129);
            builder.AddComponentParameter(130, "Format", "dd/MM/yyyy");
            builder.AddComponentParameter(131, "Value", formEndDate);
            builder.AddComponentParameter(132, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => formEndDate = value));
            builder.AddComponentParameter(133, "ValueExpression", (Expression<Func<DateTime?>>)(() => formEndDate));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // Time and date errors are shown once, below both rows, keyed by the start fields.
            AddFieldError(builder, 134, "StartTime");
            AddFieldError(builder, 137, "StartDate");

            builder.CloseElement();
        }

        /// <summary>
        /// Cancel only hides the dialog. The form fields keep their values until the next
        /// OpenCreateModal or OpenEditModal resets them.
        /// </summary>
        private void BuildModalFooter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfButton>(0);
            builder.AddComponentParameter(1, "CssClass", "e-flat");
            builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showModal = false));
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, "Cancelar")));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(5);
            builder.AddComponentParameter(6, "CssClass", "e-primary");
            // SavePromotion runs its own checks and ignores clicks while isSaving is true, even if
            // the disabled state has not rendered yet.
            builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SavePromotion));
            builder.AddComponentParameter(8, "Disabled", isSaving);
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, isSaving ? "Salvando..." : "Salvar")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one FieldError component at the given sequence and uses the next two numbers for
        /// its parameters, so callers must leave a gap of three. It passes the whole fieldErrors
        /// dictionary, possibly null, and the field key to look up.
        /// </summary>
        private void AddFieldError(RenderTreeBuilder builder, int sequence, string field)
        {
            builder.OpenComponent<FieldError>(sequence);
            builder.AddComponentParameter(sequence + 1, "For", field);
            builder.AddComponentParameter(sequence + 2, "Errors", fieldErrors);
            builder.CloseComponent();
        }

        /// <summary>
        /// Starts both picker requests before awaiting either, so they run concurrently.
        /// Task.WhenAll ensures both have completed before .Result is read, so reading it does not
        /// block. A null result from either service becomes an empty list. Promotions load only
        /// after the pickers, and isLoading drops only after that, so the skeleton covers all three
        /// loads.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var productsTask = ProductService.ListAllAsync();
            var categoriesTask = CategoryService.GetAllAsync(true);
            await Task.WhenAll(productsTask, categoriesTask);

            products = (productsTask.Result ?? []).OrderBy(p => p.Name).ToList();
            categories = (categoriesTask.Result ?? []).OrderBy(c => c.Name).ToList();

            await LoadAsync();
            isLoading = false;
        }

        /// <summary>
        /// Removes the value if present, otherwise adds it, using the false that HashSet.Remove
        /// returns when the value is absent. For example, with {Monday}, toggling Monday gives {}
        /// and toggling Friday gives {Monday, Friday}.
        /// </summary>
        private static void Toggle<T>(HashSet<T> set, T value)
        {
            if (!set.Remove(value))
                set.Add(value);
        }

        /// <summary>
        /// Requests pages 1, 2 and so on with PageSize and no search or status filter, appending
        /// each page. It stops at the first null result or empty page, or once the page number
        /// reaches TotalPages. With TotalPages 3 it requests pages 1, 2 and 3, then stops. If a
        /// request throws, promotions keeps its previous value because it is assigned only after
        /// the loop.
        /// </summary>
        private async Task LoadAsync()
        {
            var all = new List<PromotionResponse>();
            var page = 1;
            while (true)
            {
                var result = await PromotionService.SearchAsync(new PromotionFilterRequest(page, PageSize, null, null));
                // The pattern binds items only when the result and its Items are non-null and
                // non-empty; any other case ends the loop.
                if (result?.Items is not { Count: > 0 } items) break;
                all.AddRange(items);
                // This check also ends the loop after the first page when TotalPages is zero or
                // less.
                if (page >= result.TotalPages) break;
                page++;
            }

            // OrderByDescending on a bool puts true first, so active promotions come before paused
            // ones, and each group is sorted by name.
            promotions = all.OrderByDescending(p => p.Active).ThenBy(p => p.Name).ToList();
        }

        /// <summary>
        /// Filters lazily and is re-enumerated on each render. A blank search keeps everything;
        /// otherwise the trimmed text must appear in the name, ignoring case, so ' happy ' matches
        /// 'Happy hour'. The status filter then applies on top.
        /// </summary>
        private IEnumerable<PromotionResponse> VisiblePromotions =>
            promotions
                .Where(p => string.IsNullOrWhiteSpace(search) || p.Name.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
                .Where(p => activeFilter is null || p.Active == activeFilter.Value);

        /// <summary>
        /// Resets every form field to a blank promotion, clears old field errors and opens the
        /// dialog. Clearing editingId makes the next save a create.
        /// </summary>
        private void OpenCreateModal()
        {
            editingId = null;
            editingActive = true;
            formName = string.Empty;
            formKind = PromotionKind.Percent;
            formValue = 0;
            formProductIds = [];
            formCategoryIds = [];
            formChannels = [.. PromotionDisplay.Channels]; // por padrão vale em todos os canais
            formDays = [];
            formStartTime = null;
            formEndTime = null;
            formStartDate = null;
            formEndDate = null;
            fieldErrors = null;
            showModal = true;
        }

        /// <summary>
        /// Copies the promotion into the form fields. The spreads build new lists and sets, so
        /// changes in the form do not alter the loaded promotion object. Channels are split into
        /// the individual flags from PromotionDisplay.Channels that HasFlag finds in the stored
        /// value.
        /// </summary>
        private void OpenEditModal(PromotionResponse promotion)
        {
            editingId = promotion.Id;
            editingActive = promotion.Active;
            formName = promotion.Name;
            formKind = promotion.Kind;
            formValue = promotion.Value;
            formProductIds = [.. promotion.ProductIds];
            formCategoryIds = [.. promotion.CategoryIds];
            formChannels = [.. PromotionDisplay.Channels.Where(c => promotion.Channels.HasFlag(c))];
            formDays = [.. promotion.Days];
            // Times go onto today's date only because the picker needs a DateTime; the date part
            // is dropped again on save.
            formStartTime = promotion.StartTime is { } start ? DateTime.Today.Add(start) : null;
            formEndTime = promotion.EndTime is { } end ? DateTime.Today.Add(end) : null;
            // A DateOnly becomes midnight of that day for the date picker.
            formStartDate = promotion.StartDate?.ToDateTime(TimeOnly.MinValue);
            formEndDate = promotion.EndDate?.ToDateTime(TimeOnly.MinValue);
            fieldErrors = null;
            showModal = true;
        }

        /// <summary>
        /// ORs the selected flags together, starting from None. For example, two selected channels
        /// give their combined flag, and an empty set gives None.
        /// </summary>
        private PromotionChannel ChannelsValue =>
            formChannels.Aggregate(PromotionChannel.None, (all, c) => all | c);

        /// <summary>
        /// Checks the form locally, builds a create or update request from the fields and sends it.
        /// A failure keeps the dialog open with the server's message and field errors; a success
        /// closes it and reloads the list.
        /// </summary>
        private async Task SavePromotion()
        {
            // Guards against a second click while a request is pending.
            if (isSaving) return;

            if (string.IsNullOrWhiteSpace(formName))
            {
                Toast.Warning("O nome da promoção é obrigatório.");
                return;
            }

            // Requires at least one product or category in total; for example, 0 products and 2
            // categories passes.
            if (formProductIds.Count + formCategoryIds.Count == 0)
            {
                Toast.Warning("Escolha pelo menos um produto ou uma categoria.");
                return;
            }

            // Requires both times or neither. A start of 18:00 with no end is rejected, while two
            // empty times mean no time window.
            if (formStartTime.HasValue != formEndTime.HasValue)
            {
                Toast.Warning("Informe o horário de início e de fim, ou deixe os dois em branco.");
                return;
            }

            // Set before the first await so a second click sees isSaving. Old field errors are
            // cleared so that only the new response's errors show.
            isSaving = true;
            fieldErrors = null;
            try
            {
                // Converts the picker values back, sending only TimeOfDay for the times and only
                // the date for the dates.
                var days = formDays.ToList();
                var start = formStartTime?.TimeOfDay;
                var end = formEndTime?.TimeOfDay;
                var startDate = formStartDate is { } sd ? DateOnly.FromDateTime(sd) : (DateOnly?)null;
                var endDate = formEndDate is { } ed ? DateOnly.FromDateTime(ed) : (DateOnly?)null;

                // With an id, the update also carries editingActive, so saving an edit keeps the
                // promotion's current status; the create request has no active flag.
                var result = editingId is { } id
                    ? await PromotionService.UpdateAsync(id,
                        new UpdatePromotionRequest(formName.Trim(), formKind, formValue, ChannelsValue, days,
                            start, end, startDate, endDate, formProductIds, formCategoryIds, editingActive))
                    : await PromotionService.CreateAsync(
                        new CreatePromotionRequest(formName.Trim(), formKind, formValue, ChannelsValue, days,
                            start, end, startDate, endDate, formProductIds, formCategoryIds));

                if (!result.Success)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível salvar a promoção.");
                    // The dialog stays open so the user can fix the fields named in the errors.
                    fieldErrors = result.FieldErrors;
                    return;
                }

                Toast.Success(editingId is null ? "Promoção criada." : "Promoção atualizada.");
                showModal = false;
                // The reload replaces the whole list, so the edited promotion moves to its sorted
                // position.
                await LoadAsync();
            }
            finally
            {
                // Runs even if a request throws, so the save button does not stay disabled.
                isSaving = false;
            }
        }

        /// <summary>
        /// Resends every other field exactly as last loaded, changing only the active flag. busy
        /// disables all switches while the request runs. On failure the error is shown and the list
        /// is not reloaded.
        /// </summary>
        private async Task SetActiveAsync(PromotionResponse promotion, bool active)
        {
            busy = true;
            try
            {
                var result = await PromotionService.UpdateAsync(promotion.Id,
                    new UpdatePromotionRequest(promotion.Name, promotion.Kind, promotion.Value, promotion.Channels,
                        promotion.Days, promotion.StartTime, promotion.EndTime, promotion.StartDate, promotion.EndDate,
                        promotion.ProductIds, promotion.CategoryIds, active));

                if (!result.Success)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível alterar a promoção.");
                    return;
                }

                Toast.Success(active ? "Promoção ativada." : "Promoção pausada.");
                await LoadAsync();
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes and reloads. busy is set before the confirmation
        /// prompt, so switches stay disabled and further delete clicks are ignored while it is
        /// open. The finally block clears busy on cancel, failure or success.
        /// </summary>
        private async Task DeletePromotion(PromotionResponse promotion)
        {
            if (busy) return;
            busy = true;
            try
            {
                var confirmed = await Toast.ConfirmAsync(
                    $"Excluir a promoção \"{promotion.Name}\"? Os pedidos já feitos continuam com o desconto.",
                    null, "Confirmar", "Cancelar");
                if (!confirmed) return;

                var result = await PromotionService.DeleteAsync(promotion.Id);
                if (!result.Success)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível excluir a promoção.");
                    return;
                }

                Toast.Success("Promoção excluída.");
                await LoadAsync();
            }
            finally
            {
                busy = false;
            }
        }
    }
}
