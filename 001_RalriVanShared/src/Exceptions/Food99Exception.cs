/*
 * Static guards for the 99Food integration. Each method builds a Portuguese message and throws a
 * UserFriendlyException, with the same text passed as both message arguments. Most cases use
 * ErrorCode.BadRequest. The order lookup uses NotFound, the Manager key check uses Unauthorized,
 * and the courier cash check uses CashRegisterClosed. Three methods join a list of names into
 * their message, and one passes caller text through unchanged. No method checks any condition
 * itself; each only raises the error once its caller has decided to.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class Food99Exception
{
    /// <summary>
    /// DoesNotReturn tells flow analysis that code after a call is unreachable. The
    /// UserFriendlyException return type is never actually produced, but it lets a call stand where
    /// a value of that type is expected.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowNotAvailable()
    {
        const string message = "A integração com a 99Food não está disponível para esta loja.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCatalogNotEmpty()
    {
        const string message = "A importação só funciona com o PDV sem produtos e sem categorias cadastrados.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNamesTooLong(IEnumerable<string> names)
    {
        // Joins the names with a comma and a space, so ["Pizza", "Suco"] gives "Pizza, Suco". An
        // empty sequence leaves nothing between the colon and the closing period.
        var list = string.Join(", ", names);
        var message = $"Alguns nomes do cardápio da 99Food passam do tamanho aceito pelo PDV. Encurte na 99Food e importe de novo: {list}.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowProductNamesTooLong(IEnumerable<string> names)
    {
        var list = string.Join(", ", names);
        // The 180-character limit exists only in this text. Nothing here measures the names, and
        // the figure is not tied to any constant.
        var message = $"Estes produtos passam de 180 caracteres no nome, o limite da 99Food. Encurte antes de enviar: {list}.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowTooManySaleHours(IEnumerable<string> names)
    {
        var list = string.Join(", ", names);
        // As with the name limit above, the figure of three time ranges per day is plain text and
        // is not tied to a constant.
        var message = $"Estes produtos têm mais de 3 faixas de horário de venda num mesmo dia, o limite da 99Food: {list}.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNothingToImport()
    {
        const string message = "A loja não tem cardápio na 99Food para importar.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCancellationReasonRequired()
    {
        const string message = "Escolha o motivo do cancelamento na 99Food.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCancellationReasonUnavailable()
    {
        const string message = "Este motivo de cancelamento não vale para este pedido da 99Food.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCancellationDetailRequired()
    {
        const string message = "Descreva o motivo do cancelamento na 99Food.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNoCancellationRequest()
    {
        const string message = "Este pedido não tem pedido de cancelamento aguardando resposta.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderNotFound()
    {
        const string message = "Pedido da 99Food não encontrado.";
        // NotFound rather than BadRequest, because this is the only lookup failure in the class.
        throw new UserFriendlyException(ErrorCode.NotFound, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNoRefundRequest()
    {
        const string message = "Este pedido não tem pedido de reembolso aguardando resposta.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowRefundReasonRequired()
    {
        const string message = "Escolha o motivo para recusar o reembolso.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCashNotApplicable()
    {
        const string message = "Confirmar dinheiro só vale para pedido em dinheiro com entregador da 99Food.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCourierCashNeedsOpenRegister()
    {
        const string message = "Abra o caixa para receber o dinheiro do entregador.";
        // Uses CashRegisterClosed instead of BadRequest, so this case carries its own error code
        // apart from the ordinary validation failures.
        throw new UserFriendlyException(ErrorCode.CashRegisterClosed, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowEmptyOpeningHours()
    {
        const string message = "Cadastre os horários de funcionamento da loja antes de enviar à 99Food.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowPriceRuleProductNotFound()
    {
        const string message = "Produto da exceção de preço não encontrado.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowPriceRuleCategoryNotFound()
    {
        const string message = "Categoria da exceção de preço não encontrada.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowTooManyPriceRules()
    {
        // The text comes from the shared Food99ErrorMessage.TooManyPriceRulesMessage constant
        // rather than a local literal.
        throw new UserFriendlyException(ErrorCode.BadRequest,
            Food99ErrorMessage.TooManyPriceRulesMessage, Food99ErrorMessage.TooManyPriceRulesMessage);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowRejected(string message)
    {
        // Passes the caller's text through unchanged as both messages, using BadRequest. The
        // IFoodException counterpart uses ExternalServiceError instead.
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowUnauthorized()
    {
        // The only Unauthorized case in this class, raised for a rejected Manager key.
        const string message = "Chave do Manager inválida.";
        throw new UserFriendlyException(ErrorCode.Unauthorized, message, message);
    }
}
