/*
 * Loads notification preferences from a settings file into the window's controls and writes them
 * back whenever a control changes. It also manages the per-user Run registry entry, the update
 * check, the team message banner, web links, compact layout, Ctrl zoom keys and shutdown.
 * InitialisePreferenceControls must run first: it fills the controls while _loadingPreferences is
 * true, so change handlers that reach SavePreferences or StartWithWindowsCheck_Changed return
 * without writing. _settings is the shared state that SavePreferences fills from the controls and
 * that ShowNotificationPolicy and IsQuietHoursActive read. The update and team-message fields are
 * filled by async _api calls and shown by the Show methods, which RefreshPreferenceTexts calls
 * again after a language change.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace ZendaTec;

/// <summary>
/// Language, notification preferences, start with Windows, update check, team message, web links,
/// compact mode, zoom keys and closing.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Values under this HKCU key name programs the shell starts at user sign-in; RunValueName is
    /// the one value this code reads, writes and deletes.
    /// </summary>
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string RunValueName = "ZendaTec";

    /// <summary>
    /// Holds defaults until InitialisePreferenceControls replaces it with the loaded file.
    /// </summary>
    private NotificationSettings _settings = new();
    // True until the saved preferences are on screen: setting the controls raises their handlers,
    // which must not save the half-loaded values back.
    private bool _loadingPreferences = true;
    /// <summary>
    /// Null hides the banner; it is set by RefreshTeamMessageAsync and cleared once the message is
    /// marked read.
    /// </summary>
    private TeamMessageDto? _teamMessage;
    /// <summary>
    /// Result of the last successful update check; when both it and _updateError are null, the
    /// status line is empty.
    /// </summary>
    private AppUpdateDto? _lastUpdate;
    private string? _updateError;
    /// <summary>
    /// Zoom factor for AccessibleContent, where 1.0 is 100%, kept between 0.8 and 2.0 in steps of
    /// 0.1.
    /// </summary>
    private double _zoom = 1.0;

    private static string CurrentVersion
        => Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";

    private void InitialisePreferenceControls()
    {
        _settings = NotificationSettings.Load(NotificationSettings.DefaultPath);

        var languages = LocalizationService.Instance.SupportedLanguages;
        LanguageBox.DisplayMemberPath = nameof(LanguageChoice.NativeName);
        LanguageBox.ItemsSource = languages;
        // Matches the current language code ignoring case; with no match nothing is selected.
        LanguageBox.SelectedItem = languages.FirstOrDefault(l => IsCurrentLanguage(l.Code));
        // Save stays off until the user picks a language other than the current one.
        SaveLanguageButton.IsEnabled = false;

        // One list each, so the two boxes do not share a current item.
        QuietStartBox.ItemsSource = QuietHourOptions();
        QuietEndBox.ItemsSource = QuietHourOptions();
        FillQuietCriticalBox();

        NotifyCheck.IsChecked = _settings.Notify;
        SoundCheck.IsChecked = _settings.Sound;
        QuietHoursCheck.IsChecked = _settings.QuietHours;
        // The stored hour is used directly as the index, since the options run from hour 0 at
        // index 0 to hour 23.
        QuietStartBox.SelectedIndex = _settings.QuietStartHour;
        QuietEndBox.SelectedIndex = _settings.QuietEndHour;
        QuietCriticalBox.SelectedIndex = GetQuietCriticalMode();
        CustomSoundPathBox.Text = _settings.CustomSoundPath ?? "";
        StartMinimizedCheck.IsChecked = _settings.StartMinimised;
        // Subscribed after IsChecked is set, so the initial value raises no save.
        StartMinimizedCheck.Checked += NotificationPreference_Changed;
        StartMinimizedCheck.Unchecked += NotificationPreference_Changed;
        CompactModeCheck.IsChecked = _settings.CompactMode;
        // Start-with-Windows reflects the registry entry, not the settings file.
        StartWithWindowsCheck.IsChecked = IsRegisteredAtStartup();
        // From here on, control changes are written back.
        _loadingPreferences = false;

        if (_settings.StartMinimised)
        {
            WindowState = WindowState.Minimized;
        }
        AboutVersionValueText.Text = CurrentVersion;
        RefreshPreferenceTexts();
    }

    /// <summary>
    /// Sets again every text this part shows, in the current language.
    /// </summary>
    private void RefreshPreferenceTexts()
    {
        ShowNotificationPolicy();
        ShowStartupStatus();
        ShowUpdateStatus();
        ShowTeamMessage();
    }

    /// <summary>
    /// Twenty-four options whose value is the hour as text and whose label is padded, e.g. hour 7
    /// gives "07:00".
    /// </summary>
    private static List<QuietHourOption> QuietHourOptions()
        => Enumerable.Range(0, 24).Select(h => new QuietHourOption(h.ToString(), $"{h:00}:00")).ToList();

    private void FillQuietCriticalBox()
    {
        // Replacing ItemsSource clears the selection, which would save QuietCriticalSounds as true
        // through SavePreferences; the guard blocks that, and restoring the old flag keeps loading
        // in force when called from InitialisePreferenceControls.
        var wasLoading = _loadingPreferences;
        _loadingPreferences = true;
        var selected = QuietCriticalBox.SelectedIndex;
        QuietCriticalBox.ItemsSource = new[]
        {
            new NotificationSoundOption("0", L.T("Notification_QuietCriticalSound")),
            new NotificationSoundOption("1", L.T("Notification_QuietSilenceAll"))
        };
        QuietCriticalBox.SelectedIndex = selected;
        _loadingPreferences = wasLoading;
    }

    private static bool IsCurrentLanguage(string code)
        => string.Equals(code, LocalizationService.Instance.CurrentCode, StringComparison.OrdinalIgnoreCase);

    private void LanguageBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        => SaveLanguageButton.IsEnabled = LanguageBox.SelectedItem is LanguageChoice choice && !IsCurrentLanguage(choice.Code);

    private void SaveLanguageButton_Click(object sender, RoutedEventArgs e)
    {
        if (LanguageBox.SelectedItem is not LanguageChoice choice)
        {
            return;
        }

        // The language is applied first so every L.T call in the refresh steps below returns text
        // in the new language.
        LocalizationService.Instance.Apply(choice.Code);
        SaveLanguageButton.IsEnabled = false;
        UiLocalizer.Refresh(this);
        RefreshLocalisedWindowTexts();
        ApplyAlertAndActivityFilters();
        // Started without waiting, so the detail pane reloads in the background.
        _ = LoadDetailForSelectedAsync(null);
        // Rebuilt so its two labels appear in the new language while the chosen index is kept.
        FillQuietCriticalBox();
        RefreshPreferenceTexts();
        LanguageStatusText.Text = L.T("Language_Saved");
    }

    /// <summary>
    /// Checked against local time.
    /// </summary>
    private bool IsQuietHoursActive() => NotificationSettings.IsQuietAt(_settings, DateTime.Now);

    /// <summary>0 = critical alerts still sound in quiet hours; 1 = quiet hours silence everything.</summary>
    private int GetQuietCriticalMode() => _settings.QuietCriticalSounds ? 0 : 1;

    /// <summary>
    /// Plays the custom file if the path is set and exists, else the system exclamation sound; any
    /// failure is logged, never thrown.
    /// </summary>
    private void PlayNotificationSound()
    {
        var path = _settings.CustomSoundPath;
        try
        {
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                new SoundPlayer(path).Play();
            }
            else
            {
                SystemSounds.Exclamation.Play();
            }
        }
        catch (Exception ex)
        {
            Log($"Notification sound failed. path={path}; error={ex.Message}");
        }
    }

    private void NotificationPreference_Changed(object sender, RoutedEventArgs e) => SavePreferences();

    private void NotificationPreference_SelectionChanged(object sender, SelectionChangedEventArgs e) => SavePreferences();

    private void NotificationsExpander_Expanded(object sender, RoutedEventArgs e)
    {
        ShowNotificationPolicy();
        SidebarExpander_Changed(sender, e);
    }

    /// <summary>
    /// Reads the controls into the settings and writes the file; nothing while loading.
    /// </summary>
    private void SavePreferences()
    {
        if (_loadingPreferences)
        {
            return;
        }

        _settings.Notify = NotifyCheck.IsChecked == true;
        _settings.Sound = SoundCheck.IsChecked == true;
        _settings.QuietHours = QuietHoursCheck.IsChecked == true;
        // No selection gives index -1, which is stored as hour 0.
        _settings.QuietStartHour = Math.Max(0, QuietStartBox.SelectedIndex);
        _settings.QuietEndHour = Math.Max(0, QuietEndBox.SelectedIndex);
        // Any index but 1, including no selection, keeps critical sounds on in quiet hours.
        _settings.QuietCriticalSounds = QuietCriticalBox.SelectedIndex != 1;
        _settings.StartMinimised = StartMinimizedCheck.IsChecked == true;
        // Blank text is stored as null, so PlayNotificationSound falls back to the system sound.
        _settings.CustomSoundPath = string.IsNullOrWhiteSpace(CustomSoundPathBox.Text) ? null : CustomSoundPathBox.Text;
        _settings.CompactMode = CompactModeCheck.IsChecked == true;
        // Only IO and access errors are caught; the in-memory settings stay updated even when the
        // file is not written.
        try
        {
            _settings.Save(NotificationSettings.DefaultPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log($"Preferences not saved. error={ex.Message}");
        }
        ShowNotificationPolicy();
    }

    private void ShowNotificationPolicy()
    {
        // The quiet-hours controls are editable only while quiet hours are switched on.
        QuietHoursPanel.IsEnabled = _settings.QuietHours;
        // Equal start and end hours, e.g. 22 to 22, read as no quiet hours even with the box
        // ticked.
        var quiet = _settings.QuietHours && _settings.QuietStartHour != _settings.QuietEndHour
            ? L.F("Notification_QuietRange", $"{_settings.QuietStartHour:00}:00", $"{_settings.QuietEndHour:00}:00",
                L.T(_settings.QuietCriticalSounds ? "Notification_QuietCriticalSound" : "Notification_QuietSilenceAll"))
            : L.T("Common_No");
        NotificationPolicyText.Text = L.F("Notification_Policy", YesNo(_settings.Notify), YesNo(_settings.Sound), quiet);
    }

    private static string YesNo(bool value) => L.T(value ? "Common_Yes" : "Common_No");

    private void CustomSoundBrowseButton_Click(object sender, RoutedEventArgs e)
    {
        // Title and file-type filter both come from the localisation tables.
        var dialog = new OpenFileDialog { Title = L.T("FileDialog_ChooseSound"), Filter = L.T("FileDialog_SoundFilter") };
        if (dialog.ShowDialog(this) == true)
        {
            CustomSoundPathBox.Text = dialog.FileName;
            // The choice is saved straight away rather than waiting for the text box to change.
            SavePreferences();
        }
    }

    private void CustomSoundTestButton_Click(object sender, RoutedEventArgs e) => PlayNotificationSound();

    private void CustomSoundClearButton_Click(object sender, RoutedEventArgs e)
    {
        CustomSoundPathBox.Text = "";
        SavePreferences();
    }

    private bool IsRegisteredAtStartup()
    {
        try
        {
            // Opened read-only; a missing key yields null and so false.
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath);
            return key?.GetValue(RunValueName) is not null;
        }
        catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException or IOException)
        {
            Log($"Startup entry not readable. error={ex.Message}");
            return false;
        }
    }

    private void ShowStartupStatus()
        => StartupStatusText.Text = L.T(StartWithWindowsCheck.IsChecked == true ? "Startup_On" : "Startup_OffManual");

    /// <summary>
    /// Writes or removes the Run value to match the check box; errors appear in the status text in
    /// place of the normal startup message.
    /// </summary>
    private void StartWithWindowsCheck_Changed(object sender, RoutedEventArgs e)
    {
        if (_loadingPreferences)
        {
            return;
        }

        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true)
                ?? throw new InvalidOperationException(L.T("Runtime_StartupRegistryUnavailable"));
            if (StartWithWindowsCheck.IsChecked == true)
            {
                var program = Environment.ProcessPath
                    ?? throw new InvalidOperationException(L.T("Runtime_StartupExecutableUnknown"));
                // Quoted so a path containing spaces starts as one command.
                key.SetValue(RunValueName, $"\"{program}\"");
            }
            else
            {
                // Unchecking when no entry exists is not an error.
                key.DeleteValue(RunValueName, throwOnMissingValue: false);
            }
            ShowStartupStatus();
        }
        catch (Exception ex) when (ex is InvalidOperationException or SecurityException or UnauthorizedAccessException or IOException)
        {
            StartupStatusText.Text = L.F("Dialog_StartupSettingFailed", ex.Message);
        }
    }

    private async Task CheckForUpdateAsync(CancellationToken ct)
    {
        UpdateStatusText.Text = L.T("Update_Checking");
        try
        {
            // A successful check clears any earlier error.
            _lastUpdate = await _api.AppUpdateAsync(CurrentVersion, ct);
            _updateError = null;
        }
        catch (Exception ex) when (IsServiceCallFailure(ex) && !ct.IsCancellationRequested)
        {
            _lastUpdate = null;
            _updateError = ex.Message;
            Log($"Update check failed. error={ex.Message}");
        }
        ShowUpdateStatus();
    }

    private void ShowUpdateStatus()
    {
        var update = _lastUpdate;
        // No result shows the error or nothing; a required update takes precedence over an
        // available one, otherwise the latest-version text appears.
        UpdateStatusText.Text = update is null
            ? _updateError is null ? "" : L.F("Update_CheckFailed", _updateError)
            : update.IsUpdateRequired
                ? L.F("Update_RequiredStatus", update.LatestVersion,
                    WebLinkHelper.FirstNonEmpty(update.RequiredMessage, L.T("Update_NoLongerSupported")))
                : update.IsUpdateAvailable ? L.F("Update_AvailableStatus", update.LatestVersion) : L.T("Update_LatestVersion");
        // The download button shows only when a result offers an available or required update.
        UpdateDownloadButton.Visibility = update is not null && (update.IsUpdateAvailable || update.IsUpdateRequired)
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void UpdateDownloadButton_Click(object sender, RoutedEventArgs e)
    {
        // DownloadUrl is preferred over InstallerUrl; the empty check shows FirstNonEmpty returns
        // an empty string when both are blank.
        var url = WebLinkHelper.FirstNonEmpty(_lastUpdate?.DownloadUrl, _lastUpdate?.InstallerUrl);
        if (url.Length == 0)
        {
            UpdateStatusText.Text = L.T("Update_NoDownload");
            return;
        }
        OpenInBrowser(url);
    }

    private async Task RefreshTeamMessageAsync(CancellationToken ct)
    {
        try
        {
            _teamMessage = await _api.TeamMessageAsync(ct);
        }
        catch (Exception ex) when (IsServiceCallFailure(ex))
        {
            Log($"Team message not loaded. error={ex.Message}");
            return;
        }
        ShowTeamMessage();
    }

    private void ShowTeamMessage()
    {
        var message = _teamMessage;
        TeamMessageBanner.Visibility = message is null ? Visibility.Collapsed : Visibility.Visible;
        if (message is null)
        {
            return;
        }

        TeamMessageSubjectText.Text = WebLinkHelper.FirstNonEmpty(message.Subject, L.T("Team_Message"));
        // Sender name and time fall back to localised text when missing.
        TeamMessageMetaText.Text = L.F("Team_MetaOne",
            WebLinkHelper.FirstNonEmpty(message.SenderName, L.T("Team_YourTeam")),
            TimeDisplay.FormatTimestamp(message.CreatedAt, L.T("Common_NotAvailable")));
        TeamMessageBodyText.Text = message.Body ?? "";
    }

    private void TeamMessageOpenButton_Click(object sender, RoutedEventArgs e)
    {
        if (_teamMessage is { } message)
        {
            OpenInBrowser(WebLinkHelper.BuildUrl(_webAppBaseUrl, message.WebUrl, "/messages"));
        }
    }

    private async void TeamMessageReadButton_Click(object sender, RoutedEventArgs e)
    {
        if (_teamMessage is not { } message)
        {
            return;
        }

        try
        {
            // Uses the session token if a session exists, else no cancellation.
            var result = await _api.MarkTeamMessageReadAsync(message.Id, _sessionCts?.Token ?? CancellationToken.None);
            // A refused request keeps the banner and shows the reason in its meta line.
            if (!result.Ok)
            {
                TeamMessageMetaText.Text = L.F("Team_CouldNotMarkRead", WebLinkHelper.FirstNonEmpty(result.Message, L.T("Common_UnknownError")));
                return;
            }
            // Clearing the field then redrawing hides the banner.
            _teamMessage = null;
            ShowTeamMessage();
        }
        catch (Exception ex) when (IsServiceCallFailure(ex))
        {
            TeamMessageMetaText.Text = L.F("Team_CouldNotMarkRead", ex.Message);
        }
    }

    private static void OpenInBrowser(string url)
    {
        try
        {
            // Shell execution opens the URL in the default browser; failures are only traced.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            Trace.TraceWarning($"Could not open {url}: {ex.Message}");
        }
    }

    /// <summary>
    /// Each web button opens a path under _webAppBaseUrl.
    /// </summary>
    private void OpenWebPage(string path) => OpenInBrowser(WebLinkHelper.BuildUrl(_webAppBaseUrl, null, path));

    private void OpenTalvozaButton_Click(object sender, RoutedEventArgs e) => OpenWebPage("/");

    private void OpenOrgAlertsButton_Click(object sender, RoutedEventArgs e) => OpenWebPage("/alerts");

    private void OpenOrgAgentsButton_Click(object sender, RoutedEventArgs e) => OpenWebPage("/agents");

    private void OpenOrgLogsButton_Click(object sender, RoutedEventArgs e) => OpenWebPage("/logs");

    private void FooterWillowLink_Click(object sender, RoutedEventArgs e) => OpenWebPage("/");

    private void CompactModeCheck_Changed(object sender, RoutedEventArgs e)
    {
        var compact = CompactModeCheck.IsChecked == true;
        foreach (var card in HomeSummaryCardsPanel.Children.OfType<Border>())
        {
            // Compact cards are 150 wide instead of 190.
            card.Width = compact ? 150 : 190;
        }
        // Compact mode also hides the header status strip and summary line.
        var secondary = compact ? Visibility.Collapsed : Visibility.Visible;
        HeaderStatusStripPanel.Visibility = secondary;
        SummaryText.Visibility = secondary;
        SavePreferences();
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Any combination holding Ctrl counts, including Ctrl+Shift.
        if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
        {
            return;
        }

        // Plus keys step up, minus keys step down and 0 resets to 100%; other keys leave zoom
        // alone.
        double? zoom = e.Key switch
        {
            Key.OemPlus or Key.Add => _zoom + 0.1,
            Key.OemMinus or Key.Subtract => _zoom - 0.1,
            Key.D0 or Key.NumPad0 => 1.0,
            _ => null
        };
        if (zoom is null)
        {
            return;
        }

        // Rounding removes floating drift, e.g. 1.0 + 0.1 + 0.1 becomes 1.2, and clamping holds
        // 0.8 - 0.1 at 0.8 and 2.0 + 0.1 at 2.0.
        _zoom = Math.Round(Math.Clamp(zoom.Value, 0.8, 2.0), 1);
        AccessibleContent.LayoutTransform = new ScaleTransform(_zoom, _zoom);
        // Marking the key handled stops it reaching the focused control.
        e.Handled = true;
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        // Settings are saved before polling stops and the session is cancelled, so the last
        // control values are written.
        SavePreferences();
        _pollTimer?.Stop();
        _sessionCts?.Cancel();
        _trayIcon?.Dispose();
    }
}
