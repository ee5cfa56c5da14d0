/*
 * Collects actions that child FabMenuItem components register through a cascading value and draws
 * them as a floating action button cluster. Primary actions appear in a pop-up list only while the
 * menu is open, secondary actions are always shown as mini buttons, and the main button is drawn
 * only if at least one primary action exists. With exactly one primary action, the main button
 * runs it directly instead of opening the list. Register and Unregister change the list and
 * request a re-render, so the cluster follows children as they mount and dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RalriVan.Components.Shared;

/// <summary>
/// FAB container que expõe um único FAB. Filhos registram suas ações via cascade.
/// Tocar no FAB alterna o menu aberto/fechado.
///
/// Suporte a FAB primário alternativo: se existir
/// exatamente 1 FAB primário e clicar nele, dispara direto em vez de abrir o
/// menu — assim um FAB-ação secundário pode coexistir com o "Novo" principal
/// sem o usuário precisar abrir o menu pra ver a ação principal.
/// </summary>
public class FabMenu : ComponentBase
{
    /// <summary>
    /// Scope attribute for the component's isolated CSS, added to every element it draws.
    /// </summary>
    private const string ScopeId = "b-jzc8psd7hp";

    [Parameter] public RenderFragment? ChildContent { get; set; }

    private readonly List<FabMenuItem> items = new();
    private bool open;

    /// <summary>
    /// Each access builds a fresh filtered list, kept in registration order.
    /// </summary>
    private List<FabMenuItem> Primary => items.Where(i => !i.Secondary).ToList();

    private List<FabMenuItem> Secondary => items.Where(i => i.Secondary).ToList();

    /// <summary>
    /// The list pattern matches exactly one element: a single primary "Novo" gives "Novo", while
    /// zero or two primaries give "Adicionar".
    /// </summary>
    private string MainLabel => Primary is [var single] ? single.Label : "Adicionar";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The cascade is always rendered first, even with no items, so the children can mount and
        // register themselves; IsFixed passes the same instance once, without tracking changes.
        builder.OpenComponent<CascadingValue<FabMenu>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(child => child.AddContent(4, ChildContent)));
        builder.CloseComponent();

        // Until a child registers, nothing but the children is drawn; Register then calls
        // StateHasChanged to render the cluster.
        if (items.Count == 0)
        {
            return;
        }

        var primary = Primary;

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "fab");
        builder.AddAttribute(7, ScopeId);

        if (open)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "fab-backdrop");
            // Clicking the backdrop only closes the list, running no action.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(11, ScopeId);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n");

            builder.OpenElement(13, "ul");
            builder.AddAttribute(14, "class", "fab-menu");
            builder.AddAttribute(15, "role", "menu");
            // Passes the number of secondary mini buttons to the stylesheet, e.g. 2 secondaries
            // give "--fab-stack: 2".
            builder.AddAttribute(16, "style", "--fab-stack: " + Secondary.Count);
            builder.AddAttribute(17, ScopeId);

            foreach (var item in primary)
            {
                builder.OpenElement(18, "li");
                builder.AddAttribute(19, ScopeId);

                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "type", "button");
                builder.AddAttribute(22, "role", "menuitem");
                builder.AddAttribute(23, "class", "fab-option");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(item)));
                builder.AddAttribute(25, ScopeId);

                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "e-icons " + item.Icon);
                builder.AddAttribute(28, ScopeId);
                builder.CloseElement();
                builder.AddMarkupContent(29, "\n");

                builder.OpenElement(30, "span");
                builder.AddAttribute(31, ScopeId);
                builder.AddContent(32, item.Label);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Secondary buttons render whether or not the menu is open, each with its position as
        // --fab-index: 0, 1, 2 and so on.
        for (var index = 0; index < Secondary.Count; index++)
        {
            var item = Secondary[index];

            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "class", "fab-mini");
            builder.AddAttribute(36, "style", "--fab-index: " + index);
            builder.AddAttribute(37, "aria-label", item.Label);
            builder.AddAttribute(38, "title", item.Label);
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(item)));
            builder.AddAttribute(40, ScopeId);

            builder.OpenElement(41, "span");
            builder.AddAttribute(42, "class", "e-icons " + item.Icon);
            builder.AddAttribute(43, ScopeId);
            builder.CloseElement();

            builder.CloseElement();
        }

        // With only secondary items there is no main button, so nothing can open the primary list.
        if (primary.Count > 0)
        {
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            // Closed, the class becomes "fab-button " since concatenating null adds nothing.
            builder.AddAttribute(46, "class", "fab-button " + (open ? "open" : null));
            builder.AddAttribute(47, "aria-label", MainLabel);
            builder.AddAttribute(48, "aria-expanded", open ? "true" : "false");
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
            builder.AddAttribute(50, ScopeId);
            builder.AddMarkupContent(51, $"<span class=\"e-icons e-plus\" {ScopeId}></span>");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Called from FabMenuItem.OnInitialized; the list accepts duplicates, and Unregister removes
    /// the first match.
    /// </summary>
    internal void Register(FabMenuItem item)
    {
        items.Add(item);
        StateHasChanged();
    }

    internal void Unregister(FabMenuItem item)
    {
        items.Remove(item);
        StateHasChanged();
    }

    private Task ToggleAsync()
    {
        // One primary: its callback runs and open stays unchanged. Two or more: the list toggles.
        if (Primary is [var single])
        {
            return single.OnClick.InvokeAsync();
        }

        open = !open;
        return Task.CompletedTask;
    }

    private void Close() => open = false;

    private Task RunAsync(FabMenuItem item)
    {
        // Closes before invoking, so the list is already marked closed while the callback runs.
        open = false;
        return item.OnClick.InvokeAsync();
    }
}
