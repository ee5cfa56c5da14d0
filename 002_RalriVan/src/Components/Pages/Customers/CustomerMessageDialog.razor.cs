/*
 * Renders a modal dialog where the user writes a WhatsApp message to one customer and can attach a
 * coupon. A caller passes the customer and segment to OpenAsync. OpenAsync seeds a greeting,
 * clears any earlier coupon choice and loads the coupon options once before it shows the dialog.
 * The hand-built render tree binds the text and coupon fields back to private state. SendAsync
 * builds the final message with a menu or coupon link and hands a WhatsApp URL to the device
 * launcher.
 */
using System.Linq.Expressions;
using RalriVan.Services.Coupon.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Coupon;
using RalriVan.Shared.Models.Customer;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.Customers;

public class CustomerMessageDialog : ComponentBase
{
    /// <summary>
    /// Bound to the dialog's Visible parameter. The close icon, Cancel and a successful send all
    /// set it to false.
    /// </summary>
    private bool visible;
    private CustomerListItemResponse? customer;
    private string text = string.Empty;
    /// <summary>
    /// Holds the code of the chosen coupon. It is null when no coupon is picked or after the
    /// dropdown's clear button is used.
    /// </summary>
    private string? couponCode;
    private List<CouponOption> coupons = new();
    /// <summary>
    /// Guards OpenAsync so the coupon list is fetched once for each component instance rather than
    /// on every open.
    /// </summary>
    private bool couponsLoaded;

    private static readonly Dictionary<string, object> textAreaAttributes = new() { ["rows"] = "5" };
    /// <summary>
    /// Only the first page of this size is requested, so active coupons beyond it never reach the
    /// list.
    /// </summary>
    private const int CouponPageSize = 100;

    /// <summary>
    /// Each sequence number is a fixed literal so the renderer can match frames between one render
    /// and the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "min(480px, 96vw)");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Header", customer?.Name ?? "Mensagem");
        builder.AddComponentParameter(5, "Visible", visible);
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => visible = value));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(8);
            dialog.AddComponentParameter(9, "Content", (RenderFragment)BuildContent);
            dialog.AddComponentParameter(35, "FooterTemplate", (RenderFragment)BuildFooter);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder content)
    {
        content.OpenElement(10, "div");
        content.AddAttribute(11, "class", "cg-form");

        content.OpenElement(12, "div");
        content.AddAttribute(13, "class", "cg-field");
        content.AddMarkupContent(14, "<label>Mensagem</label>");
        content.OpenComponent<SfTextBox>(15);
        content.AddComponentParameter(16, "Multiline", true);
        content.AddComponentParameter(17, "HtmlAttributes", textAreaAttributes);
        content.AddComponentParameter(18, "Value", text);
        content.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => text = value));
        content.AddComponentParameter(20, "ValueExpression", (Expression<Func<string>>)(() => text));
        content.CloseComponent();
        content.CloseElement();

        // The coupon field is left out when no coupon is valid today, and the message can still be
        // sent without one.
        if (coupons.Count > 0)
        {
            content.OpenElement(21, "div");
            content.AddAttribute(22, "class", "cg-field");
            content.AddMarkupContent(23, "<label>Cupom</label>");
            content.OpenComponent<SfDropDownList<string, CouponOption>>(24);
            content.AddComponentParameter(25, "DataSource", coupons);
            content.AddComponentParameter(26, "Placeholder", "Sem cupom");
            content.AddComponentParameter(27, "ShowClearButton", true);
            content.AddComponentParameter(28, "Value", couponCode);
            content.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => couponCode = value));
            content.AddComponentParameter(30, "ValueExpression", (Expression<Func<string>>)(() => couponCode!));
            content.AddComponentParameter(31, "ChildContent", (RenderFragment)(fields =>
            {
                fields.OpenComponent<DropDownListFieldSettings>(32);
                fields.AddComponentParameter(33, "Text", "Text");
                fields.AddComponentParameter(34, "Value", "Code");
                fields.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();
        }

        content.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder footer)
    {
        footer.OpenComponent<SfButton>(36);
        footer.AddComponentParameter(37, "CssClass", "e-flat");
        footer.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { visible = false; }));
        footer.AddComponentParameter(39, "ChildContent", (RenderFragment)(label => label.AddContent(40, "Cancelar")));
        footer.CloseComponent();

        footer.AddMarkupContent(41, " ");

        footer.OpenComponent<SfButton>(42);
        footer.AddComponentParameter(43, "CssClass", "e-primary");
        footer.AddComponentParameter(44, "IconCss", "e-icons e-send");
        footer.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
        // Evaluated again on every render. Typing updates text through ValueChanged, whose
        // callback re-renders this component, so the button becomes enabled once the text has any
        // non-blank content.
        footer.AddComponentParameter(46, "Disabled", string.IsNullOrWhiteSpace(text));
        footer.AddComponentParameter(47, "ChildContent", (RenderFragment)(label => label.AddContent(48, "Enviar no WhatsApp")));
        footer.CloseComponent();
    }

    /// <summary>
    /// The coupon load is awaited before visible is set, so the dialog opens with its coupon list
    /// already filled. StateHasChanged is called because this method runs from outside the
    /// component's own event callbacks.
    /// </summary>
    public async Task OpenAsync(CustomerListItemResponse target, CustomerSegment? segment)
    {
        customer = target;
        text = CustomerMessages.Greeting(segment, target.Name);
        couponCode = null;
        if (!couponsLoaded)
        {
            await LoadCouponsAsync();
        }

        visible = true;
        StateHasChanged();
    }

    private async Task LoadCouponsAsync()
    {
        var today = DateOnly.FromDateTime(StoreRules.BrazilNow());
        var result = await CouponService.SearchAsync(new CouponFilterRequest(1, CouponPageSize, null, true));
        // Keeps only coupons whose date range includes today in Brazil time. Each option shows the
        // code and its description, and the description is also kept on its own for the composed
        // message.
        coupons = (result?.Items ?? new List<CouponResponse>())
            .Where(c => CouponRules.IsWithinDates(c.StartDate, c.EndDate, today))
            .Select(c =>
            {
                var description = CouponRules.Describe(c.Kind, c.Value);
                return new CouponOption(c.Code, $"{c.Code} · {description}", description);
            })
            .ToList();
        // Marked as loaded only when the search returned a result, so a null result lets the next
        // OpenAsync try again.
        couponsLoaded = result is not null;
    }

    /// <summary>
    /// Text supplies the dropdown label and Code supplies its value, matching the field settings in
    /// BuildContent.
    /// </summary>
    public sealed record CouponOption(string Code, string Text, string Description);

    private async Task SendAsync()
    {
        // Repeats the blank-text check instead of relying on the button's Disabled state.
        if (customer is null || string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        // A null or cleared couponCode matches no option, so selected stays null.
        var selected = coupons.FirstOrDefault(c => c.Code == couponCode);
        var menuUrl = MenuLink.Url;
        // Without a coupon, the plain menu URL is used, and that URL may itself be null. When both
        // a coupon and a menu URL are present, the coupon-specific link is built from them.
        var link = selected is null || menuUrl is null ? menuUrl : CouponRules.LinkFor(menuUrl, selected.Code);
        var composed = CustomerMessages.Compose(text, link, selected?.Code, selected?.Description);

        var url = OrderTrackingLinks.WhatsApp(customer.Phone, composed);
        // A null URL means the customer's phone could not be turned into a WhatsApp link. The
        // dialog stays open so the user can cancel.
        if (url is null)
        {
            Toast.Error("Telefone do cliente inválido para WhatsApp.");
            return;
        }

        try
        {
            await Launcher.Default.OpenAsync(new Uri(url));
            // The dialog closes only after the launcher call returns without throwing. On failure
            // it stays open and the error text is shown in a toast.
            visible = false;
        }
        catch (Exception ex)
        {
            Toast.Error("Não foi possível abrir o WhatsApp. " + ErrorText.Of(ex));
        }
    }

    [Microsoft.AspNetCore.Components.Inject] private IToastService Toast { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Inject] private IMenuLinkService MenuLink { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Inject] private ICouponService CouponService { get; set; } = null!;
}
