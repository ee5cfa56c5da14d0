/*
 * Runs a coupon admin page: it loads every coupon through paged searches, lists them filtered by a
 * typed code fragment and an active/paused choice, and lets the user create or edit coupons in a
 * modal dialog, switch them on and off, share them, or delete them. The render tree is built by
 * hand from plain elements and Syncfusion components. The form fields are shared state:
 * OpenCreateModal or OpenEditModal fills them, the dialog binds to them, and SaveCoupon reads
 * them. After each successful create, update, toggle or delete, LoadAsync refetches the whole
 * list. The busy and isSaving flags keep overlapping actions from starting.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Coupon.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Coupon;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.MenuPanel;

public class MenuPanelCoupons : ComponentBase
{
    /// <summary>
    /// An attribute name with no value that is added to the plain elements and markup this
    /// component writes, so that scoped style selectors keyed on it match them; the Syncfusion
    /// components get no such attribute.
    /// </summary>
    private const string Scope = "b-jks3sh63le";

    /// <summary>
    /// Set once, when the component is created, from StoreRules.BrazilNow; StatusTag compares
    /// coupon dates with it, so a page left open past midnight keeps the earlier day.
    /// </summary>
    private readonly DateOnly today = DateOnly.FromDateTime(StoreRules.BrazilNow());

    /// <summary>
    /// These are the choices for the Tipo drop-down; each entry's Text is shown and its Value
    /// becomes formKind.
    /// </summary>
    private static readonly List<KindOption> kindOptions =
    [
        new("Porcentagem", CouponKind.Percent),
        new("Valor em reais", CouponKind.Amount),
        new("Frete grátis", CouponKind.FreeDelivery)
    ];

    /// <summary>
    /// Each call in the LoadAsync paging loop asks for this many coupons.
    /// </summary>
    private const int PageSize = 100;

    /// <summary>
    /// These are the pairs handed to PanelFilters; choosing one sets activeFilter to its Value, and
    /// AllLabel stands for null.
    /// </summary>
    private static readonly IReadOnlyList<(bool Value, string Label)> statusFilters =
    [
        (true, "Ativos"),
        (false, "Pausados")
    ];

    /// <summary>
    /// This is true while a toggle or a delete is in progress; it disables every row's switch and
    /// makes DeleteCoupon return at once.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Raw search text; VisibleCoupons trims it and treats null or whitespace as no filter.
    /// </summary>
    private string? search;

    private bool isLoading = true;

    /// <summary>
    /// true shows active coupons only, false shows paused ones only, and null shows all; the page
    /// opens on active.
    /// </summary>
    private bool? activeFilter = true;

    /// <summary>
    /// The full list from the last LoadAsync, with active coupons first; filtering happens only in
    /// VisibleCoupons, so this list is never narrowed.
    /// </summary>
    private List<CouponResponse> coupons = [];

    private bool showModal;
    /// <summary>
    /// null means the dialog creates a new coupon; otherwise it holds the Id of the coupon being
    /// edited, and it chooses both the header and the service call.
    /// </summary>
    private Guid? editingId;
    /// <summary>
    /// This holds the edited coupon's Active value so that saving an edit sends it back unchanged;
    /// the form has no control for it.
    /// </summary>
    private bool editingActive = true;

    private string formCode = string.Empty;
    private CouponKind formKind = CouponKind.Percent;
    private decimal formValue;
    private decimal? formMinimum;
    private int? formMaxUses;
    private DateTime? formStartDate;
    private DateTime? formEndDate;
    private bool formOncePerCustomer = true;
    private bool formFirstOrderOnly;

    /// <summary>
    /// This holds the per-field messages from the last failed save, keyed by names such as "Code"
    /// or "Value"; it is null when there are none.
    /// </summary>
    private Dictionary<string, string>? fieldErrors;
    /// <summary>
    /// This is true from the start to the end of SaveCoupon; it disables the Save button and stops
    /// a second save from starting.
    /// </summary>
    private bool isSaving;

    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IMenuLinkService MenuLink { get; set; } = default!;
    [Inject] private ICouponService CouponService { get; set; } = default!;

    /// <summary>
    /// The toolbar and the dialog are always rendered; only the middle section switches between the
    /// skeleton, the empty state and the list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderToolbar(builder);

        // The flag only becomes false after the first LoadAsync finishes, so the skeleton covers
        // the initial fetch; later reloads leave it false and keep the old list on screen.
        if (isLoading)
        {
            builder.OpenComponent<PanelSkeleton>(35);
            builder.CloseComponent();
        }
        else if (coupons.Count == 0)
        {
            // This branch depends on the unfiltered list, so when search or the status filter
            // hides every coupon, RenderList runs and shows an empty card rather than this
            // message.
            RenderEmpty(builder);
        }
        else
        {
            RenderList(builder);
        }

        // The dialog stays in the tree even while hidden; showModal alone decides whether it is
        // visible.
        RenderDialog(builder);
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pn-toolbar");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pn-toolbar-row");
        builder.AddAttribute(5, Scope);

        builder.OpenElement(6, "label");
        builder.AddAttribute(7, "class", "pn-search");
        builder.AddAttribute(8, Scope);
        builder.AddMarkupContent(9, $"<span class=\"e-icons e-search\" {Scope}></span> ");
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "search");
        builder.AddAttribute(12, "placeholder", "Buscar cupom");
        builder.AddAttribute(13, "value", search);
        // This fires on each keystroke; because it goes through EventCallback, the component
        // re-renders and VisibleCoupons is filtered again against the new text.
        builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => search = e.Value?.ToString()));
        builder.AddAttribute(15, Scope);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(16, " ");
        builder.OpenComponent<SfButton>(17);
        builder.AddComponentParameter(18, "CssClass", "e-primary pn-action pn-hide-mobile");
        builder.AddComponentParameter(19, "IconCss", "e-icons e-plus");
        // The SfButton and the FabMenu item both open an empty create form through
        // OpenCreateModal.
        builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(22, "Novo cupom")));
        builder.CloseComponent();

        builder.AddMarkupContent(23, " ");
        builder.OpenComponent<FabMenu>(24);
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<FabMenuItem>(26);
            menu.AddComponentParameter(27, "Label", "Novo cupom");
            menu.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create(this, OpenCreateModal));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(29, " ");
        builder.OpenComponent<PanelFilters<bool>>(30);
        builder.AddComponentParameter(31, "Items", statusFilters);
        builder.AddComponentParameter(32, "Selected", activeFilter);
        builder.AddComponentParameter(33, "AllLabel", "Todos");
        builder.AddComponentParameter(34, "OnSelect", EventCallback.Factory.Create<bool?>(this, value => activeFilter = value));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderEmpty(RenderTreeBuilder builder)
    {
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "pn-empty");
        builder.AddAttribute(38, Scope);
        builder.AddMarkupContent(39, $"<p {Scope}>Nenhum cupom cadastrado.</p> ");
        builder.OpenComponent<SfButton>(40);
        builder.AddComponentParameter(41, "CssClass", "e-primary pn-action");
        builder.AddComponentParameter(42, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(content => content.AddContent(45, "Novo cupom")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderList(RenderTreeBuilder builder)
    {
        builder.OpenElement(46, "section");
        builder.AddAttribute(47, "class", "pn-card");
        builder.AddAttribute(48, Scope);
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "pn-list");
        builder.AddAttribute(51, Scope);

        // VisibleCoupons is a lazy query, so search and activeFilter are applied again each time
        // this loop runs.
        foreach (var coupon in VisibleCoupons)
        {
            builder.OpenElement(52, "div");
            // Paused coupons get the extra pn-off class; for active ones null is added, which
            // leaves a trailing space in the class string.
            builder.AddAttribute(53, "class", "pn-item cp-item " + (coupon.Active ? null : "pn-off"));
            builder.AddAttribute(54, Scope);
            // Keying by Id ties each row and its PanelSwitch to one coupon, so rows are matched
            // rather than reused by position when a reload reorders the list.
            builder.SetKey(coupon.Id);

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "pn-main");
            builder.AddAttribute(57, Scope);

            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "pn-name");
            builder.AddAttribute(60, Scope);
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "cp-code");
            builder.AddAttribute(63, Scope);
            builder.AddContent(64, coupon.Code);
            builder.CloseElement();

            // For a paused coupon this is null and no tag is rendered; the pn-off class already
            // marks the row.
            var tag = StatusTag(coupon);

            if (tag is not null)
            {
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "pn-tag " + tag.Css);
                builder.AddAttribute(67, Scope);
                builder.AddContent(68, tag.Text);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.AddMarkupContent(69, " ");
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "class", "pn-sub");
            builder.AddAttribute(72, Scope);
            builder.AddContent(73, Summary(coupon));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(74, " ");
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "pn-end");
            builder.AddAttribute(77, Scope);

            builder.OpenComponent<PanelSwitch>(78);
            builder.AddComponentParameter(79, "On", coupon.Active);
            builder.AddComponentParameter(80, "OnText", "Ativo");
            builder.AddComponentParameter(81, "OffText", "Pausado");
            // While any toggle or delete runs, all switches are disabled, not only the one in this
            // row.
            builder.AddComponentParameter(82, "Disabled", busy);
            // The lambda captures this iteration's coupon, so the update is built from the data
            // shown in this row.
            builder.AddComponentParameter(83, "OnChange", EventCallback.Factory.Create<bool>(this, active => SetActiveAsync(coupon, active)));
            builder.CloseComponent();

            builder.AddMarkupContent(84, " ");
            builder.OpenElement(85, "button");
            builder.AddAttribute(86, "type", "button");
            builder.AddAttribute(87, "class", "pn-icon-btn");
            builder.AddAttribute(88, "title", "Compartilhar");
            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => MenuLink.ShareCouponAsync(coupon.Code, CouponRules.Describe(coupon.Kind, coupon.Value))));
            builder.AddAttribute(90, Scope);
            builder.AddMarkupContent(91, $"<span class=\"e-icons e-send\" {Scope}></span>");
            builder.CloseElement();

            builder.AddMarkupContent(92, " ");
            builder.OpenElement(93, "button");
            builder.AddAttribute(94, "type", "button");
            builder.AddAttribute(95, "class", "pn-icon-btn");
            builder.AddAttribute(96, "title", "Editar");
            // The edit button copies this coupon into the form fields and opens the dialog.
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(coupon)));
            builder.AddAttribute(98, Scope);
            builder.AddMarkupContent(99, $"<span class=\"e-icons e-edit\" {Scope}></span>");
            builder.CloseElement();

            builder.AddMarkupContent(100, " ");
            builder.OpenElement(101, "button");
            builder.AddAttribute(102, "type", "button");
            builder.AddAttribute(103, "class", "pn-icon-btn");
            builder.AddAttribute(104, "title", "Excluir");
            // DeleteCoupon asks for confirmation before any call to the service.
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCoupon(coupon)));
            builder.AddAttribute(106, Scope);
            builder.AddMarkupContent(107, $"<span class=\"e-icons e-trash\" {Scope}></span>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(108);
        builder.AddComponentParameter(109, "Width", "min(560px, 96vw)");
        builder.AddComponentParameter(110, "IsModal", true);
        builder.AddComponentParameter(111, "ShowCloseIcon", true);
        // The header reads editingId on each render, so it matches whichever Open* method ran
        // last.
        builder.AddComponentParameter(112, "Header", editingId is null ? "Novo cupom" : "Editar cupom");
        builder.AddComponentParameter(113, "Visible", showModal);
        // This is a two-way binding: when the dialog closes itself, for example through its close
        // icon, showModal is set to false and stays in step.
        builder.AddComponentParameter(114, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showModal = value));
        builder.AddAttribute(115, "ChildContent", (RenderFragment)(templates =>
        {
            templates.OpenComponent<DialogTemplates>(116);
            // The form and footer are method groups used as fragments, so they read the current
            // form fields whenever the dialog content renders.
            templates.AddAttribute(117, "Content", (RenderFragment)RenderForm);
            templates.AddAttribute(245, "FooterTemplate", (RenderFragment)RenderFooter);
            templates.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(118, "div");
        builder.AddAttribute(119, "class", "cg-form");
        builder.AddAttribute(120, Scope);

        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "cg-field");
        builder.AddAttribute(123, Scope);
        builder.AddMarkupContent(124, $"<label {Scope}>Código</label> ");
        builder.OpenComponent<SfTextBox>(125);
        builder.AddComponentParameter(126, "Placeholder", "Ex.: BEMVINDO10");
        builder.AddComponentParameter(127, "CssClass", "cp-code-input");
        // MaxLength limits only what can be typed; SaveCoupon sends the code after
        // CouponRules.Normalize.
        builder.AddComponentParameter(128, "MaxLength", CouponRules.CodeMaxLength);
        builder.AddComponentParameter(129, "Value", formCode);
        builder.AddComponentParameter(130, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formCode = value));
        // Each ValueExpression is paired with Value and ValueChanged to form a two-way binding on
        // a form field.
        builder.AddComponentParameter(131, "ValueExpression", (Expression<Func<string>>)(() => formCode));
        builder.CloseComponent();
        builder.AddMarkupContent(132, " ");
        // RenderFieldError uses this sequence number and the next two, so the next element starts
        // at 136.
        RenderFieldError(builder, 133, "Code");
        builder.CloseElement();

        builder.AddMarkupContent(136, " ");
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "cp-row");
        builder.AddAttribute(139, Scope);

        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "cg-field");
        builder.AddAttribute(142, Scope);
        builder.AddMarkupContent(143, $"<label {Scope}>Tipo</label> ");
        builder.OpenComponent<SfDropDownList<CouponKind, KindOption>>(144);
        // The list is cast to IEnumerable<KindOption> to match the parameter type expected by the
        // drop-down.
        builder.AddComponentParameter(145, "DataSource", (IEnumerable<KindOption>)kindOptions);
        builder.AddComponentParameter(146, "Value", formKind);
        builder.AddComponentParameter(147, "ValueChanged", EventCallback.Factory.Create<CouponKind>(this, value => formKind = value));
        builder.AddComponentParameter(148, "ValueExpression", (Expression<Func<CouponKind>>)(() => formKind));
        builder.AddAttribute(149, "ChildContent", (RenderFragment)(settings =>
        {
            settings.OpenComponent<DropDownListFieldSettings>(150);
            // These strings name KindOption's properties; renaming Text or Value in the record
            // breaks the mapping unless these change too.
            settings.AddComponentParameter(151, "Text", "Text");
            settings.AddComponentParameter(152, "Value", "Value");
            settings.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Free delivery has no amount, so the field is hidden; formValue keeps its earlier number,
        // and SaveCoupon still sends it.
        if (formKind != CouponKind.FreeDelivery)
        {
            var isPercent = formKind == CouponKind.Percent;

            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "cg-field");
            builder.AddAttribute(155, Scope);
            builder.OpenElement(156, "label");
            builder.AddAttribute(157, Scope);
            builder.AddContent(158, isPercent ? "Desconto (%)" : "Desconto (R$)");
            builder.CloseElement();
            builder.AddMarkupContent(159, " ");
            builder.OpenComponent<SfNumericTextBox<decimal>>(160);
            builder.AddComponentParameter(161, "Min", 0m);
            // Percent values show up to two decimals with no symbol ("0.##", so 12.5 shows as
            // 12.5), and amounts use the currency format c2.
            builder.AddComponentParameter(162, "Format", isPercent ? "0.##" : "c2");
            builder.AddComponentParameter(163, "Value", formValue);
            builder.AddComponentParameter(164, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => formValue = value));
            builder.AddComponentParameter(165, "ValueExpression", (Expression<Func<decimal>>)(() => formValue));
            builder.CloseComponent();
            builder.AddMarkupContent(166, " ");
            RenderFieldError(builder, 167, "Value");
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.AddMarkupContent(170, " ");
        builder.OpenElement(171, "div");
        builder.AddAttribute(172, "class", "cp-row");
        builder.AddAttribute(173, Scope);

        builder.OpenElement(174, "div");
        builder.AddAttribute(175, "class", "cg-field");
        builder.AddAttribute(176, Scope);
        builder.AddMarkupContent(177, $"<label {Scope}>Pedido mínimo (opcional)</label> ");
        builder.OpenComponent<SfNumericTextBox<decimal?>>(178);
        // The picker's Min has to be a decimal? to match its value type; null, meaning no minimum,
        // is still allowed.
        builder.AddComponentParameter(179, "Min", (decimal?)0m);
        builder.AddComponentParameter(180, "Format", "c2");
        builder.AddComponentParameter(181, "Value", formMinimum);
        builder.AddComponentParameter(182, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => formMinimum = value));
        builder.AddComponentParameter(183, "ValueExpression", (Expression<Func<decimal?>>)(() => formMinimum));
        builder.CloseComponent();
        builder.AddMarkupContent(184, " ");
        RenderFieldError(builder, 185, "MinimumOrderValue");
        builder.CloseElement();

        builder.AddMarkupContent(188, " ");
        builder.OpenElement(189, "div");
        builder.AddAttribute(190, "class", "cg-field");
        builder.AddAttribute(191, Scope);
        builder.AddMarkupContent(192, $"<label {Scope}>Limite de usos (opcional)</label> ");
        builder.OpenComponent<SfNumericTextBox<int?>>(193);
        // The smallest usage limit the picker allows is 1; leaving the field empty keeps
        // formMaxUses null, which means no limit.
        builder.AddComponentParameter(194, "Min", (int?)1);
        builder.AddComponentParameter(195, "Format", "n0");
        builder.AddComponentParameter(196, "Value", formMaxUses);
        builder.AddComponentParameter(197, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => formMaxUses = value));
        builder.AddComponentParameter(198, "ValueExpression", (Expression<Func<int?>>)(() => formMaxUses));
        builder.CloseComponent();
        builder.AddMarkupContent(199, " ");
        RenderFieldError(builder, 200, "MaxUses");
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(203, " ");
        builder.OpenElement(204, "div");
        builder.AddAttribute(205, "class", "cp-row");
        builder.AddAttribute(206, Scope);

        builder.OpenElement(207, "div");
        builder.AddAttribute(208, "class", "cg-field");
        builder.AddAttribute(209, Scope);
        builder.AddMarkupContent(210, $"<label {Scope}>Começa em (opcional)</label> ");
        builder.OpenComponent<SfDatePicker<DateTime?>>(211);
        builder.AddComponentParameter(212, "Format", "dd/MM/yyyy");
        builder.AddComponentParameter(213, "Value", formStartDate);
        builder.AddComponentParameter(214, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => formStartDate = value));
        builder.AddComponentParameter(215, "ValueExpression", (Expression<Func<DateTime?>>)(() => formStartDate));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(216, " ");
        builder.OpenElement(217, "div");
        builder.AddAttribute(218, "class", "cg-field");
        builder.AddAttribute(219, Scope);
        builder.AddMarkupContent(220, $"<label {Scope}>Termina em (opcional)</label> ");
        builder.OpenComponent<SfDatePicker<DateTime?>>(221);
        builder.AddComponentParameter(222, "Format", "dd/MM/yyyy");
        builder.AddComponentParameter(223, "Value", formEndDate);
        builder.AddComponentParameter(224, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => formEndDate = value));
        builder.AddComponentParameter(225, "ValueExpression", (Expression<Func<DateTime?>>)(() => formEndDate));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(226, " ");
        // Errors under the "StartDate" key appear below both date pickers; no error slot is bound
        // to the end date.
        RenderFieldError(builder, 227, "StartDate");

        builder.AddMarkupContent(230, " ");
        builder.OpenElement(231, "div");
        builder.AddAttribute(232, "class", "cp-checks");
        builder.AddAttribute(233, Scope);

        builder.OpenComponent<SfCheckBox<bool>>(234);
        builder.AddComponentParameter(235, "Label", "Uma vez por cliente");
        builder.AddComponentParameter(236, "Checked", formOncePerCustomer);
        builder.AddComponentParameter(237, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => formOncePerCustomer = value));
        builder.AddComponentParameter(238, "CheckedExpression", (Expression<Func<bool>>)(() => formOncePerCustomer));
        builder.CloseComponent();

        builder.AddMarkupContent(239, " ");
        builder.OpenComponent<SfCheckBox<bool>>(240);
        builder.AddComponentParameter(241, "Label", "Só no primeiro pedido");
        builder.AddComponentParameter(242, "Checked", formFirstOrderOnly);
        builder.AddComponentParameter(243, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => formFirstOrderOnly = value));
        builder.AddComponentParameter(244, "CheckedExpression", (Expression<Func<bool>>)(() => formFirstOrderOnly));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfButton>(246);
        builder.AddComponentParameter(247, "CssClass", "e-flat");
        // Cancel only hides the dialog; the typed values stay in the fields until the next
        // OpenCreateModal or OpenEditModal overwrites them.
        builder.AddComponentParameter(248, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showModal = false));
        builder.AddAttribute(249, "ChildContent", (RenderFragment)(content => content.AddContent(250, "Cancelar")));
        builder.CloseComponent();

        builder.AddMarkupContent(251, " ");
        builder.OpenComponent<SfButton>(252);
        builder.AddComponentParameter(253, "CssClass", "e-primary");
        builder.AddComponentParameter(254, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCoupon));
        // The button is disabled and its label changes while a save is pending; SaveCoupon's own
        // guard covers clicks that arrive before the re-render.
        builder.AddComponentParameter(255, "Disabled", isSaving);
        builder.AddAttribute(256, "ChildContent", (RenderFragment)(content => content.AddContent(257, isSaving ? "Salvando..." : "Salvar")));
        builder.CloseComponent();
    }

    /// <summary>
    /// This uses sequence, sequence + 1 and sequence + 2, so callers must leave a gap of three
    /// sequence numbers before their next one.
    /// </summary>
    private void RenderFieldError(RenderTreeBuilder builder, int sequence, string field)
    {
        builder.OpenComponent<FieldError>(sequence);
        builder.AddComponentParameter(sequence + 1, "For", field);
        builder.AddComponentParameter(sequence + 2, "Errors", fieldErrors);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The coupons must be loaded before isLoading is cleared; otherwise the empty-state branch
        // would flash before the data arrives.
        await LoadAsync();
        isLoading = false;
    }

    private async Task LoadAsync()
    {
        var all = new List<CouponResponse>();

        // Pages are requested in order from 1 with no fixed limit; the two breaks below are the
        // only ways out. If the service reports TotalPages 3, pages 1, 2 and 3 are fetched.
        for (var page = 1; ; page++)
        {
            var result = await CouponService.SearchAsync(new CouponFilterRequest(page, PageSize, null, null));

            // The loop stops on a null result, null Items or an empty page; the pattern also binds
            // items for the AddRange below.
            if (result?.Items is not { Count: > 0 } items)
            {
                break;
            }

            all.AddRange(items);

            // The loop stops once the current page reaches the reported page count; a TotalPages
            // of 0 or 1 ends it after the first page.
            if (page >= result.TotalPages)
            {
                break;
            }
        }

        // Os ativos na frente dos pausados, e cada grupo por código.
        coupons = all
            .OrderByDescending(c => c.Active)
            .ThenBy(c => c.Code)
            .ToList();
    }

    /// <summary>
    /// A row passes when the trimmed search text appears anywhere in its code, ignoring case, and
    /// its Active value matches activeFilter. For example, " bem " matches "BEMVINDO10", and an
    /// activeFilter of null lets every status through.
    /// </summary>
    private IEnumerable<CouponResponse> VisibleCoupons =>
        coupons
            .Where(c => string.IsNullOrWhiteSpace(search) ||
                        c.Code.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
            .Where(c => !activeFilter.HasValue || c.Active == activeFilter.Value);

    /// <summary>
    /// The checks run in order and the first match wins: paused gives no tag, then expired, then
    /// used up, then not yet started, and otherwise "Valendo". So an active coupon that is both
    /// past its end date and used up shows only "Vencido".
    /// </summary>
    private Tag? StatusTag(CouponResponse coupon)
    {
        if (!coupon.Active)
        {
            return null;
        }

        // This comparison is strict, so a coupon whose end date is today still counts as valid.
        if (coupon.EndDate.HasValue && coupon.EndDate.Value < today)
        {
            return new Tag("Vencido", "pn-tag-danger");
        }

        // A MaxUses of null means no limit; with a MaxUses of 50 and 50 uses, the tag is
        // "Esgotado".
        if (coupon.MaxUses is { } maxUses && coupon.Uses >= maxUses)
        {
            return new Tag("Esgotado", "pn-tag-warn");
        }

        if (coupon.StartDate.HasValue && coupon.StartDate.Value > today)
        {
            // Only day and month are shown; for example, a start date of 5 March shows as "A
            // partir de 05/03".
            return new Tag($"A partir de {coupon.StartDate:dd/MM}", "pn-tag-warn");
        }

        return new Tag("Valendo", "pn-tag-ok");
    }

    private static string Summary(CouponResponse coupon)
    {
        // The summary starts with the kind and value text from CouponRules.Describe and adds only
        // the optional parts that are set, joined with " · ".
        var parts = new List<string> { CouponRules.Describe(coupon.Kind, coupon.Value) };

        if (coupon.MinimumOrderValue is { } minimum)
        {
            // The currency is formatted with BrazilCulture.Value, not the current thread culture,
            // so it looks the same to every user.
            parts.Add($"mínimo {minimum.ToString("C2", BrazilCulture.Value)}");
        }

        if (coupon.EndDate is { } end)
        {
            parts.Add($"até {end:dd/MM/yyyy}");
        }

        // FirstOrderOnly takes precedence: when both flags are true, only "primeiro pedido" is
        // added and "1 por cliente" is left out.
        if (coupon.FirstOrderOnly)
        {
            parts.Add("primeiro pedido");
        }
        else if (coupon.OncePerCustomer)
        {
            parts.Add("1 por cliente");
        }

        // With a limit this gives "3 de 10 usos"; without one, 1 gives "1 uso" while 0 and 2 give
        // "0 usos" and "2 usos".
        parts.Add(coupon.MaxUses is { } maxUses
            ? $"{coupon.Uses} de {maxUses} usos"
            : $"{coupon.Uses} {(coupon.Uses == 1 ? "uso" : "usos")}");

        return string.Join(" · ", parts);
    }

    private void OpenCreateModal()
    {
        // Every form field is reset here, including errors, so nothing carries over from a
        // previous edit; editingActive starts at true.
        editingId = null;
        editingActive = true;
        formCode = string.Empty;
        formKind = CouponKind.Percent;
        formValue = 0;
        formMinimum = null;
        formMaxUses = null;
        formStartDate = null;
        formEndDate = null;
        formOncePerCustomer = true;
        formFirstOrderOnly = false;
        fieldErrors = null;
        showModal = true;
    }

    /// <summary>
    /// This copies every editable value of the list item into the form; editingId marks the dialog
    /// as an update, and editingActive keeps the current state.
    /// </summary>
    private void OpenEditModal(CouponResponse coupon)
    {
        editingId = coupon.Id;
        editingActive = coupon.Active;
        formCode = coupon.Code;
        formKind = coupon.Kind;
        formValue = coupon.Value;
        formMinimum = coupon.MinimumOrderValue;
        formMaxUses = coupon.MaxUses;

        // O formulário é um SfDatePicker, que pensa em DateTime: o que vem do banco
        // é DateOnly e precisa de um DateTime só para o calendário pintar a data.
        formStartDate = coupon.StartDate?.ToDateTime(TimeOnly.MinValue);
        formEndDate = coupon.EndDate?.ToDateTime(TimeOnly.MinValue);

        formOncePerCustomer = coupon.OncePerCustomer;
        formFirstOrderOnly = coupon.FirstOrderOnly;
        fieldErrors = null;
        showModal = true;
    }

    private async Task SaveCoupon()
    {
        // This stops a second save while one is still running, even if the click arrived before
        // the button was re-rendered as disabled.
        if (isSaving)
        {
            return;
        }

        isSaving = true;
        // Old field errors are cleared before the request, so only errors from this attempt remain
        // afterwards.
        fieldErrors = null;

        try
        {
            // The typed code goes through CouponRules.Normalize, and that result, not formCode, is
            // the code sent in either request.
            var code = CouponRules.Normalize(formCode);

            // Only the date part of each picker value is kept; a picked time of day, if any, is
            // dropped.
            DateOnly? startDate = formStartDate.HasValue ? DateOnly.FromDateTime(formStartDate.Value) : null;
            DateOnly? endDate = formEndDate.HasValue ? DateOnly.FromDateTime(formEndDate.Value) : null;

            ApiResult<CouponResponse> result;

            // An edit sends editingActive along with the form values, so saving an edit never
            // changes whether the coupon is active.
            if (editingId is { } id)
            {
                result = await CouponService.UpdateAsync(id, new UpdateCouponRequest(
                    Code: code,
                    Kind: formKind,
                    Value: formValue,
                    MinimumOrderValue: formMinimum,
                    StartDate: startDate,
                    EndDate: endDate,
                    MaxUses: formMaxUses,
                    OncePerCustomer: formOncePerCustomer,
                    FirstOrderOnly: formFirstOrderOnly,
                    Active: editingActive));
            }
            else
            {
                // The create request has no Active field, so a new coupon's initial state is
                // decided by the service.
                result = await CouponService.CreateAsync(new CreateCouponRequest(
                    Code: code,
                    Kind: formKind,
                    Value: formValue,
                    MinimumOrderValue: formMinimum,
                    StartDate: startDate,
                    EndDate: endDate,
                    MaxUses: formMaxUses,
                    OncePerCustomer: formOncePerCustomer,
                    FirstOrderOnly: formFirstOrderOnly));
            }

            // On failure the dialog stays open with the user's input, and the service's
            // FieldErrors are shown under the matching fields.
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o cupom.");
                fieldErrors = result.FieldErrors;
                return;
            }

            Toast.Success(editingId is null ? "Cupom criado." : "Cupom atualizado.");
            showModal = false;
            // The dialog closes before the reload, and the list is rebuilt with the new or changed
            // coupon sorted into place.
            await LoadAsync();
        }
        finally
        {
            // The finally block re-enables saving on success, on failure and when a call throws.
            isSaving = false;
        }
    }

    /// <summary>
    /// The update sends the row's current values with only Active changed; unlike DeleteCoupon, it
    /// does not check busy before it starts.
    /// </summary>
    private async Task SetActiveAsync(CouponResponse coupon, bool active)
    {
        busy = true;

        try
        {
            // The request reuses the list item's fields as they are, without Normalize, so a value
            // changed elsewhere since the last load would be overwritten.
            var result = await CouponService.UpdateAsync(coupon.Id, new UpdateCouponRequest(
                Code: coupon.Code,
                Kind: coupon.Kind,
                Value: coupon.Value,
                MinimumOrderValue: coupon.MinimumOrderValue,
                StartDate: coupon.StartDate,
                EndDate: coupon.EndDate,
                MaxUses: coupon.MaxUses,
                OncePerCustomer: coupon.OncePerCustomer,
                FirstOrderOnly: coupon.FirstOrderOnly,
                Active: active));

            // On failure nothing is reloaded, so coupons keeps the old Active value, and the row's
            // switch receives that value on the next render.
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível alterar o cupom.");
                return;
            }

            Toast.Success(active ? "Cupom ativado." : "Cupom pausado.");
            // The reload sorts the row into the active or the paused group, and the status filter
            // may then hide it.
            await LoadAsync();
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// This asks for confirmation, deletes through the service and reloads; every exit, including a
    /// cancelled confirmation, goes through the finally block.
    /// </summary>
    private async Task DeleteCoupon(CouponResponse coupon)
    {
        if (busy)
        {
            return;
        }

        // busy is set before the confirmation dialog, so switches stay disabled and other deletes
        // are ignored while the question is open.
        busy = true;

        try
        {
            // If the user declines or dismisses the confirmation, nothing is deleted, and the
            // finally block clears busy.
            if (!await Toast.ConfirmAsync($"Excluir o cupom {coupon.Code}?", null, "Confirmar", "Cancelar"))
            {
                return;
            }

            var result = await CouponService.DeleteAsync(coupon.Id);

            // On failure the list is left as it is, and only the service's message, or the default
            // one, is shown.
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível excluir o cupom.");
                return;
            }

            Toast.Success("Cupom excluído.");
            await LoadAsync();
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Text is the label shown in the drop-down and Value is the CouponKind stored in formKind; the
    /// field settings refer to both properties by name.
    /// </summary>
    public record KindOption(string Text, CouponKind Value);

    /// <summary>
    /// Text is the label shown in a row's tag and Css is the extra class added after "pn-tag".
    /// </summary>
    private sealed record Tag(string Text, string Css);
}
