/*
 * Renders the cardápio page. An access check runs first, and only when it passes does the page
 * show a header with a dropdown of actions for the online menu link, plus a strip of four tabs
 * that each host their own child component. Query string values pick the starting tab and are
 * passed on to the product and marketing tabs. Picking a dropdown item sends its id to either the
 * link service or a QR code dialog. That dialog's instance is captured during rendering and reused
 * when the QR action fires.
 */
namespace RalriVan.Components.Pages.MenuPanel;

using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.SplitButtons;

[Route("/cardapio")]
public class MenuPanel : ComponentBase
{
    /// <summary>
    /// Search text from the query string. When it is present it forces the Produtos tab open, and
    /// it is also passed to the product list as its Search parameter.
    /// </summary>
    [SupplyParameterFromQuery(Name = "busca")]
    public string? Busca { get; set; }

    /// <summary>
    /// Title of the starting tab, used only when busca is absent.
    /// </summary>
    [SupplyParameterFromQuery(Name = "aba")]
    public string? Aba { get; set; }

    /// <summary>
    /// Passed to the marketing tab, where it picks the starting inner tab.
    /// </summary>
    [SupplyParameterFromQuery(Name = "secao")]
    public string? Secao { get; set; }

    #region Dependency Injection
    [Inject] private ICompanyService CompanyService { get; set; } = default!;
    [Inject] private IMenuLinkService MenuLink { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;
    #endregion Dependency Injection

    /// <summary>
    /// These ids are used both by the dropdown items and by the switch in OnLinkActionAsync. Change
    /// them together, or a selection falls through to the branch that does nothing.
    /// </summary>
    private const string OpenAction = "open";
    private const string ShareAction = "share";
    private const string QrAction = "qr";
    private bool authorized;
    private QrCodeDialog qrDialog = default!;

    protected override async Task OnInitializedAsync()
    {
        // While this await is pending, authorized is still false, so any render that happens
        // before it finishes shows only the page title.
        authorized = await Utilities.RoleAccess.EnsureAsync(AuthService, Navigation);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(0, "Cardápio")));
        builder.CloseComponent();

        // Users who fail the check get nothing below, including the QR dialog.
        if (!authorized)
            return;

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pn-page");

        builder.OpenElement(4, "header");
        builder.AddAttribute(5, "class", "pn-head");
        builder.AddMarkupContent(6, "<h1>Cardápio</h1>");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "pn-head-actions");
        builder.OpenComponent<SfDropDownButton>(9);
        builder.AddComponentParameter(10, "CssClass", "e-outline pn-action");
        builder.AddComponentParameter(11, "IconCss", "e-icons e-send");
        builder.AddComponentParameter(12, "Content", "Cardápio online");
        builder.AddAttribute(13, "ChildContent", (RenderFragment)BuildLinkMenu);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<PageTabs>(14);
        // Example: ?busca=pizza&aba=Marketing opens Produtos, while ?aba=Marketing on its own
        // opens Marketing.
        builder.AddComponentParameter(15, "Initial", Busca == null ? Aba : "Produtos");
        builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildTabs);
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenComponent<QrCodeDialog>(17);
        // The reference is only assigned after this render completes, so qrDialog can be used only
        // from later events, such as a menu selection.
        builder.AddComponentReferenceCapture(18, value => qrDialog = (QrCodeDialog)value);
        builder.CloseComponent();
    }

    private void BuildLinkMenu(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DropDownButtonEvents>(0);
        // Item selections arrive here, and OnLinkActionAsync dispatches them by item id.
        builder.AddComponentParameter(1, "ItemSelected", EventCallback.Factory.Create<MenuEventArgs>(this, OnLinkActionAsync));
        builder.CloseComponent();

        builder.OpenComponent<DropDownMenuItems>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(items =>
        {
            AddMenuItem(items, OpenAction, "Ver cardápio", "e-icons e-export");
            AddMenuItem(items, ShareAction, "Compartilhar link", "e-icons e-send");
            AddMenuItem(items, QrAction, "QR Code", "e-icons e-image");
        }));
        builder.CloseComponent();
    }

    private static void AddMenuItem(RenderTreeBuilder builder, string id, string text, string iconCss)
    {
        builder.OpenComponent<DropDownMenuItem>(0);
        builder.AddComponentParameter(1, "Id", id);
        builder.AddComponentParameter(2, "Text", text);
        builder.AddComponentParameter(3, "IconCss", iconCss);
        builder.CloseComponent();
    }

    private void BuildTabs(RenderTreeBuilder builder)
    {
        AddTab(builder, "Produtos", content =>
        {
            content.OpenComponent<MenuPanelProducts>(0);
            content.AddComponentParameter(1, "Search", Busca);
            content.CloseComponent();
        });
        AddTab(builder, "Complementos", content =>
        {
            content.OpenComponent<MenuPanelOptions>(0);
            content.CloseComponent();
        });
        AddTab(builder, "Marketing", content =>
        {
            content.OpenComponent<MenuPanelMarketing>(0);
            content.AddComponentParameter(1, "Section", Secao);
            content.CloseComponent();
        });
        AddTab(builder, "Aparência", content =>
        {
            content.OpenComponent<MenuPanelAppearance>(0);
            content.CloseComponent();
        });
    }

    private static void AddTab(RenderTreeBuilder builder, string title, RenderFragment content)
    {
        builder.OpenComponent<PageTab>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Any unrecognised id completes at once without doing anything.
    /// </summary>
    private Task OnLinkActionAsync(MenuEventArgs args) => args.Item.Id switch
    {
        OpenAction => MenuLink.OpenAsync(),
        ShareAction => MenuLink.ShareAsync(),
        QrAction => ShowMenuQrAsync(),
        _ => Task.CompletedTask
    };

    private async Task ShowMenuQrAsync()
    {
        var company = await CompanyService.GetCompanyAsync();
        // Takes the first name that is not blank and trims it. Example: a TradeName of only spaces
        // and a Name of " Loja X " gives "Loja X". If both names are blank or company is null,
        // title is null.
        var title = new[] { company?.TradeName, company?.Name }
            .FirstOrDefault(n => !string.IsNullOrWhiteSpace(n))?.Trim();
        // A null title falls back to "Cardápio" with a null subtitle. Otherwise "Cardápio digital"
        // is passed as the subtitle, together with the link URL, a message for an unconfigured
        // address, and the logo.
        qrDialog.Show(title ?? "Cardápio", MenuLink.Url, "Endereço da loja não configurado.", title is null ? null : "Cardápio digital", company?.LogoUrl);
    }
}
