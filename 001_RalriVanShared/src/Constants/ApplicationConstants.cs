/*
 * Holds the application name and the text used as the key for FluentValidation error codes.
 */
namespace RalriVan.Shared.Constants;

public static class ApplicationConstants
{
    public const string Name = "RalriVan";
    public const string FluentValidationErrorKey = "Código de erro do FluentValidation";
}
