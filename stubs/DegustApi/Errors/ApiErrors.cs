// Stand-in for the backend API, written for RalriVan: the error body the app parses.
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Errors;

namespace DegustApi.Errors;

/// <summary>
/// Errors go out as <see cref="ErrorResponse"/> {message, errorCode, errors[{property, message}]},
/// the body BaseService.ExtractErrorAsync reads. Status codes keep the meanings the app gives them:
/// 401 only for a missing or dead access token (it makes the app refresh), never 502-504 (they make
/// the app go offline).
/// </summary>
public static class ApiErrors
{
    /// <summary>The app's own line for a 403 (ErrorText.ForStatus).</summary>
    public const string ForbiddenMessage = "Seu usuário não tem permissão para isso.";

    /// <summary>A body that could not be read as the request the endpoint expects.</summary>
    public const string UnreadableBodyMessage = "Os dados enviados não puderam ser lidos. Confira os campos e tente de novo.";

    public static IResult Of(int status, string message, string code, IReadOnlyList<ErrorDetail>? errors = null) =>
        Results.Json(new ErrorResponse(message, code, errors), statusCode: status);

    public static IResult BadRequest(string message, params ErrorDetail[] errors) =>
        Of(StatusCodes.Status400BadRequest, message, ErrorRespondCode.BAD_REQUEST, errors.Length > 0 ? errors : null);

    public static IResult NotFound(string message) =>
        Of(StatusCodes.Status404NotFound, message, ErrorRespondCode.NOT_FOUND);

    public static IResult Conflict(string message, string code = ErrorRespondCode.CONFLICT) =>
        Of(StatusCodes.Status409Conflict, message, code);

    /// <summary>
    /// Status and errorCode for the codes the shared exceptions (UserFriendlyException) carry.
    /// Unauthorized there means "not allowed", not "signed out", so it is a 403.
    /// </summary>
    public static (int Status, string Code) Map(ErrorCode code) => code switch
    {
        ErrorCode.VersionConflict => (StatusCodes.Status409Conflict, ErrorRespondCode.VERSION_CONFLICT),
        ErrorCode.NotFound => (StatusCodes.Status404NotFound, ErrorRespondCode.NOT_FOUND),
        ErrorCode.BadRequest => (StatusCodes.Status400BadRequest, ErrorRespondCode.BAD_REQUEST),
        ErrorCode.Conflict => (StatusCodes.Status409Conflict, ErrorRespondCode.CONFLICT),
        ErrorCode.Other => (StatusCodes.Status400BadRequest, ErrorRespondCode.GENERAL_ERROR),
        ErrorCode.Unauthorized => (StatusCodes.Status403Forbidden, ErrorRespondCode.UNAUTHORIZED),
        ErrorCode.ItemAlreadyExists => (StatusCodes.Status409Conflict, ErrorRespondCode.ITEM_ALREADY_EXISTS),
        ErrorCode.UnprocessableEntity => (StatusCodes.Status422UnprocessableEntity, ErrorRespondCode.UNPROCESSABLE_ENTITY),
        ErrorCode.ExternalServiceError => (StatusCodes.Status400BadRequest, ErrorRespondCode.GENERAL_ERROR),
        ErrorCode.CashRegisterClosed => (StatusCodes.Status409Conflict, ErrorRespondCode.CASH_REGISTER_CLOSED),
        ErrorCode.TableUnavailable => (StatusCodes.Status409Conflict, ErrorRespondCode.TABLE_UNAVAILABLE),
        ErrorCode.AccountDisabled => (StatusCodes.Status403Forbidden, ErrorRespondCode.ACCOUNT_DISABLED),
        ErrorCode.OutOfStock => (StatusCodes.Status409Conflict, ErrorRespondCode.OUT_OF_STOCK),
        _ => (StatusCodes.Status500InternalServerError, ErrorRespondCode.INTERNAL_ERROR),
    };
}
