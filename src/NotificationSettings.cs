using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZendaTec;

/// <summary>
/// The notification and window preferences, kept in settings.json beside the language cache.
/// </summary>
public sealed class NotificationSettings
{
    public static string DefaultPath
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZendaTec", "settings.json");

    [JsonPropertyName("notify")]
    public bool Notify { get; set; } = true;

    [JsonPropertyName("sound")]
    public bool Sound { get; set; } = true;

    [JsonPropertyName("quiet_hours")]
    public bool QuietHours { get; set; }

    [JsonPropertyName("quiet_start_hour")]
    public int QuietStartHour { get; set; } = 22;

    [JsonPropertyName("quiet_end_hour")]
    public int QuietEndHour { get; set; } = 7;

    [JsonPropertyName("quiet_critical_sounds")]
    public bool QuietCriticalSounds { get; set; } = true;

    [JsonPropertyName("start_minimised")]
    public bool StartMinimised { get; set; }

    [JsonPropertyName("custom_sound_path")]
    public string? CustomSoundPath { get; set; }

    [JsonPropertyName("compact_mode")]
    public bool CompactMode { get; set; }

    /// <summary>
    /// A missing, unreadable or broken file gives the defaults.
    /// </summary>
    public static NotificationSettings Load(string path)
    {
        try
        {
            return JsonSerializer.Deserialize<NotificationSettings>(File.ReadAllText(path)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return new();
        }
    }

    public void Save(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// Quiet from the start hour (inclusive) to the end hour (exclusive), so 22 to 7 covers
    /// 22:00 to 06:59 across midnight. Switched off, or start equal to end, is never quiet.
    /// </summary>
    public static bool IsQuietAt(NotificationSettings settings, DateTime localTime)
    {
        var start = settings.QuietStartHour;
        var end = settings.QuietEndHour;
        if (!settings.QuietHours || start == end)
        {
            return false;
        }

        var hour = localTime.Hour;
        return start < end ? hour >= start && hour < end : hour >= start || hour < end;
    }
}
