/*
 * Turns a failed iFood HTTP response into an HttpRequestException subtype that keeps the status
 * code, the raw body, and any error code and message found in the body. FromAsync reads the body,
 * ReadError searches the JSON for those two fields, and the constructor builds the exception
 * message from them. A separate UserFriendlyException covers the case where iFood blocks this
 * server.
 */
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Exceptions;

public sealed partial class IFoodApiException : HttpRequestException
{
    public string? ErrorCode { get; }
    public string? ErrorMessage { get; }
    public string Body { get; }

    /// <summary>
    /// The message uses the parsed error message first, then the code, then the raw body. Status
    /// 404 with code "X" and no message gives "iFood op falhou (404): X".
    /// </summary>
    public IFoodApiException(string operation, HttpStatusCode statusCode, string? errorCode, string? errorMessage, string body)
        : base($"iFood {operation} falhou ({(int)statusCode}): {errorMessage ?? errorCode ?? body}", null, statusCode)
    {
        ErrorCode = errorCode;
        ErrorMessage = errorMessage;
        Body = body;
    }

    public static async Task<IFoodApiException> FromAsync(string operation, HttpResponseMessage response, CancellationToken cancellationToken)
    {
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var (errorCode, errorMessage) = ReadError(body);
        return new IFoodApiException(operation, response.StatusCode, errorCode, errorMessage, body);
    }

    private static (string? ErrorCode, string? ErrorMessage) ReadError(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            var root = document.RootElement;
            // Array, string and other non-object bodies yield no fields. Empty or unparsable
            // bodies reach the JsonException catch and get the same (null, null) result.
            if (root.ValueKind != JsonValueKind.Object)
                return (null, null);

            // A nested "error" object is searched first. For example,
            // {"error":{"code":"C","message":"M"}} gives ("C","M"), while {"error":"bad"} keeps
            // the root and yields message "bad".
            var detail = root.TryGetProperty("error", out var nested) && nested.ValueKind == JsonValueKind.Object
                ? nested
                : root;
            return (Text(detail, "code") ?? Text(detail, "error_code") ?? Text(root, "error_code"),
                Text(detail, "message") ?? Text(root, "errorMessage") ?? Text(root, "error"));
        }
        catch (JsonException)
        {
            return (null, null);
        }
    }

    private static string? Text(JsonElement element, string name)
    {
        // Only a present, non-blank JSON string counts, so a number or object under the key falls
        // through to the next name in the chain.
        return element.TryGetProperty(name, out var value)
                   && value.ValueKind == JsonValueKind.String
                   && !string.IsNullOrWhiteSpace(value.GetString())
            ? value.GetString()
            : null;
    }
}

public sealed class IFoodEdgeBlockedException : UserFriendlyException
{
    public IFoodEdgeBlockedException()
        : base(ErrorCode.ExternalServiceError,
            "O iFood bloqueou temporariamente as chamadas deste servidor. Tente de novo em alguns minutos.",
            "O iFood bloqueou temporariamente as chamadas deste servidor. Tente de novo em alguns minutos.")
    {
    }
}
