/*
 * Shows a modal dialog for editing one target's margin. Open stores the target, copies its
 * StartMargin into a working value and makes the dialog visible. Each edit in AppMarginFields
 * flows back through MarginChanged into that value, and every re-render recomputes the preview
 * from it. The footer reports either the edited value or null (when an override exists) through
 * OnSave. Saving does not hide the dialog; only Close or the dialog's own close icon does.
 */
namespace RalriVan.Components.Pages.MenuPanel;

using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

using RalriVan.Shared.Enums;
using RalriVan.Utilities;

/// <summary>
/// Dialog de margem. Opera sobre um <see cref="AppMarginTarget"/> e reporta a
/// escolha no <see cref="OnSave"/>: a margem herdada (nula, limpa o override)
/// ou um valor de override.
/// </summary>
public class AppMarginDialog : ComponentBase
{
    /// <summary>
    /// Also reset by VisibleChanged, so closing through the close icon is remembered on the next
    /// render.
    /// </summary>
    private bool _visible;
    private AppMarginTarget? _target;
    /// <summary>
    /// Working copy of the edited margin; it is never written back to the target.
    /// </summary>
    private decimal _margin;

    /// <summary>Persistência em andamento (bloqueia os botões).</summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>Margem salva; nula = usar a herdada (limpar o override).</summary>
    [Parameter, EditorRequired] public EventCallback<AppMarginChange> OnSave { get; set; }

    /// <summary>Abre o dialog para o alvo informado.</summary>
    public void Open(AppMarginTarget target)
    {
        _target = target;
        // Reopening discards any unsaved edit from a previous opening.
        _margin = target.StartMargin;
        _visible = true;
        // Open is called directly by a parent rather than through an event callback, so the
        // re-render must be requested explicitly.
        StateHasChanged();
    }

    /// <summary>Fecha o dialog sem salvar.</summary>
    public void Close()
    {
        _visible = false;
        StateHasChanged();
    }

    /// <summary>Salva com o <paramref name="value"/> informado; nulo limpa o override.</summary>
    private Task SaveAsync(decimal? value)
        => _target is null
            ? Task.CompletedTask
            : OnSave.InvokeAsync(new AppMarginChange(_target, value));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "min(380px, 94vw)");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        // Before the first Open, _target is null and the header reads just "Margem ".
        builder.AddComponentParameter(4, "Header", "Margem " + _target?.InChannel);
        builder.AddComponentParameter(5, "Visible", _visible);
        // Without this, the next render would pass the stale true back and reopen a dialog the
        // user closed.
        builder.AddComponentParameter(6, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => { _visible = value; }));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(8);
            dialog.AddAttribute(9, "Content", (RenderFragment)RenderContent);
            dialog.AddAttribute(20, "FooterTemplate", (RenderFragment)RenderFooter);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>Nome do alvo e o campo da margem.</summary>
    private void RenderContent(RenderTreeBuilder content)
    {
        // Nothing is rendered until Open has supplied a target.
        if (_target is null)
        {
            return;
        }

        content.OpenElement(10, "p");
        content.AddAttribute(11, "class", "amd-name");
        content.AddContent(13, _target.Name);
        content.CloseElement();

        // AppMarginFields hides blank notes, so an empty InheritedNote produces no paragraph.
        IReadOnlyList<string> notes = [_target.InheritedNote];

        content.OpenComponent<AppMarginFields>(15);
        // Recomputed on every render from the current _margin, so the preview follows each edit.
        content.AddComponentParameter(16, nameof(AppMarginFields.Preview), _target.PreviewFor(_margin));
        content.AddComponentParameter(17, nameof(AppMarginFields.Notes), notes);
        content.AddComponentParameter(18, nameof(AppMarginFields.Margin), _margin);
        // The callback targets this component, so updating _margin re-renders the dialog and
        // refreshes the preview.
        content.AddComponentParameter(19, nameof(AppMarginFields.MarginChanged),
            EventCallback.Factory.Create<decimal>(this, value => { _margin = value; }));
        content.CloseComponent();
    }

    /// <summary>Ações: usar a herdada (se houver override), cancelar e salvar.</summary>
    private void RenderFooter(RenderTreeBuilder footer)
    {
        footer.OpenElement(21, "div");
        footer.AddAttribute(22, "class", "amd-actions");

        // The pattern copies _target into a local, which the label lambda below captures.
        if (_target is { OwnMargin: not null } target)
        {
            footer.OpenComponent<SfButton>(24);
            footer.AddComponentParameter(25, "CssClass", "e-flat");
            // Busy disables both save actions; Cancel stays enabled.
            footer.AddComponentParameter(26, "Disabled", Busy);
            footer.AddComponentParameter(27, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveAsync(null)));
            footer.AddAttribute(28, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(29, "Usar ");
                label.AddContent(30, target.InheritedLabel);
            }));
            footer.CloseComponent();
        }

        footer.OpenComponent<SfButton>(31);
        footer.AddComponentParameter(32, "CssClass", "e-flat");
        footer.AddComponentParameter(33, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        footer.AddAttribute(34, "ChildContent", (RenderFragment)(label => label.AddContent(35, "Cancelar")));
        footer.CloseComponent();

        footer.OpenComponent<SfButton>(37);
        footer.AddComponentParameter(38, "CssClass", "e-primary");
        footer.AddComponentParameter(39, "Disabled", Busy);
        footer.AddComponentParameter(40, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveAsync(_margin)));
        footer.AddAttribute(41, "ChildContent", (RenderFragment)(label => label.AddContent(42, "Salvar")));
        footer.CloseComponent();

        footer.CloseElement();
    }
}
