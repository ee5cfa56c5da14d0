/*
 * Renders one gateway as a markup row with its name, an optional type label, where it is
 * available, a warning when it has no configuration keys, an active or inactive badge and three
 * action buttons. The component keeps no state of its own: every value shown comes from the
 * Gateway and TypeLabel parameters. Each button only passes the same Gateway object to the parent
 * through OnEdit, OnToggleActive or OnDelete, so the parent makes the change and supplies the
 * updated parameters. Gateway must be set before rendering, because its properties are read with
 * no null check.
 */
using RalriVan.Shared.Models.Gateway;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using System;

namespace RalriVan.Components.Pages.Gateway;

public class GatewayCard : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every element this component opens so that the scoped
    /// stylesheet rules match; the inline markup string carries the same value written out, so both
    /// must change together.
    /// </summary>
    private const string CssScope = "b-2wnxsgpvmv";

    /// <summary>Descricao mostrada como rotulo do tipo do gateway.</summary>
    [Parameter] public string TypeLabel { get; set; } = string.Empty;

    /// <summary>
    /// EditorRequired does not stop a null value at run time, and a null Gateway makes the first
    /// property read in BuildRenderTree throw.
    /// </summary>
    [Parameter, EditorRequired] public GatewayResponse Gateway { get; set; }
    [Parameter] public EventCallback<GatewayResponse> OnEdit { get; set; }
    [Parameter] public EventCallback<GatewayResponse> OnToggleActive { get; set; }
    [Parameter] public EventCallback<GatewayResponse> OnDelete { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null operand concatenates as empty, so an active gateway gets "gw-row " with a
        // trailing space and an inactive one gets "gw-row is-off".
        builder.AddAttribute(1, "class", "gw-row " + (Gateway.Active ? null : "is-off"));
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "gw-row-main");
        builder.AddAttribute(5, CssScope);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "gw-row-title");
        builder.AddAttribute(8, CssScope);
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "gw-name");
        builder.AddAttribute(11, "title", Gateway.Name);
        builder.AddAttribute(12, CssScope);
        builder.AddContent(13, Gateway.Name);
        builder.CloseElement();
        // The type span is left out when the trimmed name already equals the label, ignoring case:
        // for example, name " Pix " with TypeLabel "pix" shows only the name. A null Name never
        // equals a string, so the span is still rendered, even with an empty label.
        if (!string.Equals(Gateway.Name?.Trim(), TypeLabel, StringComparison.OrdinalIgnoreCase))
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "gw-type");
            builder.AddAttribute(16, CssScope);
            builder.AddContent(17, TypeLabel);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n        ");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "gw-row-meta");
        builder.AddAttribute(21, CssScope);
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, CssScope);
        builder.AddContent(24, Gateway.AvailableOnline ? "Cardápio online e PDV" : "Somente no PDV");
        builder.CloseElement();
        var keys = Gateway.ConfigurationKeys;
        // A null key collection and an empty one both show the warning.
        if (keys is null || keys.Count <= 0)
        {
            builder.AddMarkupContent(25, "<span class=\"gw-warn\" b-2wnxsgpvmv>Sem credenciais</span>");
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n\r\n    ");

        builder.OpenElement(27, "span");
        // Active maps to "da-status ok" and inactive to "da-status neutral".
        builder.AddAttribute(28, "class", "da-status " + (Gateway.Active ? "ok" : "neutral"));
        builder.AddAttribute(29, CssScope);
        builder.AddContent(30, Gateway.Active ? "Ativo" : "Inativo");
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n\r\n    ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "gw-row-actions");
        builder.AddAttribute(34, CssScope);

        builder.OpenComponent<SfButton>(35);
        builder.AddComponentParameter(36, "IconCss", "e-icons e-edit");
        builder.AddComponentParameter(37, "CssClass", "e-flat");
        builder.AddComponentParameter(38, "Title", "Editar credenciais");
        builder.AddComponentParameter(39, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit.InvokeAsync(Gateway)));
        builder.CloseComponent();
        builder.AddMarkupContent(40, "\r\n        ");

        builder.OpenComponent<SfButton>(41);
        // The icon and title flip with Active, so the button shows the action it will perform and
        // not the current state.
        builder.AddComponentParameter(42, "IconCss", Gateway.Active ? "e-icons e-circle-close" : "e-icons e-circle-check");
        builder.AddComponentParameter(43, "CssClass", "e-flat");
        builder.AddComponentParameter(44, "Title", Gateway.Active ? "Desativar" : "Ativar");
        builder.AddComponentParameter(45, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleActive.InvokeAsync(Gateway)));
        builder.CloseComponent();
        builder.AddMarkupContent(46, "\r\n        ");

        builder.OpenComponent<SfButton>(47);
        builder.AddComponentParameter(48, "IconCss", "e-icons e-trash");
        builder.AddComponentParameter(49, "CssClass", "e-flat e-danger");
        builder.AddComponentParameter(50, "Title", "Excluir");
        // Clicking only raises OnDelete; this component asks for no confirmation first.
        builder.AddComponentParameter(51, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete.InvokeAsync(Gateway)));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
