/*
 * Builds absolute web addresses from an optional base URL and an optional candidate link, falling
 * back to a default base or a caller-given path when inputs are blank.
 */
using System;

namespace ZendaTec;

internal static class WebLinkHelper
{
    public const string DefaultBaseUrl = "https://portal.example";

    public static string NormalizeBaseUrl(string? baseUrl)
    {
        string normalized = string.IsNullOrWhiteSpace(baseUrl)
            ? DefaultBaseUrl
            : baseUrl.Trim();

        normalized = normalized.TrimEnd('/');

        return string.IsNullOrWhiteSpace(normalized)
            ? DefaultBaseUrl
            : normalized;
    }

    public static string BuildUrl(string? baseUrl, string? candidate, string fallbackPath)
    {
        string normalizedBaseUrl = NormalizeBaseUrl(baseUrl);
        string candidateValue = string.IsNullOrWhiteSpace(candidate)
            ? fallbackPath
            : candidate.Trim();

        // An already absolute candidate is returned unchanged and the base URL is ignored.
        if (Uri.TryCreate(candidateValue, UriKind.Absolute, out _))
        {
            return candidateValue;
        }

        if (string.IsNullOrWhiteSpace(candidateValue))
        {
            candidateValue = fallbackPath;
        }

        if (!candidateValue.StartsWith("/", StringComparison.Ordinal))
        {
            candidateValue = "/" + candidateValue;
        }

        return $"{normalizedBaseUrl}{candidateValue}";
    }

    /// <summary>
    /// Returns the first non-blank value, trimmed, or an empty string when none qualify.
    /// </summary>
    public static string FirstNonEmpty(params string?[] values)
    {
        foreach (string? value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }
        }

        return string.Empty;
    }
}
