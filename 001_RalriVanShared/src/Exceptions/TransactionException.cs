/*
 * Wraps an exception from a failed transaction in an Internal UserFriendlyException.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

[ExcludeFromCodeCoverage]
public static class TransactionException
{
    /// <summary>
    /// Passes ex along as a fourth argument, and unlike most helpers carries no [DoesNotReturn].
    /// </summary>
    public static UserFriendlyException TransactionNotExecuteException(Exception ex) 
        => throw new UserFriendlyException(ErrorCode.Internal, "A transação não pôde ser executada.", "A transação não pôde ser executada.", ex);
}
