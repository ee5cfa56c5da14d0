/*
 * Runs a modal dialog, built by hand in BuildRenderTree, where the user picks options for one
 * product before adding it to an order. Open loads a product and pre-picks options through
 * PizzaRules.AutoPick. Each option click edits the shared selected list, and that list drives the
 * shown groups, the chosen size, the prices and the confirm button's style on the next render.
 * ConfirmAsync checks every group minimum, sorts the picks into menu group order, prices them
 * through OptionDisplay.Priced and raises OnConfirm, then Reset clears all state. Nothing shows
 * until Open is called.
 */
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Item;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Rules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RalriVan.Components.Shared;

public class OrderItemCustomization : ComponentBase
{
    /// <summary>
    /// Raised only by ConfirmAsync, after all group minimums pass and pricing succeeds, and just
    /// before the dialog resets.
    /// </summary>
    [Parameter] public EventCallback<CustomizedProduct> OnConfirm { get; set; }

    [Inject] private IToastService Toast { get; set; } = null!;

    /// <summary>
    /// Options holds the priced list in menu group order. Observation is the free text as typed and
    /// is null when untouched.
    /// </summary>
    public sealed record CustomizedProduct(
        ProductResponse Product,
        List<ItemResponse> Options,
        string? Observation);

    /// <summary>
    /// A flavor group gets a search box only when it offers more than this many items, so 9 flavors
    /// show the box and 8 do not.
    /// </summary>
    private const int FlavorSearchFrom = 8;

    /// <summary>
    /// Added as a bare attribute on each hand-built element so the component's scoped CSS selectors
    /// match it.
    /// </summary>
    private const string CssScope = "b-wmwmk5agig";

    private bool visible;
    private ProductResponse? product;
    /// <summary>
    /// Each entry is keyed by SideDishId plus Id, and Quantity counts repeats in repeatable groups.
    /// Replacements go through record `with` copies rather than mutation.
    /// </summary>
    private List<ItemResponse> selected = [];
    /// <summary>
    /// A single search text shared by every flavor group shown in the dialog.
    /// </summary>
    private string flavorSearch = string.Empty;
    private string? observation;

    /// <summary>
    /// AutoPick gets an empty list, so a fresh open starts from automatic picks only. Search and
    /// observation are cleared so text from the previous product does not carry over.
    /// StateHasChanged is needed because no event handler of this component triggers this call.
    /// </summary>
    public void Open(ProductResponse target)
    {
        product = target;
        selected = PizzaRules.AutoPick(
            target.Pizza, OptionDisplay.MenuGroups(target), []);
        flavorSearch = string.Empty;
        observation = null;
        visible = true;
        StateHasChanged();
    }

    public void Reset()
    {
        visible = false;
        product = null;
        selected = [];
        flavorSearch = string.Empty;
        observation = null;
        StateHasChanged();
    }

    /// <summary>
    /// VisibleChanged keeps visible in step when the dialog closes from its close icon. That path
    /// only hides the dialog and leaves product and selections in place until the next Open or
    /// Reset.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "IsModal", true);
        builder.AddComponentParameter(2, "ShowCloseIcon", true);
        builder.AddComponentParameter(3, "Header", "Personalizar produto");
        builder.AddComponentParameter(4, "Width", "min(520px, 96vw)");
        builder.AddComponentParameter(5, "Visible", visible);
        builder.AddComponentParameter(6, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => visible = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderDialog);
        builder.CloseComponent();
    }

    private void RenderDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogAnimationSettings>(0);
        builder.AddComponentParameter(1, "Effect", DialogEffect.None);
        builder.CloseComponent();

        builder.OpenComponent<DialogTemplates>(2);
        builder.AddAttribute(3, "Content", (RenderFragment)RenderContent);
        builder.AddAttribute(4, "FooterTemplate", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    /// <summary>
    /// With no product nothing renders inside the dialog. The sequence numbers jump to 60 after the
    /// group loop so they stay clear of the 10–52 range that RenderGroup and RenderOption write
    /// into the same builder.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        if (product is null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "customization-content");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "h3");
        builder.AddAttribute(4, CssScope);
        builder.AddContent(5, product.Name);
        builder.CloseElement();

        // Uses Groups rather than MenuGroups, so groups that ShownGroups hides for the current
        // selection are not rendered.
        foreach (var sideDish in Groups)
            RenderGroup(builder, sideDish);

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "form-group");
        builder.AddAttribute(62, CssScope);
        builder.AddMarkupContent(63, $"<label {CssScope}>Observação (opcional)</label>");
        builder.OpenComponent<SfTextBox>(64);
        builder.AddComponentParameter(65, "Multiline", true);
        builder.AddComponentParameter(66, "Value", observation);
        builder.AddComponentParameter(67, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => observation = value));
        // The lambda only names the field for the text box's binding, so the null-forgiving
        // operator is needed while observation is still null.
        builder.AddComponentParameter(68, "ValueExpression",
            (Expression<Func<string>>)(() => observation!));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderGroup(RenderTreeBuilder builder, SideDishResponse sideDish)
    {
        // Items are filtered by Offered for the current Size, so picking another size can change
        // what is listed. The count is taken before the search filter, so with 12 flavors and a
        // narrow search the box stays visible while typing.
        var items = OptionDisplay.MenuItems(sideDish)
            .Where(i => PizzaRules.Offered(product!.Pizza, sideDish, i, Size))
            .ToList();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "form-group");
        builder.AddAttribute(12, CssScope);

        builder.OpenElement(13, "label");
        builder.AddAttribute(14, CssScope);
        builder.AddContent(15, sideDish.Name);
        builder.AddContent(16, sideDish.MinSelection > 0 ? " *" : "");
        builder.AddContent(17, " ");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "helper-inline");
        builder.AddAttribute(20, CssScope);
        builder.AddContent(21, GroupRule(sideDish));
        builder.AddContent(22, GroupCount(sideDish));
        builder.CloseElement();
        builder.CloseElement();

        if (sideDish.PizzaPart == PizzaPart.Flavor && items.Count > FlavorSearchFrom)
        {
            builder.OpenComponent<SfTextBox>(23);
            builder.AddComponentParameter(24, "CssClass", "om-flavor-search");
            builder.AddComponentParameter(25, "ShowClearButton", true);
            builder.AddComponentParameter(26, "Placeholder", "Buscar sabor...");
            // Input updates the search on every keystroke so the list filters live. ValueChanged
            // covers the committed value and the clear button.
            builder.AddComponentParameter(27, "Input",
                EventCallback.Factory.Create<InputEventArgs>(this, e => flavorSearch = e.Value ?? string.Empty));
            builder.AddComponentParameter(28, "Value", flavorSearch);
            builder.AddComponentParameter(29, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => flavorSearch = value));
            builder.AddComponentParameter(30, "ValueExpression",
                (Expression<Func<string>>)(() => flavorSearch));
            builder.CloseComponent();
        }

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class",
            "side-dish-options " + (sideDish.PizzaPart.HasValue ? "om-pizza-options" : ""));
        builder.AddAttribute(33, CssScope);

        // The search filter applies only at this point, after the group header and the search box
        // have been sized from the unfiltered count.
        foreach (var item in items.Where(i => FlavorMatches(sideDish, i)))
            RenderOption(builder, sideDish, item);

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderOption(RenderTreeBuilder builder, SideDishResponse sideDish, ItemResponse item)
    {
        // Computed once and reused for the button style, the label and whether the minus button
        // appears.
        var chosenQuantity = SideItemQuantity(sideDish, item);

        builder.OpenElement(40, "span");
        builder.AddAttribute(41, "class", "side-option");
        builder.AddAttribute(42, CssScope);

        builder.OpenComponent<SfButton>(43);
        builder.AddComponentParameter(44, "CssClass",
            chosenQuantity > 0 ? "e-primary e-small" : "e-outline e-small");
        builder.AddComponentParameter(45, "Disabled", item.SoldOut);
        builder.AddComponentParameter(46, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSideItem(sideDish, item)));
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(content =>
            content.AddContent(0, OptionText(sideDish, item, chosenQuantity))));
        builder.CloseComponent();

        // The minus button exists only for repeatable groups that already hold this item.
        // Non-repeatable items are removed by clicking them again.
        if (sideDish.RepeatOptions && chosenQuantity > 0)
        {
            builder.OpenComponent<SfButton>(48);
            builder.AddComponentParameter(49, "CssClass", "e-outline e-small side-option-less");
            builder.AddComponentParameter(50, "Title", "Diminuir");
            builder.AddComponentParameter(51, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DecreaseSideItem(sideDish, item)));
            builder.AddAttribute(52, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(0, "−")));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", "e-flat");
        builder.AddComponentParameter(2, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            content.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<SfButton>(4);
        // An incomplete selection only changes the button's style. The click still reaches
        // ConfirmAsync, which does the real check and warns.
        builder.AddComponentParameter(5, "CssClass", Complete ? "e-primary" : "e-primary om-incomplete");
        builder.AddComponentParameter(6, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAsync));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(0, "Adicionar ao pedido");
            // The total appears only when PizzaTotal yields a value. That needs a pizza product
            // whose current selection OptionDisplay.Priced can price.
            content.AddContent(1, PizzaTotal is { } total ? $" · R$ {total:N2}" : "");
        }));
        builder.CloseComponent();
    }

    private static int GroupMin(SideDishResponse sd) => sd.MinSelection;

    /// <summary>
    /// A non-positive limit from MaxSelection means unlimited and becomes int.MaxValue, so the
    /// comparisons below need no special case. For example, 0 becomes int.MaxValue.
    /// </summary>
    private int GroupMax(SideDishResponse sd)
    {
        var max = PizzaRules.MaxSelection(sd, Size);
        return max <= 0 ? int.MaxValue : max;
    }

    /// <summary>
    /// Evaluated on each access; with no product it returns an empty list so the callers below can
    /// run safely.
    /// </summary>
    private List<SideDishResponse> MenuGroups => product is null
        ? []
        : OptionDisplay.MenuGroups(product);

    private List<SideDishResponse> Groups => PizzaRules.ShownGroups(product?.Pizza, MenuGroups, selected);

    /// <summary>
    /// Groups other than flavor always pass. Selected flavors also pass, so they stay visible and
    /// removable during a search. The search is trimmed and compared case-insensitively, so " marg
    /// " matches "Margherita".
    /// </summary>
    private bool FlavorMatches(SideDishResponse sd, ItemResponse item) =>
        sd.PizzaPart != PizzaPart.Flavor
        || string.IsNullOrWhiteSpace(flavorSearch)
        || SideItemQuantity(sd, item) > 0
        || (item.Name ?? string.Empty).Contains(flavorSearch.Trim(), StringComparison.OrdinalIgnoreCase);

    private string OptionText(SideDishResponse sd, ItemResponse item, int quantity)
    {
        var text = OptionDisplay.Text(item.Name, quantity);
        return item.SoldOut
            ? text + " · Esgotado"
            : OptionPrice(sd, item) is { } p ? text + " " + p : text;
    }

    /// <summary>
    /// In a pizza's size group the price comes from SizeFromPrice as an "a partir de" from-price,
    /// or no text at all. Other groups use ShownPrice, and a price of zero or less shows nothing.
    /// Flavors show a plain price, while add-ons get a "+" prefix, e.g. 5 renders as "+R$" followed
    /// by the amount with two decimals in the current culture.
    /// </summary>
    private string? OptionPrice(SideDishResponse sd, ItemResponse item)
    {
        var pizza = product?.Pizza;
        if (pizza is not null && sd.PizzaPart == PizzaPart.Size)
            return PizzaRules.SizeFromPrice(pizza, item.Id, MenuGroups) is { } from
                ? $"· {"a partir de "}R$ {from:N2}"
                : null;
        var price = PizzaRules.ShownPrice(pizza, sd, item, Size);
        if (price <= 0) return null;
        return sd.PizzaPart == PizzaPart.Flavor
            ? $"· R$ {price:N2}"
            : $"+R$ {price:N2}";
    }

    /// <summary>
    /// Derived from selected on every read, so a size change is seen at once by Offered, ShownPrice
    /// and GroupMax.
    /// </summary>
    private PizzaSizeResponse? Size => PizzaRules.ChosenSize(
        product?.Pizza, product?.SideDishes, selected);

    /// <summary>
    /// Null for non-pizza products or unpriceable selections, which hides the footer total.
    /// Otherwise it is UnitPrice with a base of 0 over the priced options.
    /// </summary>
    private decimal? PizzaTotal
    {
        get
        {
            if (product?.Pizza is null) return null;
            var priced = OptionDisplay.Priced(product.Pizza, product.SideDishes, selected);
            return priced is null ? null : OptionDisplay.UnitPrice(0, priced);
        }
    }

    private int SelectedInGroup(SideDishResponse sd) => OptionDisplay.CountIn(sd, selected);

    /// <summary>
    /// Only finite limits above 1 get a counter: max 3 with 2 picked gives " · 2 de 3". A limit of
    /// 1 or unlimited gives empty text.
    /// </summary>
    private string GroupCount(SideDishResponse sd)
    {
        var max = GroupMax(sd);
        return max > 1 && max < int.MaxValue
            ? $" · {SelectedInGroup(sd)} de {GroupMax(sd)}"
            : "";
    }

    /// <summary>
    /// Checks all menu groups, not only the shown ones, matching the loop in ConfirmAsync.
    /// </summary>
    private bool Complete => product is not null && OptionDisplay.MenuGroups(product)
        .All(sd => SelectedInGroup(sd) >= GroupMin(sd));

    /// <summary>
    /// Examples: min 1 and max 1 give "(escolha 1)", min 1 and max 3 give "(escolha 1 a 3)", min 2
    /// unlimited gives "(mínimo 2)", min 0 and max 3 give "(até 3)", and min 0 unlimited gives
    /// "(opcional)".
    /// </summary>
    private string GroupRule(SideDishResponse sd)
    {
        var min = GroupMin(sd);
        var max = GroupMax(sd);
        return min > 0 && max < int.MaxValue
            ? min == max ? $"(escolha {min})" : $"(escolha {min} a {max})"
            : min > 0
                ? min == 1 ? "(obrigatório)" : $"(mínimo {min})"
                : max < int.MaxValue
                    ? max == 1 ? "(escolha 1)" : $"(até {max})"
                    : "(opcional)";
    }

    private ItemResponse? ChosenSideItem(SideDishResponse sideDish, ItemResponse item) =>
        selected.FirstOrDefault(i => i.SideDishId == sideDish.Id && i.Id == item.Id);

    private int SideItemQuantity(SideDishResponse sideDish, ItemResponse item) =>
        ChosenSideItem(sideDish, item)?.Quantity ?? 0;

    /// <summary>
    /// Clicking a chosen item in a non-repeatable group removes it. Otherwise the click adds the
    /// item, or in a repeatable group raises its quantity, subject to the group limit.
    /// </summary>
    private void ToggleSideItem(SideDishResponse sideDish, ItemResponse item)
    {
        var chosen = ChosenSideItem(sideDish, item);
        if (chosen is not null && !sideDish.RepeatOptions)
        {
            selected.Remove(chosen);
            // Removal returns before the Fit and AutoPick pass at the end of the method.
            return;
        }
        else
        {
            var max = GroupMax(sideDish);
            if (SelectedInGroup(sideDish) >= max)
            {
                if (max != 1)
                {
                    Toast.Warning($"Máximo de {max} em {sideDish.Name}.");
                    return;
                }
                // A group limited to 1 behaves like a radio set. With "Média" chosen, clicking
                // "Grande" clears the group and then adds Grande. Limits above 1 warn instead of
                // replacing.
                selected.RemoveAll(i => i.SideDishId == sideDish.Id);
                chosen = null;
            }

            if (chosen is null)
                selected.Add(OptionDisplay.Chosen(sideDish, item));
            else
                selected[selected.IndexOf(chosen)] = chosen with
                {
                    Quantity = chosen.Quantity + 1
                };
        }

        // After any addition the list is passed through Fit for the product's side dishes and then
        // AutoPick, and the result replaces selected.
        selected = PizzaRules.AutoPick(product?.Pizza, MenuGroups,
            PizzaRules.Fit(product?.Pizza, product?.SideDishes, selected));
    }

    /// <summary>
    /// Lowers a repeat count by one, or removes the entry at quantity 1. Unlike ToggleSideItem, it
    /// does not run Fit or AutoPick.
    /// </summary>
    private void DecreaseSideItem(SideDishResponse sideDish, ItemResponse item)
    {
        var chosen = ChosenSideItem(sideDish, item);
        if (chosen is null) return;
        if (chosen.Quantity > 1)
            selected[selected.IndexOf(chosen)] = chosen with
            {
                Quantity = chosen.Quantity - 1
            };
        else
            selected.Remove(chosen);
    }

    private async Task ConfirmAsync()
    {
        if (product is null) return;

        foreach (var sd in OptionDisplay.MenuGroups(product))
        {
            var min = GroupMin(sd);
            if (SelectedInGroup(sd) < min)
            {
                Toast.Warning(min == 1
                    ? $"Escolha uma opção de {sd.Name}."
                    : $"Escolha pelo menos {min} em {sd.Name}.");
                return;
            }
        }

        // OrderBy is stable, so picks keep their click order within each group. An item with no
        // SideDishId maps to Guid.Empty and gets index −1, which places it first.
        var groupOrder = OptionDisplay.MenuGroups(product).Select(g => g.Id).ToList();
        var ordered = selected
            .OrderBy(i => groupOrder.IndexOf(i.SideDishId ?? Guid.Empty))
            .ToList();

        var priced = OptionDisplay.Priced(product.Pizza, product.SideDishes, ordered);
        // A null result means the pizza selection cannot be priced. The dialog stays open with the
        // selection intact.
        if (priced is null)
        {
            Toast.Warning("Confira o tamanho e os sabores da pizza.");
            return;
        }

        await OnConfirm.InvokeAsync(new CustomizedProduct(product, priced, observation));
        // Reset runs only after the parent's handler finishes, so the dialog stays open while that
        // handler runs.
        Reset();
    }

    private void Cancel() => Reset();
}
