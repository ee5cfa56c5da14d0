/*
 * Logs outgoing HTTP responses and failures without changing them: statuses of 500 and above log
 * as errors, other non-success statuses except 401 log as warnings, and thrown exceptions log as
 * warnings before being rethrown.
 */
using System.Net;
using Microsoft.Extensions.Logging;

namespace RalriVan.Handlers;

public class ApiLogHandler : DelegatingHandler
{
    private readonly ILogger<ApiLogHandler> _logger;

    public ApiLogHandler(ILogger<ApiLogHandler> logger)
    {
        _logger = logger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var path = request.RequestUri?.AbsolutePath;
        try
        {
            var response = await base.SendAsync(request, cancellationToken);

            // For example, a 503 logs an error, a 404 logs a warning, and a 401 or any 2xx logs
            // nothing.
            if ((int)response.StatusCode >= 500)
                _logger.LogError("{Method} {Path} respondeu {Status}.", request.Method, path, (int)response.StatusCode);
            else if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Unauthorized)
                _logger.LogWarning("{Method} {Path} respondeu {Status}.", request.Method, path, (int)response.StatusCode);

            return response;
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // When the caller's token is cancelled, the exception skips this catch and propagates
            // with no log entry.
            _logger.LogWarning("{Method} {Path} falhou: {Message}", request.Method, path, ex.Message);
            throw;
        }
    }
}
