/*
 * Blazor page at /courier that lists couriers, creates and edits them, switches them on and off,
 * and shows and closes out each courier's statement. OnInitializedAsync checks access first, then
 * LoadAsync pulls every page from the courier service into one sorted list, and each render
 * filters that list through VisibleCouriers by the search text and the chosen view. The edit
 * dialog and the statement dialog are emitted on every render and shown through showModal and
 * showStatement. OpenCreateModal or OpenEditModal fills the form fields and SaveAsync sends them.
 * OpenStatementAsync stores the courier that SettleAsync later settles, and the busy, saving and
 * settling flags make a repeated click return early while a call is pending.
 */
using System.Linq.Expressions;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Courier.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Offline;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Rules;
using RalriVan.Shared.Models.Courier;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RalriVan.Components.Shared;
using RalriVan.Shared.Models;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.Couriers;

/// <summary>
/// All output comes from the BuildRenderTree override below. The hard-coded sequence numbers mark
/// each call site so Blazor's diff can match frames between renders, and a skipped branch simply
/// leaves its numbers out.
/// </summary>
[Route("/courier")]
public class Couriers : ComponentBase
{
    /// <summary>
    /// Pairs a pay mode with its display label. The dropdown reads Label as its text and Mode as
    /// its value through DropDownListFieldSettings.
    /// </summary>
    private sealed record PayOption(CourierPayMode Mode, string Label);

    /// <summary>
    /// Filter for the list. A null view in the field below means no filter.
    /// </summary>
    private enum CourierView
    {
        Available,
        Inactive
    }

    /// <summary>
    /// Suggestions for the vehicle combo box. AllowCustom lets the user type any other value.
    /// </summary>
    private static readonly string[] Vehicles = ["Moto", "Bicicleta", "Carro", "A pé"];
    private static readonly PayOption[] PayOptions =
    [
        new(CourierPayMode.FixedPerDelivery, "Valor fixo por entrega"),
        new(CourierPayMode.Freight, "Frete do pedido (repasse)")
    ];

    /// <summary>
    /// Pay settings edited in the form. formPayAmount is sent on every save, whichever mode is
    /// chosen.
    /// </summary>
    private CourierPayMode formPayMode = CourierPayMode.FixedPerDelivery;
    private decimal formPayAmount;

    /// <summary>
    /// showStatement drives the statement dialog's visibility, and isSettling stops a second settle
    /// while one is running. payFromRegister is the payment choice passed to SettleAsync and is
    /// reset to true each time the dialog opens.
    /// </summary>
    private bool showStatement;
    private bool isSettling;
    private bool payFromRegister = true;
    /// <summary>
    /// statement is null while loading or after a failed load. statementCourier keeps the courier
    /// whose Id SettleAsync uses.
    /// </summary>
    private CourierStatementResponse? statement;
    private CourierResponse? statementCourier;

    [Inject] private IConnectivityService Connectivity { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private ICourierService CourierService { get; set; } = null!;

    /// <summary>
    /// LoadAsync keeps requesting pages until it has them all, so this value only sets how many
    /// calls a full load takes.
    /// </summary>
    private const int PageSize = 100;

    /// <summary>
    /// Set once by OnInitializedAsync, and while it is false the toolbar and list are not rendered.
    /// isLoading starts true so the skeleton shows until the first load ends.
    /// </summary>
    private bool _authorized;
    private bool isLoading = true;
    /// <summary>
    /// True while an activate or deactivate call runs. It disables every row's switch and makes
    /// SetActiveAsync return early.
    /// </summary>
    private bool busy;
    /// <summary>
    /// The full sorted list from LoadAsync. Search and view only filter it at render time, through
    /// VisibleCouriers.
    /// </summary>
    private List<CourierResponse> couriers = new();
    private string? search;
    /// <summary>
    /// Null shows every courier.
    /// </summary>
    private CourierView? view;

    /// <summary>
    /// Edit dialog state. A null editingId means the form creates a new courier; otherwise it
    /// updates that one.
    /// </summary>
    private bool showModal;
    private Guid? editingId;
    private string formName = string.Empty;
    private string? formPhone;
    private string? formVehicle;
    private string? formPlate;
    private string? formPassword;
    private bool formActive = true;
    /// <summary>
    /// Errors returned by the service, keyed by field name ("Name", "Phone", "Password") and shown
    /// by the FieldError components. They are cleared when the dialog opens and before each save.
    /// </summary>
    private Dictionary<string, string>? fieldErrors;
    private bool isSaving;
    private static readonly IReadOnlyList<(CourierView Value, string Label)> viewFilters =
        [(CourierView.Available, "Disponíveis"), (CourierView.Inactive, "Desativados")];

    /// <summary>
    /// The page body holds the header and, once authorized, the toolbar and list. Both dialogs sit
    /// outside the body and are emitted on every render, staying hidden until their Visible flag is
    /// set.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pn-page");
        builder.AddMarkupContent(2, "<header class=\"pn-head\"><h1>Entregadores</h1></header>");
        if (_authorized)
        {
            RenderToolbar(builder);
            RenderCourierList(builder);
        }
        builder.CloseElement();

        RenderEditDialog(builder);
        RenderStatementDialog(builder);
    }

    /// <summary>
    /// Builds the search box, a create button tagged pn-hide-mobile, a FabMenu entry that opens the
    /// same create dialog, and the view filter row.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "pn-toolbar");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "pn-toolbar-row");

        builder.OpenElement(14, "label");
        builder.AddAttribute(15, "class", "pn-search");
        builder.AddMarkupContent(16, "<span class=\"e-icons e-search\"></span>");
        builder.OpenElement(17, "input");
        builder.AddAttribute(18, "type", "search");
        builder.AddAttribute(19, "placeholder", "Buscar entregador");
        builder.AddAttribute(20, "value", search);
        // Updates search on every keystroke. The handler's re-render reapplies VisibleCouriers, so
        // filtering happens live without a server call.
        builder.AddAttribute(21, "oninput",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => search = e.Value?.ToString()));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<SfButton>(22);
        builder.AddComponentParameter(23, "CssClass", "e-primary pn-action pn-hide-mobile");
        builder.AddComponentParameter(24, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
        builder.AddComponentParameter(26, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Novo entregador")));
        builder.CloseComponent();

        builder.OpenComponent<FabMenu>(27);
        builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<FabMenuItem>(0);
            menu.AddComponentParameter(1, "Label", "Novo entregador");
            menu.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, OpenCreateModal));
            menu.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenComponent<PanelFilters<CourierView>>(29);
        builder.AddComponentParameter(30, "Items", viewFilters);
        builder.AddComponentParameter(31, "Selected", view);
        builder.AddComponentParameter(32, "AllLabel", "Todos");
        // Stores the chosen view, where null selects all couriers.
        builder.AddComponentParameter(33, "OnSelect",
            EventCallback.Factory.Create<CourierView?>(this, value => view = value));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Shows a skeleton while the first load runs, and an empty state with its own create button
    /// when nothing is registered; otherwise it shows the filtered list. The empty check uses the
    /// full list, so a search with no matches shows an empty card instead.
    /// </summary>
    private void RenderCourierList(RenderTreeBuilder builder)
    {
        if (isLoading)
        {
            builder.OpenComponent<PanelSkeleton>(40);
            builder.CloseComponent();
            return;
        }

        if (couriers.Count == 0)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "pn-empty");
            builder.AddMarkupContent(43, "<p>Nenhum entregador cadastrado.</p>");
            builder.OpenComponent<SfButton>(44);
            builder.AddComponentParameter(45, "CssClass", "e-primary pn-action");
            builder.AddComponentParameter(46, "IconCss", "e-icons e-plus");
            builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateModal));
            builder.AddComponentParameter(48, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Novo entregador")));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(50, "section");
        builder.AddAttribute(51, "class", "pn-card");
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "pn-list");
        // Every row reuses the same sequence numbers, which is why RenderCourierItem keys its
        // element.
        foreach (var courier in VisibleCouriers)
            RenderCourierItem(builder, courier);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// One row holds the name, an availability tag for active couriers, a details line, and the
    /// statement, switch and edit controls. Inactive rows also get pn-off.
    /// </summary>
    private void RenderCourierItem(RenderTreeBuilder builder, CourierResponse courier)
    {
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "pn-item cr-item " + (courier.Active ? null : "pn-off"));
        // Keys the row by courier Id so Blazor matches rows by courier rather than by position
        // when the list is filtered or re-sorted.
        builder.SetKey(courier.Id);

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "pn-main");
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "pn-name");
        builder.OpenElement(66, "span");
        builder.AddContent(67, courier.Name);
        builder.CloseElement();
        // Availability is shown only for active couriers, so an inactive one gets no tag.
        if (courier.Active)
        {
            builder.OpenElement(68, "span");
            builder.AddAttribute(69, "class", "pn-tag " + (courier.Available ? "pn-tag-ok" : null));
            builder.AddContent(70, courier.Available ? "Disponível" : "Indisponível");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(71, "span");
        builder.AddAttribute(72, "class", "pn-sub");
        // Joins the non-blank parts with " · ". For example, phone "11987654321", vehicle "Moto",
        // no plate and a fixed 5 per delivery give "(11) 98765-4321 · Moto · R$ 5.00 por entrega",
        // with the decimal separator following the current culture.
        builder.AddContent(73, string.Join(" · ",
            new[] { PhoneMask(courier.Phone), courier.Vehicle, courier.Plate, PayLabel(courier.PayMode, courier.PayAmount) }
                .Where(v => !string.IsNullOrWhiteSpace(v))));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "pn-end");

        builder.OpenComponent<SfButton>(76);
        builder.AddComponentParameter(77, "CssClass", "e-small e-outline");
        // The lambda captures this row's courier, so the statement opens for the row that was
        // clicked.
        builder.AddComponentParameter(78, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenStatementAsync(courier)));
        builder.AddComponentParameter(79, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Acerto")));
        builder.CloseComponent();

        builder.OpenComponent<PanelSwitch>(80);
        builder.AddComponentParameter(81, "On", courier.Active);
        // All switches are disabled while any SetActiveAsync call is running.
        builder.AddComponentParameter(82, "Disabled", busy);
        // The switch only reports the wanted state. The row shows a new Active value only after
        // SetActiveAsync reloads the list.
        builder.AddComponentParameter(83, "OnChange",
            EventCallback.Factory.Create<bool>(this, active => SetActiveAsync(courier, active)));
        builder.CloseComponent();

        builder.OpenElement(84, "button");
        builder.AddAttribute(85, "type", "button");
        builder.AddAttribute(86, "class", "pn-icon-btn");
        builder.AddAttribute(87, "title", "Editar");
        builder.AddAttribute(88, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(courier)));
        builder.AddMarkupContent(89, "<span class=\"e-icons e-edit\"></span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Modal dialog built from the edit state. VisibleChanged writes back to showModal, so closing
    /// through the close icon keeps the flag in step.
    /// </summary>
    private void RenderEditDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(100);
        builder.AddComponentParameter(101, "Width", "480px");
        builder.AddComponentParameter(102, "IsModal", true);
        builder.AddComponentParameter(103, "ShowCloseIcon", true);
        // The header follows editingId, matching the create-or-update choice in SaveAsync.
        builder.AddComponentParameter(104, "Header", editingId.HasValue ? "Editar entregador" : "Novo entregador");
        builder.AddComponentParameter(105, "Visible", showModal);
        builder.AddComponentParameter(106, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => showModal = value));
        builder.AddComponentParameter(107, "ChildContent", (RenderFragment)(templates =>
        {
            templates.OpenComponent<DialogTemplates>(0);
            // Content and footer are method groups used as RenderFragments, so they read the
            // current form fields whenever the dialog renders its templates.
            templates.AddComponentParameter(1, "Content", (RenderFragment)RenderEditForm);
            templates.AddComponentParameter(2, "FooterTemplate", (RenderFragment)RenderEditFooter);
            templates.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderEditForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "cg-form");

        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "cg-field");
        builder.AddMarkupContent(114, "<label>Nome</label>");
        builder.OpenComponent<SfTextBox>(115);
        builder.AddComponentParameter(116, "Value", formName);
        builder.AddComponentParameter(117, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => formName = value));
        // The expression tells the component which field is bound. The null-forgiving operators on
        // the nullable fields below only satisfy the Func<string> type.
        builder.AddComponentParameter(118, "ValueExpression", (Expression<Func<string>>)(() => formName));
        builder.CloseComponent();
        builder.OpenComponent<FieldError>(119);
        builder.AddComponentParameter(120, "For", "Name");
        builder.AddComponentParameter(121, "Errors", fieldErrors);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(122, "div");
        builder.AddAttribute(123, "class", "cg-field");
        builder.AddMarkupContent(124, "<label>Telefone</label>");
        builder.OpenComponent<SfMaskedTextBox>(125);
        // The mask takes 11 digits. SaveAsync strips the value back to digits with
        // CourierRules.PhoneDigits before sending it.
        builder.AddComponentParameter(126, "Mask", "(00) 00000-0000");
        builder.AddComponentParameter(127, "Value", formPhone);
        builder.AddComponentParameter(128, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => formPhone = value));
        builder.AddComponentParameter(129, "ValueExpression", (Expression<Func<string>>)(() => formPhone!));
        builder.CloseComponent();
        builder.OpenComponent<FieldError>(130);
        builder.AddComponentParameter(131, "For", "Phone");
        builder.AddComponentParameter(132, "Errors", fieldErrors);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(133, "div");
        builder.AddAttribute(134, "class", "cg-field");
        builder.AddMarkupContent(135, "<label>Veículo</label>");
        builder.OpenComponent<SfComboBox<string, string>>(136);
        builder.AddComponentParameter(137, "DataSource", (IEnumerable<string>)Vehicles);
        // Lets formVehicle hold free text outside the Vehicles list.
        builder.AddComponentParameter(138, "AllowCustom", true);
        builder.AddComponentParameter(139, "Value", formVehicle);
        builder.AddComponentParameter(140, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => formVehicle = value));
        builder.AddComponentParameter(141, "ValueExpression", (Expression<Func<string>>)(() => formVehicle!));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "cg-field");
        builder.AddMarkupContent(144, "<label>Placa</label>");
        builder.OpenComponent<SfTextBox>(145);
        builder.AddComponentParameter(146, "Value", formPlate);
        builder.AddComponentParameter(147, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => formPlate = value));
        builder.AddComponentParameter(148, "ValueExpression", (Expression<Func<string>>)(() => formPlate!));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(149, "div");
        builder.AddAttribute(150, "class", "cg-field");
        builder.AddMarkupContent(151, "<label>Como o entregador recebe</label>");
        builder.OpenComponent<SfDropDownList<CourierPayMode, PayOption>>(152);
        builder.AddComponentParameter(153, "DataSource", (IEnumerable<PayOption>)PayOptions);
        builder.AddComponentParameter(154, "Value", formPayMode);
        builder.AddComponentParameter(155, "ValueChanged",
            EventCallback.Factory.Create<CourierPayMode>(this, value => formPayMode = value));
        builder.AddComponentParameter(156, "ValueExpression", (Expression<Func<CourierPayMode>>)(() => formPayMode));
        // Maps PayOption.Label to the shown text and PayOption.Mode to the bound value.
        builder.AddComponentParameter(157, "ChildContent", (RenderFragment)(fields =>
        {
            fields.OpenComponent<DropDownListFieldSettings>(0);
            fields.AddComponentParameter(1, "Text", "Label");
            fields.AddComponentParameter(2, "Value", "Mode");
            fields.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // The amount field shows only for a fixed fee. With Freight the order's delivery fee is
        // passed on instead.
        if (formPayMode == CourierPayMode.FixedPerDelivery)
        {
            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "cg-field");
            builder.AddMarkupContent(160, "<label>Valor por entrega</label>");
            builder.OpenComponent<SfNumericTextBox<decimal>>(161);
            // Currency format with two decimals. Min 0 keeps the input from going below zero.
            builder.AddComponentParameter(162, "Format", "c2");
            builder.AddComponentParameter(163, "Min", 0m);
            builder.AddComponentParameter(164, "Value", formPayAmount);
            builder.AddComponentParameter(165, "ValueChanged",
                EventCallback.Factory.Create<decimal>(this, value => formPayAmount = value));
            builder.AddComponentParameter(166, "ValueExpression", (Expression<Func<decimal>>)(() => formPayAmount));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(167, "div");
        builder.AddAttribute(168, "class", "cg-field");
        builder.OpenElement(169, "label");
        // On edit this field is optional, and a blank value is sent as null by SaveAsync. On
        // create a password is required.
        builder.AddContent(170, editingId.HasValue ? "Nova senha" : "Senha do app");
        builder.CloseElement();
        builder.OpenComponent<SfTextBox>(171);
        builder.AddComponentParameter(172, "Type", InputType.Password);
        builder.AddComponentParameter(173, "Value", formPassword);
        builder.AddComponentParameter(174, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => formPassword = value));
        builder.AddComponentParameter(175, "ValueExpression", (Expression<Func<string>>)(() => formPassword!));
        builder.CloseComponent();
        builder.OpenComponent<FieldError>(176);
        builder.AddComponentParameter(177, "For", "Password");
        builder.AddComponentParameter(178, "Errors", fieldErrors);
        builder.CloseComponent();
        builder.CloseElement();

        // The Active checkbox appears only when editing, because CreateCourierRequest carries no
        // active flag.
        if (editingId.HasValue)
        {
            builder.OpenComponent<SfCheckBox<bool>>(179);
            builder.AddComponentParameter(180, "Label", "Ativo");
            builder.AddComponentParameter(181, "Checked", formActive);
            builder.AddComponentParameter(182, "CheckedChanged",
                EventCallback.Factory.Create<bool>(this, value => formActive = value));
            builder.AddComponentParameter(183, "CheckedExpression", (Expression<Func<bool>>)(() => formActive));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Cancel only hides the dialog. The fields keep what was typed until the next OpenCreateModal
    /// or OpenEditModal resets them.
    /// </summary>
    private void RenderEditFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfButton>(190);
        builder.AddComponentParameter(191, "CssClass", "e-flat");
        builder.AddComponentParameter(192, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
        builder.AddComponentParameter(193, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<SfButton>(194);
        builder.AddComponentParameter(195, "CssClass", "e-primary");
        builder.AddComponentParameter(196, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        // The button is disabled and relabelled while SaveAsync runs. SaveAsync also returns early
        // on isSaving, which covers a click that gets through.
        builder.AddComponentParameter(197, "Disabled", isSaving);
        builder.AddComponentParameter(198, "ChildContent",
            (RenderFragment)(content => content.AddContent(0, isSaving ? "Salvando..." : "Salvar")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Statement dialog. While statement is null the header reads "Acerto · " with nothing after
    /// it.
    /// </summary>
    private void RenderStatementDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(200);
        builder.AddComponentParameter(201, "Width", "440px");
        builder.AddComponentParameter(202, "IsModal", true);
        builder.AddComponentParameter(203, "ShowCloseIcon", true);
        builder.AddComponentParameter(204, "Header", "Acerto · " + statement?.CourierName);
        builder.AddComponentParameter(205, "Visible", showStatement);
        builder.AddComponentParameter(206, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => showStatement = value));
        builder.AddComponentParameter(207, "ChildContent", (RenderFragment)(templates =>
        {
            templates.OpenComponent<DialogTemplates>(0);
            templates.AddComponentParameter(1, "Content", (RenderFragment)RenderStatementContent);
            templates.AddComponentParameter(2, "FooterTemplate", (RenderFragment)RenderStatementFooter);
            templates.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows a loading line while statement is null and a notice when nothing is pending. Otherwise
    /// it shows the totals, the signed balance, an optional payment choice and one line per order.
    /// </summary>
    private void RenderStatementContent(RenderTreeBuilder builder)
    {
        if (statement == null)
        {
            builder.AddMarkupContent(210, "<p class=\"cr-muted\">Carregando…</p>");
            return;
        }

        if (statement.Deliveries == 0)
        {
            builder.AddMarkupContent(211, "<p class=\"cr-muted\">Nenhuma entrega pendente de acerto.</p>");
            return;
        }

        builder.OpenElement(212, "div");
        builder.AddAttribute(213, "class", "cr-statement");

        builder.OpenElement(214, "div");
        builder.AddAttribute(215, "class", "cr-row");
        builder.AddMarkupContent(216, "<span>Entregas feitas</span>");
        builder.OpenElement(217, "strong");
        builder.AddContent(218, statement.Deliveries);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(219, "div");
        builder.AddAttribute(220, "class", "cr-row");
        builder.AddMarkupContent(221, "<span>A receber pelas entregas</span>");
        builder.OpenElement(222, "strong");
        builder.AddContent(223, "R$ " + statement.FeeTotal.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(224, "div");
        builder.AddAttribute(225, "class", "cr-row");
        builder.AddMarkupContent(226, "<span>Dinheiro recebido de clientes (com ele)</span>");
        builder.OpenElement(227, "strong");
        builder.AddContent(228, "R$ " + statement.CashTotal.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(229, "div");
        builder.AddAttribute(230, "class", "cr-row cr-total");
        builder.OpenElement(231, "span");
        // Balance is read from the store's side: positive means the courier hands money back,
        // negative means the store pays. For example, a Balance of -12.5 shows "Loja paga ao
        // entregador" with "R$ 12.50" via Math.Abs, while zero shows "Sem diferença" with an empty
        // amount.
        builder.AddContent(232, statement.Balance > 0
            ? "Entregador devolve"
            : statement.Balance < 0
                ? "Loja paga ao entregador"
                : "Sem diferença");
        builder.CloseElement();
        builder.OpenElement(233, "strong");
        builder.AddContent(234, statement.Balance == 0 ? "" : $"R$ {Math.Abs(statement.Balance):N2}");
        builder.CloseElement();
        builder.CloseElement();

        // The payment choice appears only when there are fees. Otherwise payFromRegister keeps its
        // reset value of true and SettleAsync still sends it.
        if (statement.FeeTotal > 0)
        {
            builder.OpenElement(235, "div");
            builder.AddAttribute(236, "class", "cr-field");
            builder.AddMarkupContent(237, "<label>Pagamento ao entregador</label>");
            builder.OpenElement(238, "div");
            builder.AddAttribute(239, "class", "cr-choice");

            builder.OpenElement(240, "button");
            builder.AddAttribute(241, "type", "button");
            // "sel" marks the chosen option. Each button only flips payFromRegister and
            // re-renders.
            builder.AddAttribute(242, "class", payFromRegister ? "sel" : "");
            builder.AddAttribute(243, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => payFromRegister = true));
            builder.AddContent(244, "Dinheiro do caixa");
            builder.CloseElement();

            builder.OpenElement(245, "button");
            builder.AddAttribute(246, "type", "button");
            builder.AddAttribute(247, "class", !payFromRegister ? "sel" : "");
            builder.AddAttribute(248, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => payFromRegister = false));
            builder.AddMarkupContent(249, "PIX / transferência");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(250, "ul");
        builder.AddAttribute(251, "class", "cr-items");
        foreach (var item in statement.Items)
        {
            builder.OpenElement(252, "li");
            builder.OpenElement(253, "span");
            builder.AddContent(254, "#");
            builder.AddContent(255, item.OrderNumber);
            builder.AddMarkupContent(256, " · ");
            // A missing DeliveredAt renders nothing after the separator. Otherwise the value is
            // converted with ToLocalTime and shown as day/month hour:minute.
            builder.AddContent(257, item.DeliveredAt?.ToLocalTime().ToString("dd/MM HH:mm"));
            builder.CloseElement();
            builder.OpenElement(258, "span");
            builder.AddContent(259, "R$ " + item.Fee.ToString("N2"));
            // Cash appears on an order's line only when the courier collected some.
            builder.AddContent(260, item.CashCollected > 0 ? $" · dinheiro R$ {item.CashCollected:N2}" : "");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderStatementFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfButton>(270);
        builder.AddComponentParameter(271, "CssClass", "e-flat");
        builder.AddComponentParameter(272, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => showStatement = false));
        builder.AddComponentParameter(273, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Fechar")));
        builder.CloseComponent();

        // The settle button appears only once a statement with at least one delivery has loaded.
        if (statement is { Deliveries: > 0 })
        {
            builder.OpenComponent<SfButton>(274);
            builder.AddComponentParameter(275, "CssClass", "e-primary");
            builder.AddComponentParameter(276, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SettleAsync));
            builder.AddComponentParameter(277, "Disabled", isSettling);
            builder.AddComponentParameter(278, "ChildContent",
                (RenderFragment)(content => content.AddContent(0, isSettling ? "Fazendo acerto…" : "Fazer acerto")));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Access is checked before anything loads. When access is denied, isLoading stays true, but
    /// the list is never rendered, so the skeleton does not show.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _authorized = await RalriVan.Utilities.RoleAccess.EnsureAsync(AuthService, Navigation);
        if (_authorized)
        {
            await LoadAsync();
            isLoading = false;
        }
    }

    /// <summary>
    /// Collects every page from CourierService.SearchAsync, starting at page 1 with null as the
    /// request's last argument. It stops on a null result, an empty page, or when page reaches
    /// TotalPages; for example, 250 couriers with TotalPages 3 take pages 1, 2 and 3. It never
    /// touches isLoading, so on reloads the old list stays on screen until the new one is assigned.
    /// </summary>
    private async Task LoadAsync()
    {
        var all = new List<CourierResponse>();
        var page = 1;
        while (true)
        {
            var result = await CourierService.SearchAsync(new CourierFilterRequest(page, PageSize, null));
            var items = result?.Items;
            if (items == null || items.Count == 0)
                break;
            all.AddRange(items);
            // A null result has already broken out of the loop above, so result is non-null here.
            if (page >= result!.TotalPages)
                break;
            page++;
        }

        // Booleans sort false before true, so descending order puts active couriers first and
        // available ones first among those. Ties are then ordered by name.
        couriers = all.OrderByDescending(c => c.Active).ThenByDescending(c => c.Available)
            .ThenBy(c => c.Name).ToList();
    }

    /// <summary>
    /// Recomputed on every enumeration. The search is trimmed and matched case-insensitively
    /// against Name only, and a blank search matches everything. Available requires active and
    /// available, Inactive requires not active, and a null view passes all.
    /// </summary>
    private IEnumerable<CourierResponse> VisibleCouriers => couriers
        .Where(c => string.IsNullOrWhiteSpace(search) || c.Name.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
        .Where(c => view switch
        {
            CourierView.Available => c.Active && c.Available,
            CourierView.Inactive => !c.Active,
            _ => true
        });

    /// <summary>
    /// Handles the row switch. Deactivating asks for confirmation first, but activating does not.
    /// The update resends the courier's current fields with the new active flag and a null
    /// password, the same shape SaveAsync sends when no new password is typed.
    /// </summary>
    private async Task SetActiveAsync(CourierResponse courier, bool active)
    {
        // Allows one toggle at a time. The finally block clears busy after a cancel, a failure or
        // an exception.
        if (busy)
            return;

        busy = true;
        try
        {
            if (!active && !await Toast.ConfirmAsync(
                    $"Desativar o entregador \"{courier.Name}\"?", "Desativar entregador", "Desativar", "Cancelar"))
                return;

            var result = await CourierService.UpdateAsync(courier.Id,
                new UpdateCourierRequest(courier.Name, courier.Phone, courier.Vehicle, courier.Plate, active, null,
                    courier.PayMode, courier.PayAmount));
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o entregador.");
                return;
            }

            Toast.Success(active ? "Entregador ativado." : "Entregador desativado.");
            // Reloads so the row and the sort order pick up the change. On failure or cancel the
            // list is left as it was.
            await LoadAsync();
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Resets every form field so nothing from an earlier edit carries into a new courier. The
    /// default is the fixed-fee mode with an amount of 0.
    /// </summary>
    private void OpenCreateModal()
    {
        editingId = null;
        formName = string.Empty;
        formPhone = null;
        formVehicle = null;
        formPlate = null;
        formPassword = null;
        formActive = true;
        formPayMode = CourierPayMode.FixedPerDelivery;
        formPayAmount = 0;
        fieldErrors = null;
        showModal = true;
    }

    /// <summary>
    /// Copies the courier into the form. The password starts blank, so an edit leaves it out of the
    /// request unless one is typed.
    /// </summary>
    private void OpenEditModal(CourierResponse courier)
    {
        editingId = courier.Id;
        formName = courier.Name;
        formPhone = courier.Phone;
        formVehicle = courier.Vehicle;
        formPlate = courier.Plate;
        formPassword = null;
        formActive = courier.Active;
        formPayMode = courier.PayMode;
        formPayAmount = courier.PayAmount;
        fieldErrors = null;
        showModal = true;
    }

    private void CloseModal() => showModal = false;

    /// <summary>
    /// Validates locally, then creates or updates depending on editingId. On a service failure the
    /// dialog stays open with an error toast and the returned field errors. On success it closes,
    /// reloads the list and reports.
    /// </summary>
    private async Task SaveAsync()
    {
        if (isSaving)
            return;

        // Name must not be blank and the phone must pass CourierRules.IsValidPhone before any call
        // is made.
        if (string.IsNullOrWhiteSpace(formName) || !CourierRules.IsValidPhone(formPhone))
        {
            Toast.Warning("Informe o nome e o telefone com DDD.");
            return;
        }

        // A password is required on create. On edit it is checked only when something was typed.
        if ((editingId == null || !string.IsNullOrEmpty(formPassword))
            && !CourierRules.IsStrongPassword(formPassword))
        {
            Toast.Warning("A senha precisa ter pelo menos 6 caracteres, com uma letra maiúscula, um número e um símbolo.");
            return;
        }

        isSaving = true;
        // Clears old service errors before the new attempt so stale messages do not linger under
        // the fields.
        fieldErrors = null;
        try
        {
            // Only the digits are sent, so the mask's punctuation never reaches the service.
            var phone = CourierRules.PhoneDigits(formPhone);
            // On update, a blank or whitespace password is sent as null rather than as text.
            var result = editingId.HasValue
                ? await CourierService.UpdateAsync(editingId.Value,
                    new UpdateCourierRequest(formName, phone, formVehicle, formPlate, formActive,
                        string.IsNullOrWhiteSpace(formPassword) ? null : formPassword,
                        formPayMode, formPayAmount))
                : await CourierService.CreateAsync(
                    new CreateCourierRequest(formName, phone, formVehicle, formPlate, formPassword,
                        formPayMode, formPayAmount));

            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o entregador.");
                fieldErrors = result.FieldErrors;
                return;
            }

            // Read before closing and reloading so the toast names the action just done.
            var wasEditing = editingId.HasValue;
            CloseModal();
            await LoadAsync();
            Toast.Success(wasEditing ? "Entregador atualizado." : "Entregador cadastrado.");
        }
        finally
        {
            isSaving = false;
        }
    }

    /// <summary>
    /// Opens the dialog with statement set to null, so the render at the first await shows
    /// "Carregando…", then loads the statement only when online. A null result, or being offline,
    /// closes the dialog again with the matching error. statementCourier is kept for SettleAsync.
    /// </summary>
    private async Task OpenStatementAsync(CourierResponse courier)
    {
        statementCourier = courier;
        statement = null;
        // Each opening starts on "Dinheiro do caixa".
        payFromRegister = true;
        showStatement = true;
        statement = Connectivity.IsOnline
            ? await CourierService.GetStatementAsync(courier.Id)
            : null;
        if (statement == null)
        {
            showStatement = false;
            Toast.Error(Connectivity.IsOnline
                ? "Não foi possível carregar o acerto."
                : "Sem conexão com o servidor.");
        }
    }

    /// <summary>
    /// Settles the courier stored by OpenStatementAsync, passing the payment choice. Connectivity
    /// is checked before the call, and isSettling blocks a second settle. On success the dialog
    /// closes and the toast uses the returned balance with the same sign rule as the statement.
    /// </summary>
    private async Task SettleAsync()
    {
        if (statementCourier == null || isSettling)
            return;

        if (!Connectivity.IsOnline)
        {
            Toast.Error("Sem conexão com o servidor.");
            return;
        }

        isSettling = true;
        try
        {
            var result = await CourierService.SettleAsync(statementCourier.Id, payFromRegister);
            // A success without Data counts as a failure, because the balance message needs it.
            if (!result.Success || result.Data == null)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível fazer o acerto.");
                return;
            }

            showStatement = false;
            var balance = result.Data.Balance;
            Toast.Success(balance > 0
                ? $"Acerto feito. {result.Data.CourierName} devolve R$ {balance:N2}."
                : balance < 0
                    ? $"Acerto feito. Pague R$ {Math.Abs(balance):N2} a {result.Data.CourierName}."
                    : "Acerto feito.");
        }
        finally
        {
            isSettling = false;
        }
    }

    /// <summary>
    /// Text for the row's details line. FixedPerDelivery with 7.5 gives "R$ 7.50 por entrega",
    /// while Freight ignores the amount.
    /// </summary>
    private static string PayLabel(CourierPayMode mode, decimal amount) =>
        mode == CourierPayMode.Freight ? "Frete do pedido" : $"R$ {amount:N2} por entrega";

    /// <summary>
    /// Formats the phone from its digits. Eleven digits split 2-5-4, so "11987654321" becomes "(11)
    /// 98765-4321"; ten digits split 2-4-4, so "1134567890" becomes "(11) 3456-7890". Any other
    /// length returns the input unchanged.
    /// </summary>
    private static string PhoneMask(string phone)
    {
        var d = CourierRules.PhoneDigits(phone);
        return d.Length switch
        {
            11 => $"({d[..2]}) {d[2..7]}-{d[7..]}",
            10 => $"({d[..2]}) {d[2..6]}-{d[6..]}",
            _ => phone
        };
    }
}
