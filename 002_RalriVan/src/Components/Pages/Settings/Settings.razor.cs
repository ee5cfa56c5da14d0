/*
 * Builds, in code rather than markup, a settings page with four tabs (Loja, Funcionamento,
 * Entregas, Operação) for the company record, its opening hours and its delivery options. On
 * initialization it loads the company and the city list in parallel, maps the company into an
 * editable form, two formatted text fields, a payment-method set and an hours form, and records
 * string signatures of that state as baselines. Each render compares the current signatures with
 * the baselines to decide whether the save bar shows. Saving sends the hours first and then the
 * company data, maps each successful response back in and makes it the new baseline. Discard
 * re-maps the last stored company snapshot.
 */
using System.Linq.Expressions;
using RalriVan.Components.Pages.Stock;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.City.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Printing;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.City;
using RalriVan.Shared.Models.Company;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;

namespace RalriVan.Components.Pages.Settings;

[Route("/setting")]
public partial class Settings : ComponentBase
{
    /// <summary>
    /// Read from the "aba" query-string value and handed to PageTabs as its Initial parameter on
    /// each render.
    /// </summary>
    [SupplyParameterFromQuery(Name = "aba")]
    public string? Aba { get; set; }

    /// <summary>
    /// Starts true so the skeleton renders and both dirty checks report false. It is cleared only
    /// after both loads finish, so if the role check fails the page stays on the skeleton.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// Last company state received from the server. Discard restores from it, SaveHoursAsync merges
    /// new shifts into it, and SaveCompanyAsync reads PrimaryColor from it.
    /// </summary>
    private CompanyResponse? companySnapshot;
    /// <summary>
    /// Set around the update call; it drives the SaveBar Busy flag together with isSavingHours.
    /// </summary>
    private bool isSavingCompany;
    private bool isSavingHours;

    // Shared Company edit form (single source of truth for the Loja tab).
    private CompanyForm companyForm = new();
    /// <summary>
    /// Formatted text bound to the phone masked box. companyForm.Phone is only overwritten with its
    /// digits when the company is saved.
    /// </summary>
    private string phoneMasked = string.Empty;
    /// <summary>
    /// Formatted text bound to the CNPJ masked box; it is copied to companyForm.CGC as digits only,
    /// at save time.
    /// </summary>
    private string cgcMasked = string.Empty;

    // Funcionamento · horários por dia e turnos.
    private OpeningHoursEditor.OpeningHoursForm hoursForm = OpeningHoursEditor.OpeningHoursForm.From(Array.Empty<OpeningShiftResponse>());

    // Formas de pagamento aceitas na entrega/retirada (multiselect via chips).
    private readonly PaymentMethod[] deliveryMethodOptions = new[] { PaymentMethod.Pix, PaymentMethod.CreditCard, PaymentMethod.Cash };
    /// <summary>
    /// Readonly, so MapCompanyToForm clears and refills this one instance rather than replacing it.
    /// </summary>
    private readonly HashSet<PaymentMethod> selectedDeliveryMethods = new();

    /// <summary>
    /// Baseline produced by CompanySignature at the last load or save; CompanyDirty compares
    /// against it.
    /// </summary>
    private string savedCompany = string.Empty;
    /// <summary>
    /// Baseline JSON of the hours form, taken at the last load or successful hours save.
    /// </summary>
    private string savedHours = string.Empty;

    /// <summary>
    /// Keys are server field names matched case-insensitively, so an error keyed "cgc" is still
    /// found under "CGC".
    /// </summary>
    private Dictionary<string, string> companyFieldErrors = new(StringComparer.OrdinalIgnoreCase);

    // Dropdown de cidade.
    private List<CityResponse> cities = new();

    /// <summary>
    /// Used after successful saves to publish a notification message.
    /// </summary>
    [Inject] private IMenuLinkService MenuLink { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IPrintService PrintService { get; set; } = null!;
    [Inject] private ICityService CityService { get; set; } = null!;
    /// <summary>
    /// Serves both the company load and the company and opening-hours updates.
    /// </summary>
    [Inject] private ICompanyService ConfigService { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;

    /// <summary>
    /// Maps server field names to Portuguese labels, case-insensitively; GetFieldLabel falls back
    /// to the raw name for any key not listed.
    /// </summary>
    private static readonly Dictionary<string, string> companyFieldLabelMap =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Name"] = "Razão social",
            ["TradeName"] = "Nome fantasia",
            ["CGC"] = "CNPJ",
            ["Phone"] = "Telefone",
            ["Email"] = "E-mail",
            ["Instagram"] = "Instagram",
            ["Facebook"] = "Facebook",
        };

    /// <summary>
    /// Mutable copy of the company fields that the inputs bind to. MapCompanyToForm replaces the
    /// whole instance, and the binding lambdas read the companyForm field at call time, so they
    /// follow the new instance.
    /// </summary>
    private sealed class CompanyForm
    {
        public string Name { get; set; } = string.Empty;
        public string TradeName { get; set; } = string.Empty;
        public string CGC { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Instagram { get; set; } = string.Empty;
        public string Facebook { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string AddressNumber { get; set; } = string.Empty;
        public string AddressDistrict { get; set; } = string.Empty;
        public string AddressComplement { get; set; } = string.Empty;
        public string ZipCode { get; set; } = string.Empty;
        public Guid? CityId { get; set; }
        public decimal DeliveryFee { get; set; }
        public decimal MinimumOrderValue { get; set; }
        public int EstimatedDeliveryTimeMinutes { get; set; }
        /// <summary>
        /// Defaults to true only for a form that was never mapped from a company.
        /// </summary>
        public bool IsDeliveryEnabled { get; set; } = true;
        public bool UseFreeDeliveryAboveMinimum { get; set; }
        public decimal FreeDeliveryMinimumValue { get; set; }
        /// <summary>
        /// Null means no methods selected; SaveCompanyAsync sends null rather than an empty list.
        /// </summary>
        public List<PaymentMethod>? PayOnDeliveryMethods { get; set; }
    }

    #region Rendering

    /// <summary>
    /// Added as a valueless attribute to every element and hand-written markup snippet this
    /// component emits, so that stylesheet rules keyed on that attribute also match content
    /// produced here.
    /// </summary>
    private const string ScopeId = "b-0l2ugirk0m";

    /// <summary>
    /// Wraps the whole page in PageShell and passes RenderPageContent as its child content, so the
    /// content is rebuilt each time the shell renders it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageShell>(0);
        builder.AddComponentParameter(1, "Title", "Configurações");
        builder.AddComponentParameter(2, "ShowBack", false);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderPageContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// While loading only the skeleton renders; afterwards come the tabs and a save bar that shows
    /// when either baseline differs.
    /// </summary>
    private void RenderPageContent(RenderTreeBuilder b)
    {
        if (isLoading)
        {
            b.OpenRegion(0);
            RenderSkeleton(b);
            b.CloseRegion();
            return;
        }

        b.OpenComponent<PageTabs>(1);
        b.AddComponentParameter(2, "Initial", Aba);
        b.AddAttribute(3, "ChildContent", (RenderFragment)RenderTabs);
        b.CloseComponent();

        b.OpenComponent<SaveBar>(4);
        // For example, editing the trade name changes CompanySignature, so CompanyDirty turns true
        // and the bar appears. Typing the old value back makes the strings equal again and hides
        // it.
        b.AddComponentParameter(5, "Visible", CompanyDirty || HoursDirty);
        b.AddComponentParameter(6, "Busy", isSavingCompany || isSavingHours);
        // Both callbacks are created with this page as receiver, so Blazor re-renders the page
        // after each handler completes.
        b.AddComponentParameter(7, "OnSave", EventCallback.Factory.Create(this, new Func<Task>(SaveAllAsync)));
        b.AddComponentParameter(8, "OnDiscard", EventCallback.Factory.Create(this, new Action(Discard)));
        b.CloseComponent();
    }

    /// <summary>
    /// Placeholder layout of a title bar and eight label/input pairs, built from fixed markup
    /// strings.
    /// </summary>
    private static void RenderSkeleton(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "sk-card");
        b.AddAttribute(2, ScopeId);
        b.AddMarkupContent(3, $"<div class=\"sk-line sk-title\" {ScopeId}></div>");
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "sk-grid");
        b.AddAttribute(6, ScopeId);
        for (var i = 0; i < 8; i++)
        {
            // Every iteration reuses sequence 7; the eight snippets differ only by position.
            b.AddMarkupContent(7,
                $"<div class=\"sk-field\" {ScopeId}><div class=\"sk-line sk-label\" {ScopeId}></div>" +
                $"<div class=\"sk-line sk-input\" {ScopeId}></div></div>");
        }
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Each tab goes into its own region through RenderTab, so the sequence numbers inside one tab
    /// cannot clash with those in another.
    /// </summary>
    private void RenderTabs(RenderTreeBuilder b)
    {
        RenderTab(b, 0, "Loja", RenderStoreTab);
        RenderTab(b, 1, "Funcionamento", RenderHoursTab);
        RenderTab(b, 2, "Entregas", RenderDeliveryTab);
        RenderTab(b, 3, "Operação", RenderOperationTab);
    }

    /// <summary>
    /// Opens a region at seq, which lets the body restart its sequence numbers at 0. The same
    /// pattern is used by RenderSection and the field helpers.
    /// </summary>
    private static void RenderTab(RenderTreeBuilder b, int seq, string title, RenderFragment content)
    {
        b.OpenRegion(seq);
        b.OpenComponent<PageTab>(0);
        b.AddComponentParameter(1, "Title", title);
        b.AddAttribute(2, "ChildContent", content);
        b.CloseComponent();
        b.CloseRegion();
    }

    private static void RenderSection(RenderTreeBuilder b, int seq, string title, RenderFragment content)
    {
        b.OpenRegion(seq);
        b.OpenComponent<SectionPanel>(0);
        b.AddComponentParameter(1, "Title", title);
        b.AddAttribute(2, "ChildContent", content);
        b.CloseComponent();
        b.CloseRegion();
    }

    private void RenderStoreTab(RenderTreeBuilder b)
    {
        RenderSection(b, 0, "Identidade e contato", RenderIdentityFields);
        RenderSection(b, 1, "Endereço", RenderAddressFields);
    }

    /// <summary>
    /// CNPJ and phone bind to the masked strings, not to companyForm, and pass the error keys "CGC"
    /// and "Phone" so that server field errors appear under them.
    /// </summary>
    private void RenderIdentityFields(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "form-grid two-cols");
        b.AddAttribute(2, ScopeId);
        RenderTextField(b, 3, "Razão social", null, companyForm.Name, v => companyForm.Name = v, () => companyForm.Name);
        RenderTextField(b, 4, "Nome fantasia", "Nome exibido ao público", companyForm.TradeName, v => companyForm.TradeName = v, () => companyForm.TradeName);
        RenderMaskedField(b, 5, "CNPJ", "00.000.000/0000-00", "CGC", cgcMasked, v => cgcMasked = v, () => cgcMasked);
        RenderMaskedField(b, 6, "Telefone", "(00) 00000-0000", "Phone", phoneMasked, v => phoneMasked = v, () => phoneMasked);
        RenderTextField(b, 7, "E-mail", "contato@seunegocio.com", companyForm.Email, v => companyForm.Email = v, () => companyForm.Email);
        RenderTextField(b, 8, "Instagram", "@minhaloja", companyForm.Instagram, v => companyForm.Instagram = v, () => companyForm.Instagram);
        RenderTextField(b, 9, "Facebook", "/minhaloja", companyForm.Facebook, v => companyForm.Facebook = v, () => companyForm.Facebook);
        b.CloseElement();
    }

    private void RenderAddressFields(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "form-grid two-cols");
        b.AddAttribute(2, ScopeId);
        RenderTextField(b, 3, "Rua", null, companyForm.Address, v => companyForm.Address = v, () => companyForm.Address);
        RenderTextField(b, 4, "Número", null, companyForm.AddressNumber, v => companyForm.AddressNumber = v, () => companyForm.AddressNumber);
        RenderTextField(b, 5, "Bairro", null, companyForm.AddressDistrict, v => companyForm.AddressDistrict = v, () => companyForm.AddressDistrict);
        RenderTextField(b, 6, "Complemento", null, companyForm.AddressComplement, v => companyForm.AddressComplement = v, () => companyForm.AddressComplement);
        // Passes a null error key, so the CEP box gets no error class or message, and its value is
        // written straight into companyForm.ZipCode.
        RenderMaskedField(b, 7, "CEP", "00000-000", null, companyForm.ZipCode, v => companyForm.ZipCode = v, () => companyForm.ZipCode);
        RenderCityField(b, 8);
        b.CloseElement();
    }

    /// <summary>
    /// OpenField uses sequences 0–3 and leaves its div open, so this method starts at 4 and closes
    /// that div after the dropdown.
    /// </summary>
    private void RenderCityField(RenderTreeBuilder b, int seq)
    {
        b.OpenRegion(seq);
        OpenField(b, "Cidade");
        b.OpenComponent<SfDropDownList<Guid, CityResponse>>(4);
        b.AddComponentParameter(5, "DataSource", cities);
        // The dropdown works on a non-null Guid through CityIdValue; Guid.Empty stands for no
        // city.
        b.AddComponentParameter(6, "Value", CityIdValue);
        b.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<Guid>(this, v => CityIdValue = v));
        b.AddComponentParameter(8, "ValueExpression", (Expression<Func<Guid>>)(() => CityIdValue));
        // Tells the dropdown to show each CityResponse's Name property and to use its Id property
        // as the value.
        b.AddAttribute(9, "ChildContent", (RenderFragment)(fields =>
        {
            fields.OpenComponent<DropDownListFieldSettings>(0);
            fields.AddComponentParameter(1, "Text", "Name");
            fields.AddComponentParameter(2, "Value", "Id");
            fields.CloseComponent();
        }));
        b.CloseComponent();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// HoursDirty reads hoursForm, so the editor's OnChange triggers a re-render of this page to
    /// re-check the save bar after each edit.
    /// </summary>
    private void RenderHoursTab(RenderTreeBuilder b)
    {
        RenderSection(b, 0, "Horários", editor =>
        {
            editor.OpenComponent<OpeningHoursEditor>(0);
            editor.AddComponentParameter(1, "Form", hoursForm);
            editor.AddComponentParameter(2, "OnChange", EventCallback.Factory.Create(this, new Action(StateHasChanged)));
            editor.CloseComponent();
        });
    }

    private void RenderDeliveryTab(RenderTreeBuilder b)
    {
        RenderSection(b, 0, "Entregas", RenderDeliveryFields);
        RenderSection(b, 1, "Pagamento na entrega ou retirada", RenderPaymentMethods);
    }

    /// <summary>
    /// Renders the delivery toggle, fee, minimum order and time inputs, then the free-delivery
    /// toggle and its threshold.
    /// </summary>
    private void RenderDeliveryFields(RenderTreeBuilder b)
    {
        RenderSwitchRow(b, 0, "Entregas ativas", companyForm.IsDeliveryEnabled, v => companyForm.IsDeliveryEnabled = v, () => companyForm.IsDeliveryEnabled);

        b.OpenElement(1, "div");
        b.AddAttribute(2, "class", "form-grid three-cols");
        b.AddAttribute(3, ScopeId);
        // All numeric inputs use a minimum of zero; the two money fields use the "c2" format and
        // the minutes field uses none, with T inferred as int.
        RenderNumericField(b, 4, "Taxa de entrega", "c2", decimal.Zero, companyForm.DeliveryFee, v => companyForm.DeliveryFee = v, () => companyForm.DeliveryFee);
        RenderNumericField(b, 5, "Pedido mínimo", "c2", decimal.Zero, companyForm.MinimumOrderValue, v => companyForm.MinimumOrderValue = v, () => companyForm.MinimumOrderValue);
        RenderNumericField(b, 6, "Tempo estimado (min)", null, 0, companyForm.EstimatedDeliveryTimeMinutes, v => companyForm.EstimatedDeliveryTimeMinutes = v, () => companyForm.EstimatedDeliveryTimeMinutes);
        b.CloseElement();

        RenderSwitchRow(b, 7, "Frete grátis acima de um valor", companyForm.UseFreeDeliveryAboveMinimum, v => companyForm.UseFreeDeliveryAboveMinimum = v, () => companyForm.UseFreeDeliveryAboveMinimum);

        // The threshold input renders only while the toggle is on. Its value still stays in
        // companyForm, counts in the signature and is sent on save when hidden.
        if (companyForm.UseFreeDeliveryAboveMinimum)
        {
            b.OpenElement(8, "div");
            b.AddAttribute(9, "class", "form-grid three-cols");
            b.AddAttribute(10, ScopeId);
            RenderNumericField(b, 11, "Frete grátis a partir de", "c2", decimal.Zero, companyForm.FreeDeliveryMinimumValue, v => companyForm.FreeDeliveryMinimumValue = v, () => companyForm.FreeDeliveryMinimumValue);
            b.CloseElement();
        }
    }

    /// <summary>
    /// One chip button per option, in the order of deliveryMethodOptions. A chip gets the "active"
    /// class when its method is in selectedDeliveryMethods.
    /// </summary>
    private void RenderPaymentMethods(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "day-chip-row");
        b.AddAttribute(2, ScopeId);
        foreach (var method in deliveryMethodOptions)
        {
            b.OpenElement(3, "button");
            b.AddAttribute(4, "type", "button");
            b.AddAttribute(5, "class", "day-chip-item " + (selectedDeliveryMethods.Contains(method) ? "active" : ""));
            // Each foreach iteration has its own method variable, so each chip's lambda toggles
            // its own option.
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleDeliveryMethod(method)));
            b.AddAttribute(7, ScopeId);
            b.AddContent(8, PaymentMethodNames.Full(method));
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// StockSettings sits inside an "Estoque" section, while PrinterSettings is added directly
    /// after it without a section; neither receives parameters.
    /// </summary>
    private void RenderOperationTab(RenderTreeBuilder b)
    {
        RenderSection(b, 0, "Estoque", stock =>
        {
            stock.OpenComponent<StockSettings>(0);
            stock.CloseComponent();
        });
        b.OpenComponent<PrinterSettings>(1);
        b.CloseComponent();
    }

    /// <summary>
    /// Opens the field wrapper div and its label but does not close it; every caller must call
    /// CloseElement after adding its input. Sequences 0–3 are used here.
    /// </summary>
    private static void OpenField(RenderTreeBuilder b, string label)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "field");
        b.AddAttribute(2, ScopeId);
        b.AddMarkupContent(3, $"<span class=\"field-label\" {ScopeId}>{label}</span>");
    }

    private void RenderTextField(RenderTreeBuilder b, int seq, string label, string? placeholder, string value, Action<string> setter, Expression<Func<string>> expression)
    {
        b.OpenRegion(seq);
        OpenField(b, label);
        b.OpenComponent<SfTextBox>(4);
        // Placeholder is added only when given, so null leaves the textbox default.
        if (placeholder is not null) b.AddComponentParameter(5, "Placeholder", placeholder);
        b.AddComponentParameter(6, "Value", value);
        b.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
        b.AddComponentParameter(8, "ValueExpression", expression);
        b.CloseComponent();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// With a non-null errorKey, the input receives "input-error" as its CSS class when that key
    /// has an error, and the message is rendered below it in a small element. With null, neither is
    /// added.
    /// </summary>
    private void RenderMaskedField(RenderTreeBuilder b, int seq, string label, string mask, string? errorKey, string value, Action<string> setter, Expression<Func<string>> expression)
    {
        b.OpenRegion(seq);
        OpenField(b, label);
        b.OpenComponent<SfMaskedTextBox>(4);
        b.AddComponentParameter(5, "Mask", mask);
        if (errorKey is not null) b.AddComponentParameter(6, "CssClass", GetInputValidationClass(errorKey));
        b.AddComponentParameter(7, "Value", value);
        b.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
        b.AddComponentParameter(9, "ValueExpression", expression);
        b.CloseComponent();

        var error = errorKey is null ? null : GetFieldError(errorKey);
        if (error is not null)
        {
            b.OpenElement(10, "small");
            b.AddAttribute(11, "class", "field-error");
            b.AddAttribute(12, ScopeId);
            b.AddContent(13, error);
            b.CloseElement();
        }

        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Generic so the same helper serves the decimal money fields and the int minutes field; min
    /// and value share the same T.
    /// </summary>
    private void RenderNumericField<T>(RenderTreeBuilder b, int seq, string label, string? format, T min, T value, Action<T> setter, Expression<Func<T>> expression)
    {
        b.OpenRegion(seq);
        OpenField(b, label);
        b.OpenComponent<SfNumericTextBox<T>>(4);
        if (format is not null) b.AddComponentParameter(5, "Format", format);
        b.AddComponentParameter(6, "Min", min);
        b.AddComponentParameter(7, "Value", value);
        b.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<T>(this, setter));
        b.AddComponentParameter(9, "ValueExpression", expression);
        b.CloseComponent();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Label and SfSwitch on one row, bound through Checked, CheckedChanged and CheckedExpression.
    /// </summary>
    private void RenderSwitchRow(RenderTreeBuilder b, int seq, string label, bool value, Action<bool> setter, Expression<Func<bool>> expression)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "switch-row");
        b.AddAttribute(2, ScopeId);
        b.AddMarkupContent(3, $"<span class=\"field-label\" {ScopeId}>{label}</span>");
        b.OpenComponent<SfSwitch<bool>>(4);
        b.AddComponentParameter(5, "Checked", value);
        b.AddComponentParameter(6, "CheckedChanged", EventCallback.Factory.Create<bool>(this, setter));
        b.AddComponentParameter(7, "CheckedExpression", expression);
        b.CloseComponent();
        b.CloseElement();
        b.CloseRegion();
    }

    #endregion

    #region Computed / validation helpers

    // Drop-down de cidade acessado por Guid (null vira Guid.Empty).
    private Guid CityIdValue
    {
        // A null CityId reads as Guid.Empty for the dropdown.
        get => companyForm.CityId ?? Guid.Empty;
        // Selecting Guid.Empty stores null, so "no city" is kept as null and sent as null in the
        // update request.
        set => companyForm.CityId = value == Guid.Empty ? null : value;
    }

    /// <summary>
    /// Both dirty checks return false while loading, so the save bar cannot show before the
    /// baselines exist.
    /// </summary>
    private bool CompanyDirty => !isLoading && CompanySignature() != savedCompany;
    private bool HoursDirty => !isLoading && HoursSignature() != savedHours;

    /// <summary>
    /// Joins every edited company value with '|' into one comparable string. CNPJ and phone are
    /// reduced to digits, so differences only in mask punctuation don't count as changes. The
    /// method set is sorted first, so selecting Cash then Pix gives the same signature as Pix then
    /// Cash.
    /// </summary>
    private string CompanySignature() =>
        string.Join('|',
            companyForm.Name,
            companyForm.TradeName,
            StripNonDigits(cgcMasked),
            StripNonDigits(phoneMasked),
            companyForm.Email,
            companyForm.Instagram,
            companyForm.Facebook,
            companyForm.Address,
            companyForm.AddressNumber,
            companyForm.AddressDistrict,
            companyForm.AddressComplement,
            companyForm.ZipCode,
            companyForm.CityId,
            companyForm.DeliveryFee,
            companyForm.MinimumOrderValue,
            companyForm.EstimatedDeliveryTimeMinutes,
            companyForm.IsDeliveryEnabled,
            companyForm.UseFreeDeliveryAboveMinimum,
            companyForm.FreeDeliveryMinimumValue,
            string.Join(",", selectedDeliveryMethods.Order()));

    /// <summary>
    /// Serializes the request built from the hours form; two forms count as equal when their JSON
    /// text matches.
    /// </summary>
    private string HoursSignature() =>
        System.Text.Json.JsonSerializer.Serialize(hoursForm.ToRequest());

    /// <summary>
    /// Hours are saved first; if they were dirty and their save fails, the company save is not
    /// attempted. A company save then runs only if the company data still differs from its
    /// baseline.
    /// </summary>
    private async Task SaveAllAsync()
    {
        if (HoursDirty && !await SaveHoursAsync()) return;
        if (CompanyDirty) await SaveCompanyAsync();
    }

    /// <summary>
    /// With no snapshot (the load returned null), only the field errors are cleared.
    /// </summary>
    private void Discard()
    {
        companyFieldErrors.Clear();
        // Restores the company form and the hours from the last snapshot and clears field errors.
        if (companySnapshot is not null) MapCompanyToForm(companySnapshot);
    }

    #endregion

    #region Data loading + saving

    /// <summary>
    /// When the role check returns false, initialization stops here with isLoading still true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!await RoleAccess.EnsureAsync(AuthService, Navigation, Array.Empty<string>()))
            return;

        // Both loads run at the same time; they write to different fields (companySnapshot and the
        // form versus cities).
        await Task.WhenAll(
            LoadCompanyAsync(),
            LoadCitiesAsync());

        // Cleared only after both tasks finish, so the first full render already has the cities
        // and the mapped form.
        isLoading = false;
    }

    private async Task LoadCitiesAsync()
    {
        var result = await CityService.GetAllAsync(1, 100);
        // A null result or null Items leaves an empty list, so the dropdown gets no options rather
        // than a null source.
        cities = result?.Items?.ToList() ?? new List<CityResponse>();
    }

    private async Task LoadCompanyAsync()
    {
        // A null response is stored as the snapshot and leaves the default empty form in place.
        var data = await ConfigService.GetCompanyAsync();
        companySnapshot = data;
        if (data is not null) MapCompanyToForm(data);
    }

    /// <summary>
    /// Fills the form, the masked fields, the delivery methods and the hours from the company, and
    /// takes them as the saved baseline, so the save bar hides.
    /// </summary>
    private void MapCompanyToForm(CompanyResponse company)
    {
        // A new instance replaces the old form, so no value typed earlier survives a load, save or
        // discard.
        companyForm = new CompanyForm
        {
            Name = company.Name,
            TradeName = company.TradeName,
            CGC = company.CGC,
            Phone = company.Phone,
            Email = company.Email,
            Instagram = company.Instagram,
            Facebook = company.Facebook,
            Address = company.Address,
            AddressNumber = company.AddressNumber,
            AddressDistrict = company.AddressDistrict,
            AddressComplement = company.AddressComplement,
            ZipCode = company.ZipCode,
            CityId = company.City?.Id,
            DeliveryFee = company.DeliveryFee,
            MinimumOrderValue = company.MinimumOrderValue,
            EstimatedDeliveryTimeMinutes = company.EstimatedDeliveryTimeMinutes,
            IsDeliveryEnabled = company.IsDeliveryEnabled,
            UseFreeDeliveryAboveMinimum = company.UseFreeDeliveryAboveMinimum,
            FreeDeliveryMinimumValue = company.FreeDeliveryMinimumValue,
            PayOnDeliveryMethods = company.PayOnDeliveryMethods,
        };
        cgcMasked = FormatCGC(company.CGC);
        phoneMasked = FormatPhone(company.Phone);
        selectedDeliveryMethods.Clear();
        // A null method list from the server leaves no chip selected.
        selectedDeliveryMethods.UnionWith(company.PayOnDeliveryMethods ?? new List<PaymentMethod>());
        hoursForm = OpeningHoursEditor.OpeningHoursForm.From(company.OpeningShifts ?? new List<OpeningShiftResponse>());

        // The baselines must be taken last, after every field, the masked strings, the method set
        // and the hours have been set; otherwise the save bar would compare against a partial
        // state.
        savedCompany = CompanySignature();
        savedHours = HoursSignature();
    }

    /// <summary>
    /// Checks only that Name is filled in, copies the digits of the masked fields into the form,
    /// sends the update, and on success maps the server's copy back in as the new baseline.
    /// </summary>
    private async Task SaveCompanyAsync()
    {
        // Old errors are dropped before each attempt, so only errors from this attempt are shown.
        companyFieldErrors.Clear();
        if (string.IsNullOrWhiteSpace(companyForm.Name))
        {
            Toast.Warning("Informe a razão social.");
            companyFieldErrors["Name"] = "Informe a razão social.";
            return;
        }

        companyForm.Phone = StripNonDigits(phoneMasked);
        companyForm.CGC = StripNonDigits(cgcMasked);
        // An empty selection is sent as null rather than an empty list.
        companyForm.PayOnDeliveryMethods = selectedDeliveryMethods.Count > 0 ? selectedDeliveryMethods.ToList() : null;

        // Logo and Closed are sent as null. PrimaryColor is taken from the snapshot, or an empty
        // string when there is none.
        var request = new UpdateCompanyRequest(
            Logo: null,
            Name: companyForm.Name,
            TradeName: companyForm.TradeName,
            CGC: companyForm.CGC,
            Phone: companyForm.Phone,
            Email: companyForm.Email,
            Instagram: companyForm.Instagram,
            Facebook: companyForm.Facebook,
            Address: companyForm.Address,
            AddressNumber: companyForm.AddressNumber,
            AddressDistrict: companyForm.AddressDistrict,
            AddressComplement: companyForm.AddressComplement,
            ZipCode: companyForm.ZipCode,
            CityId: companyForm.CityId,
            DeliveryFee: companyForm.DeliveryFee,
            MinimumOrderValue: companyForm.MinimumOrderValue,
            EstimatedDeliveryTimeMinutes: companyForm.EstimatedDeliveryTimeMinutes,
            IsDeliveryEnabled: companyForm.IsDeliveryEnabled,
            UseFreeDeliveryAboveMinimum: companyForm.UseFreeDeliveryAboveMinimum,
            FreeDeliveryMinimumValue: companyForm.FreeDeliveryMinimumValue,
            PayOnDeliveryMethods: companyForm.PayOnDeliveryMethods,
            Closed: null,
            PrimaryColor: companySnapshot?.PrimaryColor ?? string.Empty);

        // The flag is set before the first await, so the render Blazor performs while the call is
        // pending shows the save bar as busy.
        isSavingCompany = true;
        var result = await ConfigService.UpdateCompanyAsync(request);
        isSavingCompany = false;

        // On failure the form keeps the user's input; the baseline is unchanged, so the save bar
        // stays visible.
        if (!result.Success)
        {
            Toast.Error(result.ErrorMessage ?? "Não foi possível salvar.");

            // Server field errors replace the dictionary, rebuilt with a case-insensitive comparer
            // so that lookups by the form's key names match.
            if (result.FieldErrors is { Count: > 0 })
                companyFieldErrors = new Dictionary<string, string>(result.FieldErrors, StringComparer.OrdinalIgnoreCase);
            return;
        }

        companyFieldErrors.Clear();
        // Called only after a successful company update.
        PrintService.InvalidateCompanyData();
        // When a successful response carries no data, the baselines are not reset, so the company
        // data still counts as dirty.
        if (result.Data is not null)
        {
            companySnapshot = result.Data;
            MapCompanyToForm(result.Data);
        }

        MenuLink.NotifyUpdated("Informações atualizadas.");
    }

    /// <summary>
    /// Returns false on failure so SaveAllAsync stops before the company save.
    /// </summary>
    private async Task<bool> SaveHoursAsync()
    {
        isSavingHours = true;
        var result = await ConfigService.UpdateOpeningHoursAsync(new UpdateOpeningHoursRequest(hoursForm.ToRequest()));
        isSavingHours = false;

        if (!result.Success)
        {
            Toast.Error(result.ErrorMessage ?? "Erro ao salvar o horário de funcionamento.");
            return false;
        }

        if (result.Data is not null)
        {
            // Only the shifts are merged into an existing snapshot through a record
            // with-expression, so a later Discard keeps the saved hours without altering other
            // company fields. With no snapshot, the response itself becomes the snapshot.
            companySnapshot = companySnapshot is null ? result.Data : companySnapshot with { OpeningShifts = result.Data.OpeningShifts };
            // Rebuilds the hours form from the server's shifts and re-takes only the hours
            // baseline; the company form and its baseline are untouched.
            hoursForm = OpeningHoursEditor.OpeningHoursForm.From(result.Data.OpeningShifts);
            savedHours = HoursSignature();
        }

        MenuLink.NotifyUpdated("Horários salvos.");
        return true;
    }

    /// <summary>
    /// Null means the field has no error; GetInputValidationClass and RenderMaskedField use this to
    /// decide what to render.
    /// </summary>
    private string? GetFieldError(string field) =>
        companyFieldErrors.TryGetValue(field, out var msg) ? msg : null;

    private string GetInputValidationClass(string field) =>
        GetFieldError(field) is null ? string.Empty : "input-error";

    /// <summary>
    /// For example "cgc" returns "CNPJ" through the case-insensitive map, while "ZipCode", which is
    /// not mapped, returns "ZipCode".
    /// </summary>
    private static string GetFieldLabel(string field) =>
        companyFieldLabelMap.TryGetValue(field, out var label) ? label : field;

    #endregion

    #region Mask helpers

    /// <summary>
    /// Keeps only characters for which char.IsDigit is true. For example "(11) 98765-4321" becomes
    /// "11987654321"; null or whitespace gives an empty string.
    /// </summary>
    private static string StripNonDigits(string? input)
    {
        if (string.IsNullOrWhiteSpace(input)) return string.Empty;
        return new string(input.Where(char.IsDigit).ToArray());
    }

    /// <summary>
    /// Formats partial input progressively and cuts it to 14 digits. For example "12345678901234"
    /// gives "12.345.678/9012-34", and seven digits "1234567" give "12.345.67".
    /// </summary>
    private static string FormatCGC(string? input)
    {
        var digits = StripNonDigits(input);
        if (digits.Length == 0) return string.Empty;
        if (digits.Length > 14) digits = digits[..14];

        return digits.Length switch
        {
            <= 2 => digits,
            <= 5 => digits[..2] + "." + digits[2..],
            <= 8 => $"{digits[..2]}.{digits[2..5]}.{digits[5..]}",
            <= 12 => $"{digits[..2]}.{digits[2..5]}.{digits[5..8]}/{digits[8..]}",
            _ => $"{digits[..2]}.{digits[2..5]}.{digits[5..8]}/{digits[8..12]}-{digits[12..]}"
        };
    }

    /// <summary>
    /// Cuts to 11 digits and formats by length: "1" gives "(1", "119876" gives "(11) 9876",
    /// "1198765432" gives "(11) 9876-5432", and "11987654321" gives "(11) 98765-4321", with five
    /// digits before the dash.
    /// </summary>
    private static string FormatPhone(string? input)
    {
        var digits = StripNonDigits(input);
        if (digits.Length == 0) return string.Empty;
        if (digits.Length > 11) digits = digits[..11];
        if (digits.Length <= 2) return "(" + digits;

        var ddd = digits[..2];
        if (digits.Length <= 6) return "(" + ddd + ") " + digits[2..];
        if (digits.Length <= 10) return $"({ddd}) {digits[2..6]}-{digits[6..]}";
        return $"({ddd}) {digits[2..7]}-{digits[7..]}";
    }

    /// <summary>
    /// HashSet.Add returns false when the method is already present, and then it is removed
    /// instead, so each click flips that chip's state.
    /// </summary>
    void ToggleDeliveryMethod(PaymentMethod method)
    {
        if (!selectedDeliveryMethods.Add(method))
        {
            selectedDeliveryMethods.Remove(method);
        }
        // The new set changes CompanySignature, so this re-render also updates the save bar.
        StateHasChanged();
    }

    #endregion
}
