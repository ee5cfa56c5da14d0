/*
 * Throws UserFriendlyExceptions for stock handling: unknown supplies, non-positive quantities,
 * negative or unchanged counts, bad entry types, technical-sheet mistakes, missing company data
 * and shortages. Fixed texts are passed as both arguments, while helpers that take a name build
 * one message and reuse it.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class StockException
{
    [DoesNotReturn]
    public static UserFriendlyException ThrowStockItemNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Insumo não encontrado.", "Insumo não encontrado.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowQuantityMustBePositive()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "A quantidade deve ser maior que zero.", "A quantidade deve ser maior que zero.");

    /// <summary>
    /// A count may be zero, unlike the quantities checked above; only negative counts are rejected.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCountCannotBeNegative()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "A contagem não pode ser negativa.", "A contagem não pode ser negativa.");

    /// <summary>
    /// The text lists the three accepted kinds: entry, count and loss.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidEntryType()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Use entrada, contagem ou perda.", "Use entrada, contagem ou perda.");

    /// <summary>
    /// A count equal to the current balance is refused because it would produce no adjustment.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCountUnchanged()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "A contagem é igual ao saldo atual. Nada para ajustar.", "A contagem é igual ao saldo atual. Nada para ajustar.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowRecipeQuantityMustBePositive()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "A quantidade de cada insumo na ficha técnica deve ser maior que zero.", "A quantidade de cada insumo na ficha técnica deve ser maior que zero.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowRecipeStockItemNotFound()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Um dos insumos da ficha técnica não foi encontrado.", "Um dos insumos da ficha técnica não foi encontrado.");

    /// <summary>
    /// stockItemName is inserted as given, and the message says that supply appears twice in the
    /// technical sheet.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowRecipeRepeated(string stockItemName)
    {
        var message = $"O insumo {stockItemName} aparece duas vezes na ficha técnica.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowCompanyRequired()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Cadastre os dados da empresa antes de configurar o estoque.", "Cadastre os dados da empresa antes de configurar o estoque.");

    /// <summary>
    /// OutOfStock is a dedicated code, and missing is the caller's already built list of short
    /// supplies, placed after the colon.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowOutOfStock(string missing)
    {
        var message = $"Sem estoque: {missing}.";
        throw new UserFriendlyException(ErrorCode.OutOfStock, message, message);
    }
}
