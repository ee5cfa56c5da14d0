// Stand-in for the backend API, written for RalriVan: exceptions turned into the error body.
using RalriVan.Shared.Constants;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Errors;

namespace DegustApi.Errors;

/// <summary>
/// Endpoints report business errors the way the real backend does, by throwing the shared
/// exceptions (AuthException.ThrowLoginUnsuccessful(), ...); this turns them into an
/// <see cref="ErrorResponse"/>. A body the endpoint cannot bind (RouteHandlerOptions.ThrowOnBadRequest)
/// becomes a 400 with the same shape.
/// </summary>
public sealed class ErrorHandling(RequestDelegate next, ILogger<ErrorHandling> logger)
{
    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            await next(context);
        }
        catch (Exception ex) when (!context.Response.HasStarted && !context.RequestAborted.IsCancellationRequested)
        {
            var result = ex switch
            {
                UserFriendlyException e => FromCode(e),
                ValidationException e => Results.Json(
                    e.ErrorResponse with { ErrorCode = e.ErrorResponse.ErrorCode ?? ErrorRespondCode.BAD_REQUEST },
                    statusCode: StatusCodes.Status400BadRequest),
                BadHttpRequestException e => ApiErrors.Of(e.StatusCode, ApiErrors.UnreadableBodyMessage, ErrorRespondCode.BAD_REQUEST),
                _ => Unexpected(ex, context),
            };
            await result.ExecuteAsync(context);
        }
    }

    private static IResult FromCode(UserFriendlyException e)
    {
        var (status, code) = ApiErrors.Map(e.ErrorCode);
        return ApiErrors.Of(status, e.UserFriendlyMessage, code);
    }

    private IResult Unexpected(Exception ex, HttpContext context)
    {
        logger.LogError(ex, "Erro em {Method} {Path}", context.Request.Method, context.Request.Path);
        return ApiErrors.Of(StatusCodes.Status500InternalServerError, ErrorMessage.InternalError, ErrorRespondCode.INTERNAL_ERROR);
    }
}
