/*
 * Wraps HttpClient calls to a JSON API for derived services in two styles. GetJsonAsync and
 * SearchJsonAsync swallow every failure and return default or null, while SendJsonAsync,
 * GetResultAsync and DeleteJsonAsync return an ApiResult holding either the data or a message. On
 * a non-success status, the ApiResult methods pass the response to ExtractErrorAsync. It reads the
 * body as JSON and pulls out a message, per-field errors and an error code. It falls back to a
 * status-based text whenever the body is empty, unparsable or has no usable message. All
 * serialization goes through JsonConfiguration.DefaultOptions.
 */
namespace RalriVan.Services;

using RalriVan.Models;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;

using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

public abstract class BaseService
{
    protected const string ClientName = "degustApi";
    protected const string NoAuthClientName = "degustApiNoAuth";
    /// <summary>
    /// A generic field message that ExtractErrorAsync keeps as a field error but never promotes to
    /// the top-level message, so a more specific field message can win.
    /// </summary>
    private const string InvalidValue = "Valor inválido.";

    /// <summary>
    /// Returns default on a non-success status, a thrown exception or JSON that fails to
    /// deserialize, so callers cannot tell these cases apart.
    /// </summary>
    protected static async Task<T?> GetJsonAsync<T>(HttpClient client, string url)
    {
        try
        {
            var response = await client.GetAsync(url);
            if (!response.IsSuccessStatusCode)
                return default;
            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<T>(json, JsonConfiguration.DefaultOptions);
        }
        catch
        {
            return default;
        }
    }

    /// <summary>POST a list filter as JSON and hand back the page the API sent.</summary>
    protected static async Task<PaginationResult<T>?> SearchJsonAsync<T>(HttpClient client, string url, object filter)
    {
        try
        {
            var json = JsonSerializer.Serialize(filter, JsonConfiguration.DefaultOptions);
            var response = await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
                return null;
            return JsonSerializer.Deserialize<PaginationResult<T>>(
                await response.Content.ReadAsStringAsync(), JsonConfiguration.DefaultOptions);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The failure text is used only when the call throws, as a prefix to the exception's text;
    /// HTTP error responses carry the message parsed from the body instead.
    /// </summary>
    protected async Task<ApiResult<T>> SendJsonAsync<T>(HttpClient client, HttpMethod method, string url, object? body, string failure)
    {
        try
        {
            // Disposed once the method returns, after the response has been read.
            using var request = new HttpRequestMessage(method, url);
            // A null body sends the request with no content at all.
            if (body is not null)
            {
                var json = JsonSerializer.Serialize(body, JsonConfiguration.DefaultOptions);
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                return ApiResult<T>.From(await ExtractErrorAsync(response));
            var data = JsonSerializer.Deserialize<T>(
                await response.Content.ReadAsStringAsync(), JsonConfiguration.DefaultOptions);
            // A body of literal JSON null deserializes to null and is reported as an unexpected
            // reply rather than as success.
            return data is null
                ? ApiResult<T>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.")
                : ApiResult<T>.Ok(data);
        }
        catch (Exception ex)
        {
            return ApiResult<T>.Fail($"{failure} {ErrorText.Of(ex)}");
        }
    }

    /// <summary>
    /// Same contract as SendJsonAsync, for a plain GET with no body.
    /// </summary>
    protected async Task<ApiResult<T>> GetResultAsync<T>(HttpClient client, string url, string failure)
    {
        try
        {
            var response = await client.GetAsync(url);
            if (!response.IsSuccessStatusCode)
                return ApiResult<T>.From(await ExtractErrorAsync(response));
            var data = JsonSerializer.Deserialize<T>(
                await response.Content.ReadAsStringAsync(), JsonConfiguration.DefaultOptions);
            return data is null
                ? ApiResult<T>.Fail("O servidor respondeu de um jeito inesperado. Tente de novo.")
                : ApiResult<T>.Ok(data);
        }
        catch (Exception ex)
        {
            return ApiResult<T>.Fail($"{failure} {ErrorText.Of(ex)}");
        }
    }

    /// <summary>Success is the status code.</summary>
    protected async Task<ApiResult<bool>> DeleteJsonAsync(HttpClient client, string url, string failure)
    {
        try
        {
            // The body of a successful response is never read, so an empty 204 reply still yields
            // Ok(true).
            var response = await client.DeleteAsync(url);
            return response.IsSuccessStatusCode
                ? ApiResult<bool>.Ok(true)
                : ApiResult<bool>.From(await ExtractErrorAsync(response));
        }
        catch (Exception ex)
        {
            return ApiResult<bool>.Fail($"{failure} {ErrorText.Of(ex)}");
        }
    }

    /// <summary>
    /// Keeps only the message, dropping the field errors and the code.
    /// </summary>
    protected async Task<string> ExtractErrorMessageAsync(HttpResponseMessage response)
    {
        return (await ExtractErrorDetailAsync(response)).Message;
    }

    /// <summary>
    /// The message and the field errors of an error response; the whole of it is in <see cref="ApiError"/>.
    /// </summary>
    protected async Task<(string Message, Dictionary<string, string>? Fields)> ExtractErrorDetailAsync(HttpResponseMessage response)
    {
        var error = await ExtractErrorAsync(response);
        return (error.Message, error.FieldErrors);
    }

    protected async Task<ApiError> ExtractErrorAsync(HttpResponseMessage response)
    {
        // Computed before the body is read, so every exit, including the catch, has a status-based
        // message to fall back on.
        var fallback = ErrorText.ForStatus(response.StatusCode);
        try
        {
            var content = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(content))
                return new ApiError(fallback);

            using var doc = JsonDocument.Parse(content);
            var root = doc.RootElement;
            string? message = null;
            var code = ErrorCodeReader.Read(content);
            Dictionary<string, string>? fieldErrors = null;

            // The lookup ignores case, so "Message" matches too; a message that is not a JSON
            // string is ignored.
            if (TryGetProp(root, "message", out var m) && m.ValueKind == JsonValueKind.String)
                message = m.GetString();

            // The errors member may be an array of objects with property and message, or an object
            // mapping field names to a string or a string array; any other kind leaves the
            // dictionary empty, and it becomes null below.
            if (TryGetProp(root, "errors", out var errs))
            {
                // Field names compare ignoring case, and a repeated field overwrites the earlier
                // entry, so the last message per field wins.
                fieldErrors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (errs.ValueKind == JsonValueKind.Array)
                {
                    foreach (var err in errs.EnumerateArray())
                    {
                        string? property = TryGetProp(err, "property", out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;
                        string? fieldMsg = TryGetProp(err, "message", out var mm) && mm.ValueKind == JsonValueKind.String ? FieldMessage(mm.GetString()) : null;
                        if (!string.IsNullOrWhiteSpace(property) && !string.IsNullOrWhiteSpace(fieldMsg))
                            fieldErrors[property] = fieldMsg!;
                        // With no top-level message, the first field message other than
                        // InvalidValue becomes it: errors [{Email: "Valor inválido."}, {Nome:
                        // "Obrigatório"}] yields the message "Obrigatório".
                        if (string.IsNullOrWhiteSpace(message) && !string.IsNullOrWhiteSpace(fieldMsg) && fieldMsg != InvalidValue)
                            message = fieldMsg;
                    }
                }
                else if (errs.ValueKind == JsonValueKind.Object)
                {
                    foreach (var prop in errs.EnumerateObject())
                    {
                        // Only the first array entry is used; a non-string entry makes GetString
                        // throw, which drops to the catch and discards all parsed detail in favour
                        // of the fallback.
                        string? fieldMsg = prop.Value.ValueKind switch
                        {
                            JsonValueKind.Array when prop.Value.GetArrayLength() > 0 => prop.Value[0].GetString(),
                            JsonValueKind.String => prop.Value.GetString(),
                            _ => null,
                        };
                        var formattedFieldMsg = FieldMessage(fieldMsg);
                        if (!string.IsNullOrWhiteSpace(formattedFieldMsg))
                            fieldErrors[prop.Name] = formattedFieldMsg!;
                        if (string.IsNullOrWhiteSpace(message) && !string.IsNullOrWhiteSpace(formattedFieldMsg) && formattedFieldMsg != InvalidValue)
                            message = formattedFieldMsg;
                    }
                }
                // An errors member with nothing usable becomes null, so callers test for presence
                // rather than emptiness.
                if (fieldErrors.Count == 0)
                    fieldErrors = null;
            }

            return new(
                string.IsNullOrWhiteSpace(message) ? fallback : message, fieldErrors, code);
        }
        catch
        {
            // Malformed JSON or a failed read ends here with only the status text.
            return new ApiError(fallback);
        }
    }

    /// <summary>
    /// Turns a blank or whitespace-only message into null; anything else passes through unchanged.
    /// </summary>
    private static string? FieldMessage(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return null;

        return message;
    }

    /// <summary>
    /// Scans for the first property whose name matches ignoring case; a non-object element never
    /// matches, so callers can probe array items of any kind.
    /// </summary>
    private static bool TryGetProp(JsonElement obj, string name, out JsonElement value)
    {
        if (obj.ValueKind == JsonValueKind.Object)
            foreach (var prop in obj.EnumerateObject())
                if (string.Equals(prop.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    value = prop.Value;
                    return true;
                }
        value = default;
        return false;
    }
}
