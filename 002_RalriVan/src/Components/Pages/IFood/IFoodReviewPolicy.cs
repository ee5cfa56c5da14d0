/*
 * Renders a flat button that opens a modal Syncfusion dialog showing a review policy in
 * Portuguese: how the displayed rating is averaged, deadlines for customers and the store, and
 * what store replies may not contain. A single private flag, visible, is the only state. The
 * button sets it true, and the footer button sets it false. The dialog reads it through a two-way
 * Visible/VisibleChanged binding, which also writes back closes from the dialog itself. Apart from
 * that flag, the body is static markup plus an external link opened in a new tab.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace RalriVan.Components.Pages.IFood
{
    /// <summary>
    /// Takes no parameters and injects nothing, so every instance renders the same text; instances
    /// differ only in whether their dialog is open.
    /// </summary>
    public class IFoodReviewPolicy : ComponentBase
    {
        /// <summary>
        /// Starts false, so the dialog is hidden on first render. Handlers built with
        /// EventCallback.Factory using this as receiver make Blazor re-render the component after
        /// they run, which is how a change here reaches the dialog's Visible parameter.
        /// </summary>
        private bool visible;

        /// <summary>
        /// The first argument of every builder call is a sequence number that Blazor's diff uses to
        /// match frames between renders. Here they are fixed literals, unique within this method,
        /// so an edit should give new frames new numbers rather than renumber or reuse existing
        /// ones.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent(0, typeof(Syncfusion.Blazor.Buttons.SfButton));
            __builder.AddComponentParameter(1, "CssClass", "e-flat");
            __builder.AddComponentParameter(2, "IconCss", "e-icons e-description");
            // This handler only opens the dialog; closing is handled by the close icon and the
            // footer button.
            __builder.AddComponentParameter(3, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
            () => {
                visible = true;
            }
            )));
            __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                __builder2.AddMarkupContent(5, "Regras da avaliação");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(6, "\r\n\r\n");
            __builder.OpenComponent(7, typeof(Syncfusion.Blazor.Popups.SfDialog));
            __builder.AddComponentParameter(8, "Header", "Política de Avaliação do iFood");
            // Being modal, the dialog blocks interaction with the page behind it while open.
            __builder.AddComponentParameter(9, "IsModal", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder.AddComponentParameter(10, "ShowCloseIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            // CSS min picks the smaller width. On a 400px-wide viewport, 94vw is 376px, so the
            // dialog is 376px wide; on a 1000px viewport, 94vw is 940px, so the 520px cap applies.
            __builder.AddComponentParameter(11, "Width", "min(520px, 94vw)");
            __builder.AddComponentParameter(12, "Visible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(visible));
            // Writes the dialog's own visibility changes, such as a click on the close icon, back
            // into the field. This keeps the field and the dialog in agreement, so the next button
            // click sets a value that has actually changed.
            __builder.AddComponentParameter(13, "VisibleChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => visible = __value, visible))));
            __builder.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                __builder2.OpenComponent(15, typeof(Syncfusion.Blazor.Popups.DialogAnimationSettings));
                // With no effect set, the dialog appears and disappears without animation.
                __builder2.AddComponentParameter(16, "Effect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Syncfusion.Blazor.Popups.DialogEffect.None));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(17, "\r\n    ");
                __builder2.OpenComponent(18, typeof(Syncfusion.Blazor.Popups.DialogTemplates));
                // The body is static markup; nothing in it depends on component state, so it looks
                // the same on every open.
                __builder2.AddAttribute(19, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                    __builder3.OpenElement(20, "div");
                    __builder3.AddAttribute(21, "class", "irp");
                    // A b- prefixed attribute like this is Blazor's CSS isolation marker; it must
                    // stay on each element so the component's scoped stylesheet rules, such as irp
                    // and irp-link, apply to it.
                    __builder3.AddAttribute(22, "b-xtargshtnt");
                    __builder3.AddMarkupContent(23, "<p b-xtargshtnt>A nota exibida reflete a média ponderada das avaliações válidas publicadas nos últimos 90 dias corridos.</p>\r\n\r\n                ");
                    __builder3.AddMarkupContent(24, "<strong b-xtargshtnt>Regras e prazos</strong>\r\n                ");
                    __builder3.AddMarkupContent(25, "<ul b-xtargshtnt><li b-xtargshtnt>O cliente tem até 7 dias corridos após a compra para avaliar.</li>\r\n                    <li b-xtargshtnt>O iFood descarta avaliações fora das diretrizes; só os comentários válidos chegam à loja.</li>\r\n                    <li b-xtargshtnt>A loja tem até 5 dias corridos para responder.</li>\r\n                    <li b-xtargshtnt>O cliente tem até 5 dias corridos para revisar a nota, quando a regra de revisão se aplica.</li>\r\n                    <li b-xtargshtnt>Notas 1, 2 e 3 exigem comentário; notas 4 e 5 aceitam comentário opcional.</li>\r\n                    <li b-xtargshtnt>Nas avaliações comentadas (notas 1 a 4), se a loja responder, o cliente é avisado e pode rever a avaliação.</li>\r\n                    <li b-xtargshtnt>Avaliação pública aparece no app e conta na nota; avaliação privada só a loja vê e não conta na nota.</li></ul>\r\n\r\n                ");
                    __builder3.AddMarkupContent(26, "<strong b-xtargshtnt>O que não é permitido nas respostas da loja</strong>\r\n                ");
                    __builder3.AddMarkupContent(27, "<ul b-xtargshtnt><li b-xtargshtnt>Conteúdo comercial ou incentivo a pedidos por canais fora do iFood.</li>\r\n                    <li b-xtargshtnt>Opiniões sobre política, ética, religião, profissão ou questões sociais.</li>\r\n                    <li b-xtargshtnt>Ameaçar, intimidar ou insultar clientes, a equipe do iFood ou entregadores.</li>\r\n                    <li b-xtargshtnt>Ofensa, desrespeito, vulgaridade ou tom agressivo.</li>\r\n                    <li b-xtargshtnt>Divulgar dados pessoais do cliente (nome completo, telefone, endereço, redes sociais, e-mail).</li>\r\n                    <li b-xtargshtnt>Tentar restringir as contribuições dos clientes.</li>\r\n                    <li b-xtargshtnt>Respostas direcionadas à equipe do iFood ou comentários sobre as políticas do iFood.</li></ul>\r\n                ");
                    __builder3.AddMarkupContent(28, "<p b-xtargshtnt>Respostas que infringirem as políticas do iFood podem sofrer moderação ou até rescisão de contrato.</p>\r\n\r\n                ");
                    __builder3.AddMarkupContent(29, "<p class=\"irp-muted\" b-xtargshtnt>Versão de 28/11/2025.</p>\r\n                ");
                    __builder3.OpenElement(30, "a");
                    __builder3.AddAttribute(31, "class", "irp-link");
                    __builder3.AddAttribute(32, "href", "https://portal.ifood.com.br/evaluation-policies");
                    __builder3.AddAttribute(33, "target", "_blank");
                    // With target _blank, noopener keeps the new tab from reaching this page
                    // through window.opener, and noreferrer stops the browser from sending this
                    // page's address as the Referer.
                    __builder3.AddAttribute(34, "rel", "noopener noreferrer");
                    __builder3.AddAttribute(35, "b-xtargshtnt");
                    __builder3.AddMarkupContent(36, "Política de Avaliações do iFood");
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }
                ));
                // The footer gives a second way to close besides the header close icon.
                __builder2.AddAttribute(37, "FooterTemplate", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                    __builder3.OpenComponent(38, typeof(Syncfusion.Blazor.Buttons.SfButton));
                    __builder3.AddComponentParameter(39, "CssClass", "e-flat");
                    __builder3.AddComponentParameter(40, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                    () => {
                        // Setting false here triggers a re-render that passes false into Visible,
                        // hiding the dialog.
                        visible = false;
                    }
                    )));
                    __builder3.AddAttribute(41, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                        __builder4.AddContent(42, "Fechar");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
