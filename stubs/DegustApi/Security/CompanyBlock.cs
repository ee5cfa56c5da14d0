// Stand-in for the backend API, written for RalriVan: the company block set by a /stub call.
using DegustApi.Errors;
using DegustApi.Store;
using RalriVan.Shared.Rules;

namespace DegustApi.Security;

/// <summary>
/// While the company is blocked, /api calls get 403 {message, errorCode} with the reason's code
/// (CompanyBlockRules), except what stays open to pay an overdue fee (sign-in and billing,
/// CompanyBlockRules.OpenWhileBlocked); their 2xx answers carry the X-Company-Block header. A free
/// company sends no header, which is how the app sees the block end.
/// </summary>
public sealed class CompanyBlock(RequestDelegate next)
{
    public async Task InvokeAsync(HttpContext context, DataStore store)
    {
        var path = context.Request.Path.Value ?? "";
        var reason = store.Read(s => s.Billing.Block);
        if (reason is not { } block || !path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
        {
            await next(context);
            return;
        }

        if (!CompanyBlockRules.OpenWhileBlocked(block, path))
        {
            await ApiErrors.Of(StatusCodes.Status403Forbidden, CompanyBlockRules.MessageOf(block), CompanyBlockRules.CodeOf(block))
                .ExecuteAsync(context);
            return;
        }

        context.Response.OnStarting(() =>
        {
            if (context.Response.StatusCode is >= 200 and < 300)
                context.Response.Headers[CompanyBlockRules.Header] = CompanyBlockRules.CodeOf(block);
            return Task.CompletedTask;
        });
        await next(context);
    }
}
