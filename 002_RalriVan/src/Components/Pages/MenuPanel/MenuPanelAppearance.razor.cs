/*
 * Renders and runs the appearance section of the menu panel: logo and cover upload, cover focus
 * and zoom, primary color, a short menu notice, category and product ordering, and a paged list of
 * promotional banners with a create/edit dialog. OnInitializedAsync loads company settings,
 * banners and active categories in parallel, and a skeleton is drawn until all three finish. Most
 * edits are sent to ICompanyService at once under a busy flag that disables the matching control;
 * on success IMenuLinkService.NotifyUpdated is called and on failure a toast is raised, with color
 * and product order rolled back. Category moves, from the arrow buttons or from a JavaScript
 * sortable that calls MoveCategory back, are debounced before CategoryService saves them. The
 * banner dialog is built in every state and shares the banner fields that OpenBannerModal fills
 * and SaveBannerAsync reads.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Printing;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Banner;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace RalriVan.Components.Pages.MenuPanel;

/// <summary>
/// Seção "Aparência" do painel do cardápio: logo, banners e cor principal.
/// </summary>
public class MenuPanelAppearance : ComponentBase, IDisposable
{
    /// <summary>
    /// All services are injected by Blazor. ConfigService, an ICompanyService, handles company
    /// settings, cover, notice, color, product order and every banner call, while CategoryService
    /// only loads categories and saves their order.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IMenuLinkService MenuLink { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IPrintService PrintService { get; set; } = null!;
    [Inject] private ICategoryService CategoryService { get; set; } = null!;
    [Inject] private IProductService ProductService { get; set; } = null!;
    [Inject] private ICompanyService ConfigService { get; set; } = null!;

    /// <summary>
    /// Built once from MenuProductOrderRules, pairing each order value with its display name, so
    /// the product order filter gets its labels without rebuilding the list on each render.
    /// </summary>
    private static readonly IReadOnlyList<(MenuProductOrder Order, string Label)> ProductOrders =
        MenuProductOrderRules.Orders
            .Select(o => (o, MenuProductOrderRules.Name(o)))
            .ToList();

    /// <summary>
    /// Added as a bare attribute on every element built in code; the same attribute name is written
    /// inside the literal markup strings, so elements from both sources carry a matching attribute.
    /// </summary>
    private const string CssScope = "b-yjyc9ya5w5";
    /// <summary>
    /// Used when the company has no color saved, as the target of the "Restaurar padrão" button,
    /// and to decide whether that button is shown at all.
    /// </summary>
    private const string DefaultColor = "#F47C20";
    /// <summary>
    /// Number of banners requested per page from GetBannersAsync.
    /// </summary>
    private const int BannerPageSize = 6;
    /// <summary>
    /// Stays true until all three initial loads finish; while true, BuildRenderTree draws only the
    /// skeleton plus the banner dialog.
    /// </summary>
    private bool isLoading = true;
    private string? logoUrl;
    private bool isUploadingLogo;
    private bool isSavingColor;
    private string primaryColor = DefaultColor;
    private string? coverUrl;
    /// <summary>
    /// These fall back to MenuCoverRules defaults through UseCover whenever the company or one of
    /// its cover fields is missing.
    /// </summary>
    private decimal coverFocusX = MenuCoverRules.DefaultFocus, coverFocusY = MenuCoverRules.DefaultFocus, coverZoom = MenuCoverRules.DefaultZoom;
    private bool isSavingCover;
    private bool isSavingCoverFocus;
    /// <summary>
    /// Latest focus/zoom request not yet sent; SaveCoverFocusAsync overwrites it on each change and
    /// drains it in a loop, so intermediate values of a fast drag may never reach the server.
    /// </summary>
    private UpdateCompanyCoverFocusRequest? pendingCoverFocus;
    private string? notice;
    /// <summary>
    /// Last notice text returned by the server; SaveNoticeAsync compares the committed text against
    /// it to skip saves when nothing changed, while notice holds what the text box shows.
    /// </summary>
    private string? savedNotice;
    private bool isSavingNotice;
    private List<CategoryResponse> categories = [];
    /// <summary>
    /// Captured from the ordered list during render and handed to the script in OnAfterRenderAsync;
    /// the list, and so this capture, is only rendered when at least one category exists.
    /// </summary>
    private ElementReference orderList;
    /// <summary>
    /// Created on the first render that has categories and reused afterwards, so the script always
    /// receives the same reference; released in Dispose.
    /// </summary>
    private DotNetObjectReference<MenuPanelAppearance>? selfRef;
    /// <summary>
    /// Debounce window: a category order save starts only after 900 ms pass with no further move.
    /// </summary>
    private static readonly TimeSpan CategoryOrderDelay = TimeSpan.FromMilliseconds(900);
    /// <summary>
    /// Token source of the pending debounced save; it is replaced on every move, so only the newest
    /// scheduled save can get past its delay.
    /// </summary>
    private CancellationTokenSource? categoryOrderSave;
    /// <summary>
    /// Set by Dispose and checked by the delayed category save, so a late response does not touch
    /// the UI of a disposed component.
    /// </summary>
    private bool disposed;
    private MenuProductOrder productOrder;
    private bool isSavingProductOrder;

    // Banners
    private List<BannerResponse> banners = [];
    private bool isLoadingBanners = true;
    /// <summary>
    /// One-based page index, kept between 1 and bannerTotalPages by GoToBannerPage and
    /// DeleteBannerAsync.
    /// </summary>
    private int bannerPageIndex = 1;
    /// <summary>
    /// Never below 1, because LoadBannersAsync replaces a missing or zero page count with 1.
    /// </summary>
    private int bannerTotalPages = 1;
    private bool showBannerModal;
    /// <summary>
    /// Guards OpenBannerModal while the product list loads, so a second click during that await
    /// returns instead of starting another load.
    /// </summary>
    private bool openingBanner;
    private bool isEditingBanner;
    /// <summary>
    /// Id of the banner being edited, null for a new one; SaveBannerAsync takes the update path
    /// only when isEditingBanner is true and this has a value.
    /// </summary>
    private long? editingBannerId;
    private string bannerTitle = string.Empty;
    private string? bannerSubtitle;
    private int bannerOrder = 1;
    private DateTime bannerStartDate = DateTime.Today;
    private DateTime? bannerEndDate;
    private bool bannerActive = true;
    /// <summary>
    /// File chosen in the dialog; null keeps the stored image when editing and blocks saving when
    /// creating.
    /// </summary>
    private IBrowserFile? bannerFile;
    private string? bannerImageUrl;
    private bool isSavingBanner;
    private bool bannerShowCaption = true;
    private Guid? bannerLinkedProductId;
    /// <summary>
    /// Active products for the dropdown, filled on the first dialog opening that finds it empty and
    /// then reused for later openings.
    /// </summary>
    private List<ProductResponse> bannerProducts = [];

    /// <summary>
    /// Every frame gets a fixed sequence number because Blazor's diff matches frames by these
    /// numbers; new frames should take unused numbers rather than shifting existing ones. The
    /// loading check covers the page sections only, and the banner dialog after it is built in
    /// every state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (isLoading)
        {
            builder.OpenComponent<PanelSkeleton>(0);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "ap-images");
            builder.AddAttribute(3, CssScope);
            builder.OpenComponent<SectionPanel>(4);
            builder.AddComponentParameter(5, "Title", "Logo");
            builder.AddComponentParameter(6, "Subtitle", "PNG, JPG ou SVG");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<ImagePicker>(8);
                // File is always passed as null: the logo uploads as soon as FileChanged fires,
                // and the current image is shown from logoUrl instead.
                panel.AddComponentParameter(9, "File", (IBrowserFile?)null);
                panel.AddComponentParameter(10, "FileChanged", EventCallback.Factory.Create<IBrowserFile>(this, UploadLogoAsync));
                panel.AddComponentParameter(11, "CurrentUrl", logoUrl);
                panel.AddComponentParameter(12, "Purpose", ImagePurpose.Logo);
                panel.AddComponentParameter(13, "Busy", isUploadingLogo);
                panel.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(14, "\n\n        ");
            builder.OpenComponent<SectionPanel>(15);
            builder.AddComponentParameter(16, "Title", "Capa do cardápio");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<CoverEditor>(18);
                panel.AddComponentParameter(19, "Url", coverUrl);
                panel.AddComponentParameter(20, "FocusX", coverFocusX);
                panel.AddComponentParameter(21, "FocusY", coverFocusY);
                panel.AddComponentParameter(22, "Zoom", coverZoom);
                panel.AddComponentParameter(23, "Busy", isSavingCover);
                // Focus and zoom changes go to SaveCoverFocusAsync, which coalesces bursts;
                // picking and removing a cover use their own handlers and share the isSavingCover
                // busy flag shown as Busy.
                panel.AddComponentParameter(24, "OnChange", EventCallback.Factory.Create<UpdateCompanyCoverFocusRequest>(this, SaveCoverFocusAsync));
                panel.AddComponentParameter(25, "OnPick", EventCallback.Factory.Create<IBrowserFile>(this, UploadCoverAsync));
                panel.AddComponentParameter(26, "OnRemove", EventCallback.Factory.Create(this, RemoveCoverAsync));
                panel.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<SectionPanel>(27);
            builder.AddComponentParameter(28, "Title", "Cor do cardápio");
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenElement(30, "div");
                panel.AddAttribute(31, "class", "ap-color");
                panel.AddAttribute(32, CssScope);
                panel.OpenComponent<SfColorPicker>(33);
                panel.AddComponentParameter(34, "Value", primaryColor);
                // The picker's ValueChange goes through OnColorChange, which saves the hex at
                // once; the picker and the reset button are disabled while that save runs.
                panel.AddComponentParameter(35, "ValueChange", EventCallback.Factory.Create<ColorPickerEventArgs>(this, OnColorChange));
                panel.AddComponentParameter(36, "EnableOpacity", false);
                panel.AddComponentParameter(37, "Disabled", isSavingColor);
                panel.CloseComponent();
                panel.AddMarkupContent(38, "\n            ");
                panel.OpenElement(39, "span");
                panel.AddAttribute(40, "class", "ap-color-hex");
                panel.AddAttribute(41, CssScope);
                panel.AddContent(42, primaryColor);
                panel.CloseElement();
                // The comparison ignores case, so "#f47c20" also counts as the default and hides
                // the reset button.
                if (!string.Equals(primaryColor, DefaultColor, StringComparison.OrdinalIgnoreCase))
                {
                    panel.OpenComponent<SfButton>(43);
                    panel.AddComponentParameter(44, "CssClass", "e-flat");
                    panel.AddComponentParameter(45, "Disabled", isSavingColor);
                    // Resetting reuses SaveColorAsync, so it gets the same same-color skip and the
                    // same rollback on failure.
                    panel.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveColorAsync(DefaultColor)));
                    panel.AddAttribute(47, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(48, "Restaurar padrão")));
                    panel.CloseComponent();
                }

                panel.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SectionPanel>(49);
            builder.AddComponentParameter(50, "Title", "Aviso no cardápio");
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<SfTextBox>(52);
                // ValueChange fires when the text is committed and starts the save, while the
                // ValueChanged binding below only copies the text into notice; the box is disabled
                // during a save.
                panel.AddComponentParameter(53, "ValueChange", EventCallback.Factory.Create<ChangedEventArgs>(this, SaveNoticeAsync));
                panel.AddComponentParameter(54, "Placeholder", "Ex.: Hoje não temos entrega no Centro");
                panel.AddComponentParameter(55, "Multiline", true);
                panel.AddComponentParameter(56, "MaxLength", "120");
                panel.AddComponentParameter(57, "ShowClearButton", true);
                panel.AddComponentParameter(58, "Enabled", !isSavingNotice);
                panel.AddComponentParameter(59, "Value", notice);
                panel.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => notice = value));
                panel.AddComponentParameter(61, "ValueExpression", (Expression<Func<string?>>)(() => notice));
                panel.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SectionPanel>(62);
            builder.AddComponentParameter(63, "Title", "Ordem das categorias");
            builder.AddAttribute(64, "ChildContent", (RenderFragment)(panel =>
            {
                // With no active categories the list and its element reference are skipped, which
                // also makes OnAfterRenderAsync skip the script attach.
                if (categories.Count == 0)
                {
                    panel.AddMarkupContent(65, "<div class=\"pn-empty\" b-yjyc9ya5w5><p b-yjyc9ya5w5>Nenhuma categoria ativa.</p></div>");
                    return;
                }

                panel.OpenElement(66, "ol");
                panel.AddAttribute(67, "class", "ap-order");
                panel.AddAttribute(68, CssScope);
                panel.AddElementReferenceCapture(69, value => orderList = value);
                for (var i = 0; i < categories.Count; i++)
                {
                    // Copying i into a local gives each row's click lambdas their own index; a
                    // for-loop variable is shared across iterations, so capturing i directly would
                    // make every button see its final value.
                    var index = i;
                    panel.OpenElement(70, "li");
                    panel.AddAttribute(71, "class", "ap-order-row");
                    panel.AddAttribute(72, CssScope);
                    // Keying rows by category Id lets Blazor move existing li elements when the
                    // list is reordered instead of rewriting each row's content in place.
                    panel.SetKey(categories[index].Id);
                    panel.AddMarkupContent(73, "<span class=\"ap-order-handle\" data-sort-handle title=\"Arrastar\" b-yjyc9ya5w5><svg viewBox=\"0 0 24 24\" aria-hidden=\"true\" b-yjyc9ya5w5><circle cx=\"9\" cy=\"6\" r=\"1.6\" b-yjyc9ya5w5></circle><circle cx=\"15\" cy=\"6\" r=\"1.6\" b-yjyc9ya5w5></circle><circle cx=\"9\" cy=\"12\" r=\"1.6\" b-yjyc9ya5w5></circle><circle cx=\"15\" cy=\"12\" r=\"1.6\" b-yjyc9ya5w5></circle><circle cx=\"9\" cy=\"18\" r=\"1.6\" b-yjyc9ya5w5></circle><circle cx=\"15\" cy=\"18\" r=\"1.6\" b-yjyc9ya5w5></circle></svg></span>\n                        ");
                    panel.OpenElement(74, "span");
                    panel.AddAttribute(75, "class", "ap-order-pos");
                    panel.AddAttribute(76, CssScope);
                    // Shown position is one-based: the first row shows 1.
                    panel.AddContent(77, index + 1);
                    panel.CloseElement();
                    panel.AddMarkupContent(78, "\n                        ");
                    panel.OpenElement(79, "span");
                    panel.AddAttribute(80, "class", "ap-order-name");
                    panel.AddAttribute(81, CssScope);
                    panel.AddContent(82, categories[index].Name);
                    panel.CloseElement();
                    panel.AddMarkupContent(83, "\n                        ");
                    panel.OpenComponent<SfButton>(84);
                    panel.AddComponentParameter(85, "CssClass", "e-flat ap-order-move");
                    panel.AddComponentParameter(86, "IconCss", "e-icons e-chevron-up");
                    panel.AddComponentParameter(87, "Title", "Subir");
                    // The first row cannot move up and the last row cannot move down; both arrows
                    // call MoveCategory just as the script does, so every move shares the same
                    // guard and debounce.
                    panel.AddComponentParameter(88, "Disabled", index == 0);
                    panel.AddComponentParameter(89, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveCategory(index, index - 1)));
                    panel.CloseComponent();
                    panel.AddMarkupContent(90, "\n                        ");
                    panel.OpenComponent<SfButton>(91);
                    panel.AddComponentParameter(92, "CssClass", "e-flat ap-order-move");
                    panel.AddComponentParameter(93, "IconCss", "e-icons e-chevron-down");
                    panel.AddComponentParameter(94, "Title", "Descer");
                    panel.AddComponentParameter(95, "Disabled", index == categories.Count - 1);
                    panel.AddComponentParameter(96, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveCategory(index, index + 1)));
                    panel.CloseComponent();
                    panel.CloseElement();
                }

                panel.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SectionPanel>(97);
            builder.AddComponentParameter(98, "Title", "Ordem dos produtos");
            builder.AddAttribute(99, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<PanelFilters<MenuProductOrder>>(100);
                panel.AddComponentParameter(101, "Items", ProductOrders);
                // productOrder is cast to nullable to match the filter's Selected; the filter
                // reports a nullable choice, and SaveProductOrderAsync ignores null.
                panel.AddComponentParameter(102, "Selected", (MenuProductOrder?)productOrder);
                panel.AddComponentParameter(103, "AllLabel", (string?)null);
                panel.AddComponentParameter(104, "OnSelect", EventCallback.Factory.Create<MenuProductOrder?>(this, SaveProductOrderAsync));
                panel.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SectionPanel>(105);
            builder.AddComponentParameter(106, "Title", "Banners promocionais");
            // Two entry points open the same new-banner dialog: a toolbar button carrying
            // pn-hide-mobile and a floating menu item.
            builder.AddAttribute(107, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<SfButton>(108);
                actions.AddComponentParameter(109, "CssClass", "e-primary pn-hide-mobile");
                actions.AddComponentParameter(110, "IconCss", "e-icons e-plus");
                actions.AddComponentParameter(111, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenBannerModal(null)));
                actions.AddAttribute(112, "ChildContent", (RenderFragment)(button => button.AddContent(113, "Novo banner")));
                actions.CloseComponent();
                actions.AddMarkupContent(114, "\n            ");
                actions.OpenComponent<FabMenu>(115);
                actions.AddAttribute(116, "ChildContent", (RenderFragment)(menu =>
                {
                    menu.OpenComponent<FabMenuItem>(117);
                    menu.AddComponentParameter(118, "Label", "Novo banner");
                    menu.AddComponentParameter(119, "OnClick", EventCallback.Factory.Create(this, () => OpenBannerModal(null)));
                    menu.CloseComponent();
                }));
                actions.CloseComponent();
            }));
            builder.AddAttribute(120, "ChildContent", (RenderFragment)(panel =>
            {
                // The spinner replaces the list whenever LoadBannersAsync is running, including
                // reloads after save, delete or page change.
                if (isLoadingBanners)
                {
                    panel.OpenComponent<SfSpinner>(121);
                    panel.AddComponentParameter(122, "Size", "32");
                    panel.AddComponentParameter(123, "Visible", true);
                    panel.CloseComponent();
                    return;
                }

                if (banners.Count == 0)
                {
                    panel.AddMarkupContent(124, "<div class=\"pn-empty\" b-yjyc9ya5w5><p b-yjyc9ya5w5>Nenhum banner cadastrado.</p></div>");
                    return;
                }

                panel.OpenElement(125, "div");
                panel.AddAttribute(126, "class", "ap-banners");
                panel.AddAttribute(127, CssScope);
                foreach (var banner in banners)
                {
                    panel.OpenElement(128, "div");
                    panel.AddAttribute(129, "class", "ap-banner");
                    panel.AddAttribute(130, CssScope);
                    panel.OpenElement(131, "div");
                    panel.AddAttribute(132, "class", "ap-banner-media");
                    // The banner's image URL is concatenated into an inline background-image value
                    // inside single quotes.
                    panel.AddAttribute(133, "style", "background-image:url('" + banner.ImageUrl + "');");
                    panel.AddAttribute(134, CssScope);
                    panel.CloseElement();
                    panel.AddMarkupContent(135, "\n                            ");
                    panel.OpenElement(136, "div");
                    panel.AddAttribute(137, "class", "ap-banner-body");
                    panel.AddAttribute(138, CssScope);
                    panel.OpenElement(139, "div");
                    panel.AddAttribute(140, "class", "ap-banner-meta");
                    panel.AddAttribute(141, CssScope);
                    panel.OpenElement(142, "span");
                    // Class and label both follow banner.Active: "ok" with "Ativo", or "neutral"
                    // with "Oculto".
                    panel.AddAttribute(143, "class", "da-status " + (banner.Active ? "ok" : "neutral"));
                    panel.AddAttribute(144, CssScope);
                    panel.AddContent(145, banner.Active ? "Ativo" : "Oculto");
                    panel.CloseElement();
                    panel.AddMarkupContent(146, "\n                                    ");
                    panel.OpenElement(147, "span");
                    panel.AddAttribute(148, "class", "ap-banner-order");
                    panel.AddAttribute(149, CssScope);
                    panel.AddContent(150, "Ordem ");
                    panel.AddContent(151, banner.Order);
                    panel.CloseElement();
                    panel.CloseElement();
                    panel.AddMarkupContent(152, "\n                                ");
                    panel.OpenElement(153, "h3");
                    panel.AddAttribute(154, CssScope);
                    panel.AddContent(155, banner.Title);
                    panel.CloseElement();
                    if (!string.IsNullOrEmpty(banner.Subtitle))
                    {
                        panel.OpenElement(156, "p");
                        panel.AddAttribute(157, CssScope);
                        panel.AddContent(158, banner.Subtitle);
                        panel.CloseElement();
                    }

                    panel.OpenElement(159, "small");
                    panel.AddAttribute(160, CssScope);
                    panel.AddContent(161, FormatDateRange(banner.StartDate, banner.EndDate));
                    panel.CloseElement();
                    panel.CloseElement();
                    panel.AddMarkupContent(162, "\n                            ");
                    panel.OpenElement(163, "div");
                    panel.AddAttribute(164, "class", "ap-banner-actions");
                    panel.AddAttribute(165, CssScope);
                    panel.OpenComponent<SfButton>(166);
                    panel.AddComponentParameter(167, "CssClass", "e-flat");
                    panel.AddComponentParameter(168, "IconCss", "e-icons e-edit");
                    panel.AddComponentParameter(169, "Title", "Editar");
                    // Each row's lambdas capture that row's banner, since a foreach variable is
                    // fresh on every iteration.
                    panel.AddComponentParameter(170, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenBannerModal(banner)));
                    panel.CloseComponent();
                    panel.AddMarkupContent(171, "\n                                ");
                    panel.OpenComponent<SfButton>(172);
                    panel.AddComponentParameter(173, "CssClass", "e-flat e-danger");
                    panel.AddComponentParameter(174, "IconCss", "e-icons e-trash");
                    panel.AddComponentParameter(175, "Title", "Excluir");
                    panel.AddComponentParameter(176, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteBannerAsync(banner)));
                    panel.CloseComponent();
                    panel.CloseElement();
                    panel.CloseElement();
                }

                panel.CloseElement();
                panel.OpenElement(177, "div");
                panel.AddAttribute(178, "class", "pn-pager");
                panel.AddAttribute(179, CssScope);
                panel.OpenComponent<Pager>(180);
                panel.AddComponentParameter(181, "PageIndex", bannerPageIndex);
                panel.AddComponentParameter(182, "TotalPages", bannerTotalPages);
                panel.AddComponentParameter(183, "ShowNumbers", false);
                // The pager reports the requested page without numbers shown; GoToBannerPage
                // rejects pages outside 1..bannerTotalPages and the current one.
                panel.AddComponentParameter(184, "OnPageChange", EventCallback.Factory.Create<int>(this, GoToBannerPage));
                panel.CloseComponent();
                panel.CloseElement();
            }));
            builder.CloseComponent();
        }

        // Visibility is driven only by showBannerModal; the close icon writes false back through
        // VisibleChanged without clearing bannerFile, which OpenBannerModal resets on the next
        // opening.
        builder.OpenComponent<SfDialog>(185);
        builder.AddComponentParameter(186, "Width", "min(520px, 94vw)");
        builder.AddComponentParameter(187, "IsModal", true);
        builder.AddComponentParameter(188, "ShowCloseIcon", true);
        // The header follows isEditingBanner, set by OpenBannerModal before the dialog is shown.
        builder.AddComponentParameter(189, "Header", isEditingBanner ? "Editar banner" : "Novo banner");
        builder.AddComponentParameter(190, "Visible", showBannerModal);
        builder.AddComponentParameter(191, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showBannerModal = value));
        builder.AddAttribute(192, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(193);
            dialog.AddAttribute(194, "Content", (RenderFragment)(form =>
            {
                form.OpenElement(195, "div");
                form.AddAttribute(196, "class", "cg-form");
                form.AddAttribute(197, CssScope);

                form.OpenElement(198, "div");
                form.AddAttribute(199, "class", "cg-field");
                form.AddAttribute(200, CssScope);
                form.AddMarkupContent(201, "<label b-yjyc9ya5w5>Título</label>\n                    ");
                form.OpenComponent<SfTextBox>(202);
                form.AddComponentParameter(203, "Value", bannerTitle);
                form.AddComponentParameter(204, "ValueChanged", EventCallback.Factory.Create<string>(this, value => bannerTitle = value));
                form.AddComponentParameter(205, "ValueExpression", (Expression<Func<string>>)(() => bannerTitle));
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(206, "\n                ");

                form.OpenElement(207, "div");
                form.AddAttribute(208, "class", "cg-field");
                form.AddAttribute(209, CssScope);
                form.AddMarkupContent(210, "<label b-yjyc9ya5w5>Subtítulo</label>\n                    ");
                form.OpenComponent<SfTextBox>(211);
                form.AddComponentParameter(212, "Multiline", true);
                form.AddComponentParameter(213, "Value", bannerSubtitle);
                form.AddComponentParameter(214, "ValueChanged", EventCallback.Factory.Create<string>(this, value => bannerSubtitle = value));
                form.AddComponentParameter(215, "ValueExpression", (Expression<Func<string?>>)(() => bannerSubtitle));
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(216, "\n                ");

                form.OpenElement(217, "div");
                form.AddAttribute(218, "class", "ed-row");
                form.AddAttribute(219, CssScope);
                form.OpenElement(220, "div");
                form.AddAttribute(221, "class", "cg-field");
                form.AddAttribute(222, CssScope);
                form.AddMarkupContent(223, "<label b-yjyc9ya5w5>Ordem</label>\n                        ");
                form.OpenComponent<SfNumericTextBox<int>>(224);
                // Min of 1 keeps the order entered in the box from dropping below 1.
                form.AddComponentParameter(225, "Min", 1);
                form.AddComponentParameter(226, "Value", bannerOrder);
                form.AddComponentParameter(227, "ValueChanged", EventCallback.Factory.Create<int>(this, value => bannerOrder = value));
                form.AddComponentParameter(228, "ValueExpression", (Expression<Func<int>>)(() => bannerOrder));
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(229, "\n                    ");
                form.OpenElement(230, "div");
                form.AddAttribute(231, "class", "cg-field");
                form.AddAttribute(232, CssScope);
                form.AddMarkupContent(233, "<label b-yjyc9ya5w5>Data inicial</label>\n                        ");
                form.OpenComponent<SfDatePicker<DateTime>>(234);
                form.AddComponentParameter(235, "Value", bannerStartDate);
                form.AddComponentParameter(236, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => bannerStartDate = value));
                form.AddComponentParameter(237, "ValueExpression", (Expression<Func<DateTime>>)(() => bannerStartDate));
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(238, "\n                    ");
                form.OpenElement(239, "div");
                form.AddAttribute(240, "class", "cg-field");
                form.AddAttribute(241, CssScope);
                form.AddMarkupContent(242, "<label b-yjyc9ya5w5>Data final</label>\n                        ");
                // The end date picker is nullable; an empty value means no end and is sent as null
                // by SaveBannerAsync.
                form.OpenComponent<SfDatePicker<DateTime?>>(243);
                form.AddComponentParameter(244, "Value", bannerEndDate);
                form.AddComponentParameter(245, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => bannerEndDate = value));
                form.AddComponentParameter(246, "ValueExpression", (Expression<Func<DateTime?>>)(() => bannerEndDate));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(247, "\n                ");

                form.OpenElement(248, "div");
                form.AddAttribute(249, "class", "cg-field");
                form.AddAttribute(250, CssScope);
                form.AddMarkupContent(251, "<label b-yjyc9ya5w5>Produto ao clicar</label>\n                    ");
                // Values are product Ids and the text is the product Name, drawn from
                // bannerProducts; clearing or choosing nothing leaves bannerLinkedProductId null,
                // meaning no linked product.
                form.OpenComponent<SfDropDownList<Guid?, ProductResponse>>(252);
                form.AddComponentParameter(253, "DataSource", (IEnumerable<ProductResponse>)bannerProducts);
                form.AddComponentParameter(254, "Placeholder", "Nenhum");
                form.AddComponentParameter(255, "AllowFiltering", true);
                form.AddComponentParameter(256, "ShowClearButton", true);
                form.AddComponentParameter(257, "Value", bannerLinkedProductId);
                form.AddComponentParameter(258, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => bannerLinkedProductId = value));
                form.AddComponentParameter(259, "ValueExpression", (Expression<Func<Guid?>>)(() => bannerLinkedProductId));
                form.AddAttribute(260, "ChildContent", (RenderFragment)(fields =>
                {
                    fields.OpenComponent<DropDownListFieldSettings>(261);
                    fields.AddComponentParameter(262, "Value", "Id");
                    fields.AddComponentParameter(263, "Text", "Name");
                    fields.CloseComponent();
                }));
                form.CloseComponent();
                form.CloseElement();

                // The Active switch is only rendered when editing; new banners are created without
                // an Active field, and OpenBannerModal sets bannerActive to true for them.
                if (isEditingBanner)
                {
                    form.OpenElement(264, "div");
                    form.AddAttribute(265, "class", "ed-switch");
                    form.AddAttribute(266, CssScope);
                    form.AddMarkupContent(267, "<span b-yjyc9ya5w5>Ativo</span>\n                        ");
                    form.OpenComponent<SfSwitch<bool>>(268);
                    form.AddComponentParameter(269, "Checked", bannerActive);
                    form.AddComponentParameter(270, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => bannerActive = value));
                    form.AddComponentParameter(271, "CheckedExpression", (Expression<Func<bool>>)(() => bannerActive));
                    form.CloseComponent();
                    form.CloseElement();
                }

                form.OpenElement(272, "div");
                form.AddAttribute(273, "class", "ed-switch");
                form.AddAttribute(274, CssScope);
                form.AddMarkupContent(275, "<span b-yjyc9ya5w5>Mostrar título e subtítulo na imagem</span>\n                    ");
                form.OpenComponent<SfSwitch<bool>>(276);
                form.AddComponentParameter(277, "Checked", bannerShowCaption);
                form.AddComponentParameter(278, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => bannerShowCaption = value));
                form.AddComponentParameter(279, "CheckedExpression", (Expression<Func<bool>>)(() => bannerShowCaption));
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(280, "\n                ");

                form.OpenElement(281, "div");
                form.AddAttribute(282, "class", "cg-field");
                form.AddAttribute(283, CssScope);
                form.AddMarkupContent(284, "<label b-yjyc9ya5w5>Imagem</label>\n                    ");
                // Unlike the logo picker, this one binds File, so the chosen file stays pending
                // until SaveBannerAsync, while CurrentUrl shows the stored image of the banner
                // being edited.
                form.OpenComponent<ImagePicker>(285);
                form.AddComponentParameter(286, "CurrentUrl", bannerImageUrl);
                form.AddComponentParameter(287, "File", bannerFile);
                form.AddComponentParameter(288, "FileChanged", EventCallback.Factory.Create<IBrowserFile>(this, value => bannerFile = value));
                form.CloseComponent();
                form.CloseElement();

                form.CloseElement();
            }));
            dialog.AddAttribute(289, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(290);
                footer.AddComponentParameter(291, "CssClass", "e-flat");
                footer.AddComponentParameter(292, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseBannerModal));
                footer.AddAttribute(293, "ChildContent", (RenderFragment)(button => button.AddContent(294, "Cancelar")));
                footer.CloseComponent();
                footer.AddMarkupContent(295, "\n            ");
                footer.OpenComponent<SfButton>(296);
                footer.AddComponentParameter(297, "CssClass", "e-primary");
                footer.AddComponentParameter(298, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveBannerAsync));
                // Disabled and relabelled while a save runs, the same flag that makes
                // SaveBannerAsync return early on a repeated click.
                footer.AddComponentParameter(299, "Disabled", isSavingBanner);
                footer.AddAttribute(300, "ChildContent", (RenderFragment)(button => button.AddContent(301, isSavingBanner ? "Salvando..." : "Salvar banner")));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Carrega a logo, a cor e os banners salvos na inicialização do painel.
    /// </summary>
    /// <returns>Uma <see cref="Task"/> representando a operação assíncrona.</returns>
    protected override async Task OnInitializedAsync()
    {
        // The three loads run concurrently and isLoading clears only after all finish; if any of
        // them throws, WhenAll rethrows and the next line is never reached, so the skeleton
        // remains.
        await Task.WhenAll(LoadCompanyAsync(), LoadBannersAsync(), LoadCategoriesAsync());
        isLoading = false;
    }

    private async Task LoadCompanyAsync()
    {
        // A null company leaves every field below at its default value.
        var company = await ConfigService.GetCompanyAsync();
        logoUrl = company?.LogoUrl;
        // A blank or missing color falls back to DefaultColor, and a missing product order falls
        // back to MenuProductOrder.Name.
        primaryColor = string.IsNullOrWhiteSpace(company?.PrimaryColor) ? DefaultColor : company!.PrimaryColor;
        productOrder = company?.MenuProductOrder ?? MenuProductOrder.Name;
        UseCover(company);
        notice = company?.MenuNotice;
        // savedNotice starts equal to notice, so committing the text unchanged does not trigger a
        // save.
        savedNotice = company?.MenuNotice;
    }

    /// <summary>
    /// Copies cover URL, focus and zoom from a company; passing null resets all four to defaults,
    /// which RemoveCoverAsync relies on after a removal.
    /// </summary>
    private void UseCover(CompanyResponse? company)
    {
        coverUrl = company?.CoverUrl;
        coverFocusX = company?.CoverFocusX ?? MenuCoverRules.DefaultFocus;
        coverFocusY = company?.CoverFocusY ?? MenuCoverRules.DefaultFocus;
        coverZoom = company?.CoverZoom ?? MenuCoverRules.DefaultZoom;
    }

    private async Task LoadCategoriesAsync()
    {
        // A null result is treated as an empty list, which renders the "no active category"
        // message.
        var loaded = await CategoryService.GetAllAsync();
        UseCategories(loaded ?? []);
    }

    private void UseCategories(IEnumerable<CategoryResponse> loaded)
    {
        // Only active categories are listed, in the order from CategoryOrderRules.Sort; later
        // order saves send just these ids, so inactive categories are not part of the saved list.
        categories = CategoryOrderRules.Sort(loaded.Where(c => c.Active)).ToList();
    }

    /// <summary>
    /// Runs after every render, not only the first, so the attach call is repeated each time while
    /// categories exist; a JSException from the script is swallowed and the arrow buttons keep
    /// working.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (categories.Count == 0)
        {
            return;
        }

        selfRef ??= DotNetObjectReference.Create(this);
        try
        {
            // The element, the .NET reference and the method name are passed so the script can
            // call MoveCategory back through its JSInvokable attribute.
            await JS.InvokeVoidAsync("degustSortable.attach", orderList, selfRef, nameof(MoveCategory));
        }
        catch (JSException)
        {
        }
    }

    /// <summary>
    /// Entry point for both the arrows and the script; equal, negative or out-of-range indexes do
    /// nothing, so a drop on the same spot or a stale index after a reload is ignored.
    /// </summary>
    [JSInvokable]
    public void MoveCategory(int from, int to)
    {
        if (from == to || from < 0 || to < 0 || from >= categories.Count || to >= categories.Count)
        {
            return;
        }

        // Remove then insert shifts the rows between: with [A, B, C, D], moving 0 to 2 removes A
        // to get [B, C, D] and inserts at 2 to get [B, C, A, D].
        var moved = categories[from];
        categories.RemoveAt(from);
        categories.Insert(to, moved);
        // The save is scheduled before StateHasChanged, so row numbers and arrow states update at
        // once while the server write waits for the debounce.
        ScheduleCategoryOrderSave();
        StateHasChanged();
    }

    private void ScheduleCategoryOrderSave()
    {
        // Any pending save is cancelled and its source disposed first; three moves within 900 ms
        // leave only the third save alive.
        categoryOrderSave?.Cancel();
        categoryOrderSave?.Dispose();
        categoryOrderSave = new CancellationTokenSource();
        // The returned task is not awaited, so MoveCategory returns at once and the delay runs in
        // the background.
        _ = SaveCategoryOrderLaterAsync(categoryOrderSave.Token);
    }

    private async Task SaveCategoryOrderLaterAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Task.Delay throws TaskCanceledException when the token is cancelled, and that ends
            // this save quietly because a newer one has replaced it.
            await Task.Delay(CategoryOrderDelay, cancellationToken);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        // Ids are read when the delay ends, so the request carries the list as it stands after
        // every move up to that point.
        var result = await CategoryService.UpdateOrderAsync(categories.Select(c => c.Id).ToList());

        // A move made while the request is in flight cancels this token; its response then goes
        // unreported, and the newer scheduled save reports instead. Nothing is shown after
        // disposal either.
        if (cancellationToken.IsCancellationRequested || disposed)
        {
            return;
        }

        // This code runs outside any event callback, so the toast and StateHasChanged go through
        // InvokeAsync on the component's dispatcher.
        await InvokeAsync(() =>
        {
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar a ordem das categorias.");
            }
            else
            {
                MenuLink.NotifyUpdated("Ordem das categorias salva.");
            }

            StateHasChanged();
        });
    }

    /// <summary>
    /// A null file is ignored; OpenReadStream caps the read at 4 MB and throws for larger files,
    /// and such an exception leaves the method after the finally clears isSavingCover.
    /// </summary>
    private async Task UploadCoverAsync(IBrowserFile? file)
    {
        if (file is null)
        {
            return;
        }

        isSavingCover = true;
        try
        {
            await using var stream = file.OpenReadStream(4 * 1024 * 1024);
            var result = await ConfigService.UpdateCoverAsync(stream, file.Name, file.ContentType);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar a capa.");
                return;
            }

            // The server's response replaces URL, focus and zoom; if it carries no data, UseCover
            // resets them to defaults.
            UseCover(result.Data);
            MenuLink.NotifyUpdated("Capa atualizada.");
        }
        finally
        {
            isSavingCover = false;
        }
    }

    private async Task RemoveCoverAsync()
    {
        // Nothing is sent unless the user confirms.
        if (!await Toast.ConfirmAsync("Remover a capa do cardápio?"))
        {
            return;
        }

        isSavingCover = true;
        try
        {
            var result = await ConfigService.RemoveCoverAsync();
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível remover a capa.");
                return;
            }

            UseCover(null);
            MenuLink.NotifyUpdated("Capa removida.");
        }
        finally
        {
            isSavingCover = false;
        }
    }

    private async Task SaveCoverFocusAsync(UpdateCompanyCoverFocusRequest request)
    {
        // A foto segue o dedo de forma otimista; só o ajuste mais recente
        // é refletido de volta na tela.
        pendingCoverFocus = request;
        // A call arriving while a loop runs only leaves its request in pendingCoverFocus and
        // returns, and the running loop picks that request up.
        if (isSavingCoverFocus)
        {
            return;
        }

        isSavingCoverFocus = true;
        try
        {
            // Example: A, B and C arrive while A is being saved; B is overwritten by C, so after A
            // returns the loop sends C next and B is never sent.
            while (pendingCoverFocus is { } current)
            {
                pendingCoverFocus = null;
                var result = await ConfigService.UpdateCoverFocusAsync(current);
                if (!result.Success)
                {
                    Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o ajuste da capa.");
                    // A failure stops the loop; a request queued meanwhile stays in
                    // pendingCoverFocus until the next change replaces it and starts a new loop.
                    return;
                }

                // Server values are applied only when nothing newer waits, so the picture does not
                // jump back to an older focus while the user keeps adjusting.
                if (pendingCoverFocus is null)
                {
                    UseCover(result.Data);
                    MenuLink.NotifyUpdated("Capa ajustada.");
                }
            }
        }
        finally
        {
            isSavingCoverFocus = false;
        }
    }

    private async Task SaveNoticeAsync(ChangedEventArgs args)
    {
        // O campo se salva sozinho assim que a pessoa sai dele; reabrir a
        // tela não pode disparar nada.
        var text = args.Value?.Trim() ?? string.Empty;
        // Trimmed text is compared with savedNotice: with "Fechado" saved, committing " Fechado "
        // is skipped, and a null or empty value against no saved notice is skipped too.
        if (text == (savedNotice ?? string.Empty))
        {
            return;
        }

        // The raw value, untrimmed, is stored and sent; on success the server's returned notice
        // replaces both notice and savedNotice.
        notice = args.Value;
        isSavingNotice = true;
        try
        {
            var result = await ConfigService.UpdateMenuNoticeAsync(notice);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o aviso.");
                return;
            }

            notice = result.Data?.MenuNotice;
            savedNotice = result.Data?.MenuNotice;
            // A null notice in the response means the notice was cleared, which selects the
            // removal message.
            MenuLink.NotifyUpdated(savedNotice is null ? "Aviso removido." : "Aviso salvo.");
        }
        finally
        {
            isSavingNotice = false;
        }
    }

    private async Task SaveProductOrderAsync(MenuProductOrder? order)
    {
        // A null selection, picking the current order, or a pick while a save runs is ignored.
        if (order is not { } selected || selected == productOrder || isSavingProductOrder)
        {
            return;
        }

        // The new order is shown immediately and restored to the previous one if the server
        // rejects it.
        var previous = productOrder;
        productOrder = selected;
        isSavingProductOrder = true;

        try
        {
            var result = await ConfigService.UpdateMenuProductOrderAsync(selected);
            if (!result.Success)
            {
                productOrder = previous;
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar a ordem dos produtos.");
                return;
            }

            MenuLink.NotifyUpdated("Ordem dos produtos salva.");
        }
        finally
        {
            isSavingProductOrder = false;
        }
    }

    private async Task UploadLogoAsync(IBrowserFile? file)
    {
        if (file is null)
        {
            return;
        }

        isUploadingLogo = true;
        try
        {
            // The logo read is capped at 2 MB, half the cover and banner limit; a larger file
            // makes OpenReadStream throw.
            await using var stream = file.OpenReadStream(2 * 1024 * 1024);
            var result = await ConfigService.UpdateCompanyLogoAsync(stream, file.Name, file.ContentType);
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar a logo.");
                return;
            }

            // Without data in the response the old logoUrl stays shown even though the upload
            // succeeded.
            if (result.Data is not null)
            {
                logoUrl = result.Data.LogoUrl;
            }

            // Cached company data in the print service is invalidated only after a successful logo
            // upload.
            PrintService.InvalidateCompanyData();
            MenuLink.NotifyUpdated("Logo atualizada.");
        }
        finally
        {
            isUploadingLogo = false;
        }
    }

    /// <summary>
    /// The picker's current value is saved as its hex string.
    /// </summary>
    private Task OnColorChange(ColorPickerEventArgs args) => SaveColorAsync(args.CurrentValue.Hex);

    private async Task SaveColorAsync(string color)
    {
        // Picking the color already shown, in any letter case, makes no request.
        if (string.Equals(color, primaryColor, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // The new color is shown at once; on failure the previous one is restored, and on success
        // a non-blank server color replaces it.
        var previous = primaryColor;
        primaryColor = color;
        isSavingColor = true;

        try
        {
            var result = await ConfigService.UpdateCompanyColorAsync(color);
            if (!result.Success)
            {
                primaryColor = previous;
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar a cor.");
                return;
            }

            if (result.Data is not null && !string.IsNullOrWhiteSpace(result.Data.PrimaryColor))
            {
                primaryColor = result.Data.PrimaryColor;
            }

            MenuLink.NotifyUpdated("Cor do cardápio salva.");
        }
        finally
        {
            isSavingColor = false;
        }
    }

    // ── Banners ──────────────────────────────────────────────────────────────

    private async Task LoadBannersAsync()
    {
        // The spinner shows while this runs; the page index is not changed here, only read.
        isLoadingBanners = true;
        var result = await ConfigService.GetBannersAsync(bannerPageIndex, BannerPageSize);
        // A null result or item list gives an empty page, which renders the "no banner" message.
        banners = result?.Items is null ? [] : [.. result.Items];
        // A null result or a page count of 0 gives 1, so the pager never reports zero pages.
        bannerTotalPages = result?.TotalPages > 0 ? result.TotalPages : 1;
        isLoadingBanners = false;
    }

    private async Task OpenBannerModal(BannerResponse? banner = null)
    {
        // A second call while products are loading returns without opening or resetting anything.
        if (openingBanner)
        {
            return;
        }

        openingBanner = true;

        try
        {
            // Os produtos do dropdown ignoram a página atual do grid; carrega uma vez.
            if (bannerProducts.Count == 0)
            {
                // Only active products are kept, sorted by Name; if none come back the cache stays
                // empty and the next opening loads again.
                var all = await ProductService.ListAllAsync();
                bannerProducts = [.. (all ?? [])
                    .Where(p => p.Active)
                    .OrderBy(p => p.Name)];
            }
        }
        finally
        {
            openingBanner = false;
        }

        // Any file from a previous opening is dropped, so each opening starts with no pending
        // image.
        bannerFile = null;

        if (banner is null)
        {
            isEditingBanner = false;
            editingBannerId = null;
            bannerTitle = string.Empty;
            bannerSubtitle = null;
            // A new banner's order defaults to the count on the current page plus one: a page
            // showing 4 banners suggests 5.
            bannerOrder = banners.Count + 1;
            bannerStartDate = DateTime.Today;
            bannerEndDate = null;
            bannerActive = true;
            bannerImageUrl = null;
            bannerShowCaption = true;
            bannerLinkedProductId = null;
        }
        else
        {
            isEditingBanner = true;
            editingBannerId = banner.Id;
            bannerTitle = banner.Title ?? string.Empty;
            bannerSubtitle = banner.Subtitle;
            bannerOrder = banner.Order;
            // DateOnly values become midnight DateTime values for the pickers; SaveBannerAsync
            // converts them back with DateOnly.FromDateTime, dropping the time.
            bannerStartDate = banner.StartDate.ToDateTime(TimeOnly.MinValue);
            bannerEndDate = banner.EndDate?.ToDateTime(TimeOnly.MinValue);
            bannerActive = banner.Active;
            bannerImageUrl = banner.ImageUrl;
            bannerShowCaption = banner.ShowCaption;
            bannerLinkedProductId = banner.LinkedProductId;
        }

        showBannerModal = true;
    }

    private void CloseBannerModal()
    {
        // isEditingBanner is left as it is, which SaveBannerAsync relies on to pick its success
        // message after closing.
        showBannerModal = false;
        bannerFile = null;
    }

    private async Task SaveBannerAsync()
    {
        // A repeated click during a save returns; then the title is checked, then a file is
        // required, but only for a new banner.
        if (isSavingBanner)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(bannerTitle))
        {
            Toast.Warning("Informe um título para o banner.");
            return;
        }

        if (!isEditingBanner && bannerFile is null)
        {
            Toast.Warning("Selecione uma imagem para o banner.");
            return;
        }

        isSavingBanner = true;

        ApiResult<BannerResponse> result;
        try
        {
            // Update path: the image is optional, and the stream is opened only when a new file
            // was picked and disposed after the request finishes.
            if (isEditingBanner && editingBannerId is not null)
            {
                Stream? imageStream = null;
                try
                {
                    if (bannerFile is not null)
                    {
                        imageStream = bannerFile.OpenReadStream(4 * 1024 * 1024);
                    }

                    var request = new UpdateBannerRequest
                    {
                        Title = bannerTitle,
                        Subtitle = bannerSubtitle,
                        Order = bannerOrder,
                        Active = bannerActive,
                        ImageStream = imageStream,
                        FileName = bannerFile?.Name,
                        ContentType = bannerFile?.ContentType,
                        StartDate = DateOnly.FromDateTime(bannerStartDate),
                        EndDate = bannerEndDate is { } end ? DateOnly.FromDateTime(end) : null,
                        ShowCaption = bannerShowCaption,
                        LinkedProductId = bannerLinkedProductId
                    };
                    result = await ConfigService.UpdateBannerAsync(editingBannerId.Value, request);
                }
                finally
                {
                    imageStream?.Dispose();
                }
            }
            else
            {
                // Create path: the earlier check guarantees bannerFile is set here, and await
                // using disposes the stream after CreateBannerAsync returns.
                await using var imageStream = bannerFile!.OpenReadStream(4 * 1024 * 1024);
                var request = new CreateBannerRequest
                {
                    Title = bannerTitle,
                    Subtitle = bannerSubtitle,
                    Order = bannerOrder,
                    ImageStream = imageStream,
                    FileName = bannerFile.Name,
                    ContentType = bannerFile.ContentType,
                    StartDate = DateOnly.FromDateTime(bannerStartDate),
                    EndDate = bannerEndDate is { } end ? DateOnly.FromDateTime(end) : null,
                    ShowCaption = bannerShowCaption,
                    LinkedProductId = bannerLinkedProductId
                };
                result = await ConfigService.CreateBannerAsync(request);
            }
        }
        finally
        {
            // Reset on every path, so a call above that throws does not leave the button disabled
            // on "Salvando...".
            isSavingBanner = false;
        }

        // result is set on both paths; if either service call threw, the exception leaves the
        // method before this point.
        if (!result.Success)
        {
            Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o banner.");
            return;
        }

        // On success the dialog closes, the change is announced and the current page is reloaded
        // to show the saved banner.
        CloseBannerModal();
        MenuLink.NotifyUpdated(isEditingBanner ? "Banner atualizado." : "Banner criado.");
        await LoadBannersAsync();
    }

    private async Task DeleteBannerAsync(BannerResponse banner)
    {
        // The banner's title is quoted in the confirmation, and cancelling sends nothing.
        if (!await Toast.ConfirmAsync($"Remover o banner \"{banner.Title}\"?"))
        {
            return;
        }

        var result = await ConfigService.DeleteBannerAsync(banner.Id);
        if (!result.Success)
        {
            Toast.Error(result.ErrorMessage ?? "Não foi possível excluir o banner.");
            return;
        }

        // If the delete emptied a page past the first, the previous page is loaded instead:
        // deleting the only banner on page 3 reloads, finds it empty, then loads page 2.
        await LoadBannersAsync();
        if (banners.Count == 0 && bannerPageIndex > 1)
        {
            bannerPageIndex--;
            await LoadBannersAsync();
        }

        // The notification comes after the reloads, so it follows the refreshed list.
        MenuLink.NotifyUpdated("Banner excluído.");
    }

    private async Task GoToBannerPage(int page)
    {
        // Pages outside 1..bannerTotalPages or equal to the current page are ignored without a
        // reload.
        if (page < 1 || page > bannerTotalPages || page == bannerPageIndex)
        {
            return;
        }

        bannerPageIndex = page;
        await LoadBannersAsync();
    }

    /// <summary>
    /// Both dates use the dd/MM/yyyy pattern, and a missing end date is shown as "indefinido".
    /// </summary>
    private static string FormatDateRange(DateOnly start, DateOnly? end) =>
        $"De {start:dd/MM/yyyy} até {(end?.ToString("dd/MM/yyyy") ?? "indefinido")}";

    /// <inheritdoc />
    public void Dispose()
    {
        // The flag makes a pending debounced category save skip its UI step, and the .NET
        // reference given to the script is released.
        disposed = true;
        selfRef?.Dispose();
    }
}
