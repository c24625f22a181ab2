/*
 * Checks the quiet-hours rule of NotificationSettings and the defaults Load falls back to. Each
 * test instance gets its own temporary folder, deleted with its contents in Dispose, so settings
 * files never collide between tests.
 */
using Xunit;

namespace ZendaTec.Tests;

public sealed class NotificationSettingsTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("zt-settings-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// The window includes the start hour and excludes the end hour. When start is greater than end
    /// it wraps past midnight, so 22 to 7 covers 22:30 and 00:30 but not 07:30 or 21:30.
    /// </summary>
    [Theory]
    [InlineData(9, 17, 9, true)]    // start hour is quiet
    [InlineData(9, 17, 17, false)]  // end hour is not
    [InlineData(9, 17, 8, false)]
    [InlineData(22, 7, 22, true)]   // span crossing midnight
    [InlineData(22, 7, 0, true)]
    [InlineData(22, 7, 7, false)]
    [InlineData(22, 7, 21, false)]
    [InlineData(8, 8, 8, false)]    // start equal to end: no quiet hours
    public void QuietHoursRule(int start, int end, int hour, bool quiet)
    {
        var settings = new NotificationSettings { QuietHours = true, QuietStartHour = start, QuietEndHour = end };
        var at = new DateTime(2025, 3, 1, hour, 30, 0);
        Assert.Equal(quiet, NotificationSettings.IsQuietAt(settings, at));

        // With QuietHours off, no hour counts as quiet whatever the window.
        settings.QuietHours = false;
        Assert.False(NotificationSettings.IsQuietAt(settings, at));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{ not json")]
    [InlineData("null")]
    public void MissingOrBrokenFileGivesDefaults(string? content)
    {
        var path = Path.Combine(_folder, "settings.json");
        // Null means no file at all. The other two cases write broken JSON and a literal JSON
        // null, and both must give the same defaults as a missing file.
        if (content is not null)
        {
            File.WriteAllText(path, content);
        }

        var settings = NotificationSettings.Load(path);

        Assert.True(settings.Notify);
        Assert.True(settings.Sound);
        Assert.False(settings.QuietHours);
        Assert.Equal(22, settings.QuietStartHour);
        Assert.Equal(7, settings.QuietEndHour);
        Assert.True(settings.QuietCriticalSounds);
        Assert.Null(settings.CustomSoundPath);
    }
}
