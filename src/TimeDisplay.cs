using System.Globalization;

namespace ZendaTec;

/// <summary>
/// Shows the service's ISO-8601 timestamps in the viewer's local time and current culture.
/// </summary>
public static class TimeDisplay
{
    public static string ViewerTimeZoneId => TimeZoneInfo.Local.Id;

    public static string NowClock() => DateTime.Now.ToString("t", CultureInfo.CurrentCulture);

    /// <summary>
    /// Blank gives missingText; text that is not a timestamp is shown as given.
    /// </summary>
    public static string FormatTimestamp(string? value, string missingText)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return missingText;
        }

        return Parse(value) is { } parsed ? parsed.ToLocalTime().ToString("g", CultureInfo.CurrentCulture) : value;
    }

    /// <summary>
    /// An ISO-8601 timestamp, UTC when it names no offset; null when blank or not a timestamp.
    /// </summary>
    public static DateTimeOffset? Parse(string? value)
        => DateTimeOffset.TryParse(value?.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed) ? parsed : null;
}
