/*
 * Builds dashboard links for desktop screens: NormalizeBaseUrl cleans a base address, BuildUrl
 * joins it with a candidate or fallback path unless the candidate is already absolute, and
 * FirstNonEmpty picks the first non-blank value among several sources.
 */
using System;

namespace ZendaTec.Dashboard
{
    /// <summary>
    /// Keeps desktop screens aligned with the public app/dashboard URL.
    /// </summary>
    internal static class WebLinkHelper
    {
        public const string DefaultBaseUrl = "https://dashboard.example";

        public static string NormalizeBaseUrl(string? baseUrl)
        {
            var value = string.IsNullOrWhiteSpace(baseUrl) ? DefaultBaseUrl : baseUrl!.Trim();
            // Trailing slashes are dropped so that joining with a slash-led path never doubles
            // them; a base made only of slashes trims to empty and falls back to the default.
            value = value.TrimEnd('/');
            return string.IsNullOrWhiteSpace(value) ? DefaultBaseUrl : value;
        }

        public static string BuildUrl(string? baseUrl, string? candidate, string fallbackPath)
        {
            var root = NormalizeBaseUrl(baseUrl);
            var value = string.IsNullOrWhiteSpace(candidate) ? fallbackPath : candidate!.Trim();
            // An absolute candidate is returned unchanged, and the base is ignored.
            if (Uri.TryCreate(value, UriKind.Absolute, out _))
            {
                return value;
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                value = fallbackPath;
            }

            if (!value.StartsWith("/", StringComparison.Ordinal))
            {
                value = "/" + value;
            }

            return root + value;
        }

        public static string FirstNonEmpty(params string?[] values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }

            return string.Empty;
        }
    }
}
