/*
 * Throw helpers for the iFood integration, each building a message and throwing a
 * UserFriendlyException without returning. Most cases use BadRequest. Dispute and evidence lookups
 * use NotFound. Failures on the iFood side, such as an unreadable catalog or a rejection, use
 * ExternalServiceError. Several helpers take text from the caller, and the ones that also take a
 * reply merge it in through IFoodReplies.With before throwing.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Rules;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class IFoodException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowNotAvailable()
    {
        const string message = "A integração com o iFood não está disponível para esta loja.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCatalogNotEmpty()
    {
        const string message = "A importação só funciona com o PDV sem produtos e sem categorias cadastrados.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNothingToImport()
    {
        const string message = "A loja não tem cardápio no iFood para importar.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCatalogNotRead()
    {
        const string message = "Não foi possível ler o cardápio do iFood agora. Tente de novo em instantes.";
        // ExternalServiceError marks this as a remote failure rather than a local rule, and the
        // text invites a retry.
        throw new UserFriendlyException(ErrorCode.ExternalServiceError, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowNamesTooLong(IEnumerable<string> names)
    {
        var list = string.Join(", ", names);
        // Uses the same comma-joined list as the 99Food version, so an empty sequence leaves the
        // list blank.
        var message = $"Alguns nomes do cardápio do iFood passam do tamanho aceito pelo PDV. Encurte no iFood e importe de novo: {list}.";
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
        // Takes its shared text from IFoodErrorMessage, matching the 99Food helper, which uses its
        // own constant.
        throw new UserFriendlyException(ErrorCode.BadRequest,
            IFoodErrorMessage.TooManyPriceRulesMessage, IFoodErrorMessage.TooManyPriceRulesMessage);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowChannelPauseProductNotFound()
    {
        // Product and option lookups for a channel pause report BadRequest, not NotFound.
        const string message = "Produto da pausa por canal não encontrado.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowChannelPauseOptionNotFound()
    {
        const string message = "Opção da pausa por canal não encontrada.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowStoreNotLinked()
    {
        const string message = "Vincule a loja do iFood antes de usar esta opção.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowDisputeNotFound()
    {
        // NotFound is used here only for dispute and evidence lookups.
        const string message = "Disputa do iFood não encontrada.";
        throw new UserFriendlyException(ErrorCode.NotFound, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowDisputeEvidenceNotFound()
    {
        const string message = "Evidência da disputa não encontrada.";
        throw new UserFriendlyException(ErrorCode.NotFound, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowTrackingUnavailable()
    {
        const string message = "Rastreio disponível só com entregador iFood designado.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    /// <summary>
    /// Expression-bodied. The caller supplies the full text, which is thrown as BadRequest without
    /// change.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidDisputeAnswer(string message)
        => throw new UserFriendlyException(ErrorCode.BadRequest, message, message);

    [DoesNotReturn]
    public static UserFriendlyException ThrowPickupCodePending()
    {
        const string message = "Valide o código de coleta do entregador iFood antes de avançar o pedido.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowPauseNotRemovable(string reply)
    {
        // The fixed sentence and the iFood reply are merged by IFoodReplies.With. This stays
        // BadRequest, unlike ThrowRejected.
        var message = IFoodReplies.With("Esta pausa não pode ser removida pelo sistema.", reply);
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    /// <summary>
    /// Merges the reply the same way, then delegates to the single-argument overload, so it also
    /// ends up as ExternalServiceError.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowRejected(string message, string reply)
        => ThrowRejected(IFoodReplies.With(message, reply));

    [DoesNotReturn]
    public static UserFriendlyException ThrowRejected(string message)
    {
        // Uses ExternalServiceError, not BadRequest as the 99Food ThrowRejected does, so the
        // rejection is tagged as coming from the remote service.
        throw new UserFriendlyException(ErrorCode.ExternalServiceError, message, message);
    }
}
