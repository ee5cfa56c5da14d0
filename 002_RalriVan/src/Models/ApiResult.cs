/*
 * Wraps an API call's outcome as either a success flag with data or a failure with a message,
 * optional per-field errors and a code. From copies an ApiError into a failed result, and
 * PaginationResult holds a list of items with page numbers and counts.
 */
namespace RalriVan.Models;

public sealed record ApiError(
    string? Message,
    Dictionary<string, string>? FieldErrors = null,
    string? Code = null
);

public class ApiResult<T>
{
    public bool Success { get; set; }
    public T? Data { get; set; }
    public string? ErrorMessage { get; set; }
    public Dictionary<string, string>? FieldErrors { get; set; }
    public string? ErrorCode { get; set; }

    public static ApiResult<T> Ok(T data) => new() { Success = true, Data = data };
    /// <summary>
    /// Fail leaves FieldErrors and ErrorCode null, so use From or FailWithFields when those must be
    /// carried.
    /// </summary>
    public static ApiResult<T> Fail(string errorMessage) => new() { Success = false, ErrorMessage = errorMessage };
    public static ApiResult<T> From(ApiError error) => new()
    {
        Success = false,
        ErrorMessage = error.Message,
        FieldErrors = error.FieldErrors,
        ErrorCode = error.Code
    };

    public static ApiResult<T> FailWithFields(string errorMessage, Dictionary<string, string> fieldErrors) =>
        new() { Success = false, ErrorMessage = errorMessage, FieldErrors = fieldErrors };
}

public class PaginationResult<T>
{
    public int CurrentPage { get; set; }
    public int TotalPages { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    public List<T> Items { get; set; }
}
