/*
 * Renders an editable price grid for a list of option rows. It shows a head bar with the title and
 * an add button, then, when rows exist, a CSS grid with a name column, one price column per form
 * size, an active flag and a remove button, and finally the optional footer. Edits write straight
 * into the row objects of the caller's Rows list, and adding goes through Form.AddOption, so the
 * parent owns the data while this component displays and mutates it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace RalriVan.Components.Shared
{
    public partial class PizzaPriceTable : ComponentBase
    {
        /// <summary>
        /// The integer arguments are sequence numbers tied to each source position; the renderer
        /// matches nodes across renders by them, so each must stay constant and never be reused for
        /// another position.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "pz-block");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "pz-head");
            __builder.OpenElement(4, "strong");
            __builder.AddContent(5, Title);
            __builder.CloseElement();
            __builder.AddMarkupContent(6, "\r\n        ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(7);
            __builder.AddComponentParameter(8, "CssClass", "e-outline e-small");
            __builder.AddComponentParameter(9, "IconCss", "e-icons e-plus");
            // The click hands the shared Rows list to Form.AddOption; because the callback is
            // created with this component as receiver, the component re-renders after it runs and
            // shows any row it added.
            __builder.AddComponentParameter(10, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Form.AddOption(Rows))));
            __builder.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(12, AddLabel);
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            // With no rows the whole grid, headers included, is skipped, leaving only the head bar
            // and footer.
            if (Rows.Count > 0)
            {
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "pz-scroll");
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "pz-grid");
                // Columns must match the cells emitted per line: optional photo, name, one per
                // size, active flag and remove button; the header fills the button column with an
                // empty span.
                __builder.AddAttribute(17, "style", Columns);
                if (Photos)
                {
                    __builder.AddMarkupContent(18, "<span class=\"pz-label\">Foto</span>");
                }
                __builder.OpenElement(19, "span");
                __builder.AddAttribute(20, "class", "pz-label");
                __builder.AddContent(21, NameLabel);
                __builder.CloseElement();
                foreach (var size in Form.Sizes)
                {
                    __builder.OpenElement(22, "span");
                    __builder.AddAttribute(23, "class", "pz-label");
                    // Blank size names fall back to a generic label so no header cell is empty.
                    __builder.AddContent(24, string.IsNullOrWhiteSpace(size.Name) ? "Tamanho" : size.Name);
                    __builder.CloseElement();
                }
                __builder.AddMarkupContent(25, "<span class=\"pz-label\">Ativo</span><span></span>");
                foreach (var row in Rows)
                {
                    if (Photos)
                    {
                        __builder.OpenComponent<PizzaPhoto>(26);
                        __builder.AddComponentParameter(27, "Row", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<PizzaEditor.OptionRow>(row));
                        __builder.CloseComponent();
                    }
                    __builder.OpenElement(28, "input");
                    __builder.AddAttribute(29, "class", "pz-input pz-name");
                    __builder.AddAttribute(30, "aria-label", NameLabel);
                    __builder.AddAttribute(31, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(row.Name));
                    // Two-way binding: row.Name is updated on the change event, when the field is
                    // committed, not on each keystroke.
                    __builder.AddAttribute(32, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => row.Name = __value, row.Name));
                    __builder.SetUpdatesAttributeName("value");
                    __builder.CloseElement();
                    for (var sizeIndex = 0; sizeIndex < Form.Sizes.Count; sizeIndex++)
                    {
                        // The handler below captures this copy; capturing sizeIndex itself would
                        // leave every handler reading its final value, Sizes.Count.
                        var index = sizeIndex;
                        __builder.OpenElement(33, "input");
                        __builder.AddAttribute(34, "class", "pz-input");
                        __builder.AddAttribute(35, "type", "number");
                        __builder.AddAttribute(36, "inputmode", "decimal");
                        __builder.AddAttribute(37, "min", "0");
                        __builder.AddAttribute(38, "step", "0.01");
                        __builder.AddAttribute(39, "placeholder", "—");
                        __builder.AddAttribute(40, "aria-label", "Preço " + Form.Sizes[index].Name);
                        // row.Prices must hold at least Form.Sizes.Count entries, since it is
                        // indexed by size position.
                        __builder.AddAttribute(41, "value", Text(row.Prices[index]));
                        // Parsed by hand instead of a binder so commas are accepted; failing or
                        // negative input stores null, and the re-render then shows the field
                        // empty.
                        __builder.AddAttribute(42, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, e => row.Prices[index] = Parse(e.Value)));
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(43, "input");
                    __builder.AddAttribute(44, "class", "pz-check");
                    __builder.AddAttribute(45, "type", "checkbox");
                    __builder.AddAttribute(46, "aria-label", "Ativo");
                    __builder.AddAttribute(47, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(row.Active));
                    __builder.AddAttribute(48, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => row.Active = __value, row.Active));
                    __builder.SetUpdatesAttributeName("checked");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(49, "\r\n                    ");
                    __builder.OpenElement(50, "button");
                    __builder.AddAttribute(51, "type", "button");
                    __builder.AddAttribute(52, "class", "pn-icon-btn");
                    __builder.AddAttribute(53, "title", "Remover");
                    // Removes this row object from the caller's list; the component re-renders
                    // afterwards.
                    __builder.AddAttribute(54, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Rows.Remove(row)));
                    __builder.AddMarkupContent(55, "<span class=\"e-icons e-close\"></span>");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // A null Footer adds nothing.
            __builder.AddContent(56, Footer);
            __builder.CloseElement();
        }
    }
}
