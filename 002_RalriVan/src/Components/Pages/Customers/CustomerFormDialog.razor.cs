/*
 * Shows a modal dialog for creating or editing a customer, building its form as a hand-written
 * render tree over Syncfusion controls. A parent opens it with OpenCreate or OpenEdit, which reset
 * the shared form fields and show the dialog, and each input is bound two-way to one of those
 * fields. The Save button runs SaveAsync, which checks the fields locally and warns with toasts,
 * then calls the customer service's create or update method depending on editingId. On success it
 * hides the dialog and raises Saved; on failure it keeps the server's field errors for the
 * FieldError components to show under each field.
 */
using System.Linq.Expressions;
using RalriVan.Components.Shared;
using RalriVan.Models;
using RalriVan.Shared.Models.Customer;
using RalriVan.Services.Customer.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.Customers;

public class CustomerFormDialog : ComponentBase
{
    /// <summary>
    /// Every element this component emits gets this attribute as a bare name, so the stylesheet's
    /// scoped selectors match the markup.
    /// </summary>
    private const string CssScope = "b-4649jbzbc1";

    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private ICustomerService CustomerService { get; set; } = null!;

    [Parameter]
    public EventCallback Saved { get; set; }

    private bool visible;
    /// <summary>
    /// Null means create mode; the header, whether the phone field is shown, the phone check and
    /// the choice between create and update all switch on it.
    /// </summary>
    private Guid? editingId;
    private string name = string.Empty;
    private string phone = string.Empty;
    private int? birthDay;
    private int? birthMonth;
    /// <summary>
    /// Errors from the last failed save, keyed by the names the FieldError components ask for
    /// ("Name", "Phone", "BirthDay"); null shows no errors.
    /// </summary>
    private Dictionary<string, string>? fieldErrors;
    /// <summary>
    /// Set for the length of a save call, both to skip repeated clicks in SaveAsync and to disable
    /// and relabel the save button.
    /// </summary>
    private bool isSaving;

    /// <summary>
    /// Static, so the month options are built once and shared by every dialog instance.
    /// </summary>
    private static readonly List<BirthOption> birthMonths =
        RalriVan.Shared.Rules.BirthdayRules.Months
            .Select(m => new BirthOption(m, RalriVan.Shared.Rules.BirthdayRules.MonthName(m)))
            .ToList();

    /// <summary>
    /// Rebuilt on each access, so the day options follow whatever birthMonth is at render time;
    /// each day is shown with two digits, for example 5 becomes "05".
    /// </summary>
    private List<BirthOption> BirthDays =>
        RalriVan.Shared.Rules.BirthdayRules.Days(birthMonth).Select(d => new BirthOption(d, d.ToString("00"))).ToList();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "480px");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Header", editingId is null ? "Novo Cliente" : "Editar Cliente");
        builder.AddComponentParameter(5, "Visible", visible);
        // Writes back to visible when the dialog closes itself, such as through the close icon, so
        // the next render does not reopen it.
        builder.AddComponentParameter(6, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => visible = value));
        // Content and footer are passed as render fragments through DialogTemplates, which places
        // them in the dialog's body and footer.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(8);
            dialog.AddAttribute(9, "Content", (RenderFragment)RenderContent);
            dialog.AddAttribute(10, "FooterTemplate", (RenderFragment)RenderFooter);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder content)
    {
        content.OpenElement(0, "div");
        content.AddAttribute(1, "class", "cg-form");
        content.AddAttribute(2, CssScope);

        content.OpenElement(3, "div");
        content.AddAttribute(4, "class", "cg-field");
        content.AddAttribute(5, CssScope);
        content.AddMarkupContent(6, $"<label {CssScope}>Nome</label>\r\n                    ");
        content.OpenComponent<SfTextBox>(7);
        content.AddComponentParameter(8, "Value", name);
        content.AddComponentParameter(9, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => name = value));
        // The expression points the input at the backing field, the same value the bind syntax
        // would supply.
        content.AddComponentParameter(10, "ValueExpression", (Expression<Func<string>>)(() => name));
        content.CloseComponent();
        content.AddMarkupContent(11, "\r\n                    ");
        content.OpenComponent<FieldError>(12);
        content.AddComponentParameter(13, "For", "Name");
        content.AddComponentParameter(14, "Errors", fieldErrors);
        content.CloseComponent();
        content.CloseElement();

        // Phone is only asked for when creating, since the update request carries no phone.
        if (editingId is null)
        {
            content.OpenElement(15, "div");
            content.AddAttribute(16, "class", "cg-field");
            content.AddAttribute(17, CssScope);
            content.AddMarkupContent(18, $"<label {CssScope}>Telefone</label>\r\n                        ");
            content.OpenComponent<SfMaskedTextBox>(19);
            content.AddComponentParameter(20, "Mask", "(00) 00000-0000");
            content.AddComponentParameter(21, "Value", phone);
            content.AddComponentParameter(22, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => phone = value));
            content.AddComponentParameter(23, "ValueExpression", (Expression<Func<string>>)(() => phone));
            content.CloseComponent();
            content.AddMarkupContent(24, "\r\n                        ");
            content.OpenComponent<FieldError>(25);
            content.AddComponentParameter(26, "For", "Phone");
            content.AddComponentParameter(27, "Errors", fieldErrors);
            content.CloseComponent();
            content.CloseElement();
        }

        content.OpenElement(28, "div");
        content.AddAttribute(29, "class", "cu-row");
        content.AddAttribute(30, CssScope);

        content.OpenElement(31, "div");
        content.AddAttribute(32, "class", "cg-field");
        content.AddAttribute(33, CssScope);
        content.AddMarkupContent(34, $"<label {CssScope}>Aniversário</label>\r\n                        ");
        content.OpenComponent<SfDropDownList<int?, BirthOption>>(35);
        // Built from BirthDays on each render, so after the month changes the day list is
        // refreshed on the next render.
        content.AddComponentParameter(36, "DataSource", (IEnumerable<BirthOption>)BirthDays);
        content.AddComponentParameter(37, "Placeholder", "Dia");
        content.AddComponentParameter(38, "ShowClearButton", true);
        content.AddComponentParameter(39, "Value", birthDay);
        content.AddComponentParameter(40, "ValueChanged",
            EventCallback.Factory.Create<int?>(this, value => birthDay = value));
        content.AddComponentParameter(41, "ValueExpression", (Expression<Func<int?>>)(() => birthDay));
        // Maps the dropdown's text and value to the BirthOption properties of the same names.
        content.AddAttribute(42, "ChildContent", (RenderFragment)RenderBirthFields);
        content.CloseComponent();
        content.CloseElement();

        content.AddMarkupContent(43, "\r\n                    ");

        content.OpenElement(44, "div");
        content.AddAttribute(45, "class", "cg-field");
        content.AddAttribute(46, CssScope);
        content.AddMarkupContent(47, $"<label {CssScope}>&nbsp;</label>\r\n                        ");
        content.OpenComponent<SfDropDownList<int?, BirthOption>>(48);
        content.AddComponentParameter(49, "DataSource", (IEnumerable<BirthOption>)birthMonths);
        content.AddComponentParameter(50, "Placeholder", "Mês");
        content.AddComponentParameter(51, "ShowClearButton", true);
        content.AddComponentParameter(52, "Value", birthMonth);
        content.AddComponentParameter(53, "ValueChanged",
            EventCallback.Factory.Create<int?>(this, value => birthMonth = value));
        content.AddComponentParameter(54, "ValueExpression", (Expression<Func<int?>>)(() => birthMonth));
        content.AddAttribute(55, "ChildContent", (RenderFragment)RenderBirthFields);
        content.CloseComponent();
        content.CloseElement();

        content.CloseElement();

        content.AddMarkupContent(56, "\r\n                ");
        // A single error slot under both dropdowns, keyed "BirthDay", serves the whole birthday.
        content.OpenComponent<FieldError>(57);
        content.AddComponentParameter(58, "For", "BirthDay");
        content.AddComponentParameter(59, "Errors", fieldErrors);
        content.CloseComponent();

        content.CloseElement();
    }

    /// <summary>
    /// Uses no instance state, so one static fragment serves both birthday dropdowns.
    /// </summary>
    private static void RenderBirthFields(RenderTreeBuilder fields)
    {
        fields.OpenComponent<DropDownListFieldSettings>(0);
        fields.AddComponentParameter(1, "Text", "Text");
        fields.AddComponentParameter(2, "Value", "Value");
        fields.CloseComponent();
    }

    private void RenderFooter(RenderTreeBuilder footer)
    {
        footer.OpenComponent<SfButton>(0);
        footer.AddComponentParameter(1, "CssClass", "e-flat");
        footer.AddComponentParameter(2, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => visible = false));
        footer.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cancelar")));
        footer.CloseComponent();

        footer.AddMarkupContent(4, "\r\n            ");

        footer.OpenComponent<SfButton>(5);
        footer.AddComponentParameter(6, "CssClass", "e-primary");
        footer.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        footer.AddComponentParameter(8, "Disabled", isSaving);
        footer.AddAttribute(9, "ChildContent",
            (RenderFragment)(text => text.AddContent(0, isSaving ? "Salvando..." : "Salvar")));
        footer.CloseComponent();
    }

    public void OpenCreate()
    {
        Open(null, string.Empty, string.Empty, null, null);
    }

    public void OpenEdit(CustomerListItemResponse customer)
    {
        Open(customer.Id, customer.Name, customer.Phone, customer.BirthDay, customer.BirthMonth);
    }

    /// <summary>
    /// Resets every field, including old errors, so no value from an earlier edit leaks into the
    /// next one; StateHasChanged is needed because a parent calls this through a component
    /// reference, outside this component's own event handling.
    /// </summary>
    private void Open(Guid? id, string customerName, string customerPhone, int? day, int? month)
    {
        editingId = id;
        name = customerName;
        phone = customerPhone;
        birthDay = day;
        birthMonth = month;
        fieldErrors = null;
        visible = true;
        StateHasChanged();
    }

    private async Task SaveAsync()
    {
        // A second click while a save is running does nothing.
        if (isSaving)
            return;

        if (string.IsNullOrWhiteSpace(name))
        {
            Toast.Warning("O nome do cliente é obrigatório.");
            return;
        }

        // The phone check only applies in create mode, matching the hidden phone field in edit
        // mode.
        if (editingId is null && string.IsNullOrWhiteSpace(phone))
        {
            Toast.Warning("O telefone do cliente é obrigatório.");
            return;
        }

        // The birthday rule itself lives in BirthdayRules.IsValid; when it fails, the warning asks
        // for both the day and the month.
        if (!RalriVan.Shared.Rules.BirthdayRules.IsValid(birthDay, birthMonth))
        {
            Toast.Warning("Informe o dia e o mês do aniversário.");
            return;
        }

        // Setting the flag and rendering before the service call shows "Salvando..." on a disabled
        // button while the request runs, and clears errors from the previous attempt.
        isSaving = true;
        fieldErrors = null;
        StateHasChanged();

        try
        {
            var result = editingId is null
                ? await CustomerService.CreateAsync(new CreateCustomerRequest(name, phone, birthDay, birthMonth))
                : await CustomerService.UpdateAsync(editingId.Value, new UpdateCustomerRequest(name, birthDay, birthMonth));

            // On failure the dialog stays open with the entered values; the service's message is
            // shown, or a generic one when it is null, and its field errors are shown under the
            // fields.
            if (!result.Success)
            {
                Toast.Error(result.ErrorMessage ?? "Não foi possível salvar o cliente.");
                fieldErrors = result.FieldErrors;
                return;
            }

            // The dialog is hidden before the parent's Saved handler runs, and the success toast
            // waits for that handler; editingId is unchanged at this point, so the toast still
            // names the right mode.
            visible = false;
            await Saved.InvokeAsync();
            Toast.Success(editingId is null ? "Cliente criado." : "Cliente atualizado.");
        }
        finally
        {
            // Runs after success, after the failure return and after an exception, so the save
            // button is always enabled again.
            isSaving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Value is nullable to match the dropdowns' int? value type, so a cleared selection binds as
    /// null.
    /// </summary>
    public sealed record BirthOption(int? Value, string Text);
}
