/*
 * Stores the API base address in app preferences under a single key, and turns a short tenant code
 * into an https URL under a fixed domain. Save normalizes its input before writing and ignores
 * blank input. BaseUrl reads the value back and treats a blank value as unset. StorageKey derives
 * a short identifier from the currently stored URL.
 */
using System.Security.Cryptography;
using System.Text;
using RalriVan.Shared.Rules;

namespace RalriVan.Services.Connection
{
    /// <summary>
    /// <see cref="IServerEndpoint"/> persistido em preferências do app.
    /// </summary>
    public class ServerEndpoint : IServerEndpoint
    {
        private const string Key = "api_base_url";

        public const string BaseDomain = "tenants.example";

        public string? BaseUrl
        {
            get
            {
                string? value = Preferences.Get(Key, null);
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
        }

        public bool IsConfigured => !string.IsNullOrWhiteSpace(BaseUrl);

        /// <summary>
        /// The URL is stripped of any trailing slash and lowercased before SHA-256 hashing, so URLs
        /// differing only in case or trailing slash share a key; only the first 12 hex characters
        /// are kept.
        /// </summary>
        public string StorageKey =>
            Convert
                .ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes((BaseUrl ?? string.Empty).TrimEnd('/').ToLowerInvariant())))
                [..12]
                .ToLowerInvariant();

        public void Save(string codeOrUrl)
        {
            string url = Normalize(codeOrUrl);
            // Blank input leaves the previously stored URL untouched instead of erasing it.
            if (url.Length == 0) return;

            Preferences.Set(Key, url);
        }

        public string Normalize(string codeOrUrl)
        {
            string input = (codeOrUrl ?? string.Empty).Trim().TrimEnd('/');
            if (input.Length == 0) return string.Empty;
            if (UrlRules.IsAbsoluteHttp(input)) return input;

            string host = input.Contains('.') ? input : $"{input}.{BaseDomain}";
            return $"https://{host}";
        }

        public void Clear() => Preferences.Remove(Key);
    }
}
