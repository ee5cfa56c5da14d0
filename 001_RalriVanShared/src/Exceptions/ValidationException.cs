/*
 * Carries a structured ErrorResponse instead of a single message string.
 */
using RalriVan.Shared.Models.Errors;

namespace RalriVan.Shared.Exceptions;

public class ValidationException(ErrorResponse errorResponse) : Exception
{
    public ErrorResponse ErrorResponse { get; } = errorResponse;
}
