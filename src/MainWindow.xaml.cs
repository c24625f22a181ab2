/*
 * Keeps the dashboard's monitor rows, alert sounds and overview counts in step with data from the
 * server. RefreshCompanionOverviewAsync fetches the scoped overview and reloads the lists, then
 * passes the server stats to UpdateCompanionSummaryFromLocalLists, which merges them with the
 * local row collections and writes every summary text. The two sound handlers compare per-id
 * fingerprints against stored dictionaries: their first call only seeds the baseline, and later
 * calls pick at most one candidate. RebuildMonitorRowsWithActiveAlertMetadata replaces monitor
 * rows in place and then restores references and selection by id.
 */
using System.Media;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using WpfMouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace ZendaTec;

public partial class MainWindow
{
    /// <summary>
    /// Rebuilds every row in _monitors at its current index so that each carries its current active
    /// alert, owner badge palette index and agent. Row order and count are kept.
    /// </summary>
    private void RebuildMonitorRowsWithActiveAlertMetadata()
    {
        if (_monitors.Count == 0)
        {
            return;
        }

        // The selected id is captured only while the detail panel is visible. The value 0 means
        // there is nothing to restore, which the later checks test as greater than 0.
        long selectedMonitorId = MonitorDetailPanel.Visibility == Visibility.Visible
            && MonitorsList.SelectedItem is MonitorRowView selected
            ? selected.Source.Id
            : 0;

        // Sources are copied out first because the loop below overwrites _monitors[index] while it
        // reads by the same index.
        var sources = _monitors.Select(row => row.Source).ToList();
        var paletteIndexes = MonitorRowView.BuildOwnerBadgePaletteIndexes(sources);
        var activeAlertByMonitorId = BuildActiveAlertByMonitorId();
        // Agents with an id of 0 or less are dropped. Duplicate ids keep their first entry, so
        // ToDictionary cannot throw on a repeated key.
        var agentsById = _agents
            .Select(row => row.Source)
            .Where(agent => agent.Id > 0)
            .GroupBy(agent => agent.Id)
            .ToDictionary(group => group.Key, group => group.First());

        if (selectedMonitorId > 0)
        {
            // The flag is raised only when a selection will be restored. The finally block lowers
            // it even if a step throws.
            _preservingMonitorDetailSelection = true;
        }

        try
        {
            for (var index = 0; index < sources.Count; index++)
            {
                var monitor = sources[index];
                var paletteIndex = MonitorRowView.FindOwnerBadgePaletteIndex(monitor, paletteIndexes);
                activeAlertByMonitorId.TryGetValue(monitor.Id, out var activeAlert);
                // A monitor with no AgentId looks up key 0. That key is never present because of
                // the id filter above, so its agent stays null.
                agentsById.TryGetValue(monitor.AgentId ?? 0, out var agent);
                _monitors[index] = new MonitorRowView(monitor, _signedInUserId, _webAppBaseUrl, paletteIndex, activeAlert, agent);
            }

            // _problemMonitors still holds the old row objects, so each one is swapped for the new
            // row with the same id. Ids no longer found keep their old row.
            for (var index = 0; index < _problemMonitors.Count; index++)
            {
                var monitorId = _problemMonitors[index].Source.Id;
                var refreshed = _monitors.FirstOrDefault(row => row.Source.Id == monitorId);
                if (refreshed is not null)
                {
                    _problemMonitors[index] = refreshed;
                }
            }

            ApplyInventoryScopeFilters();

            // The selection is restored by id because the previously selected row instance is no
            // longer in the list.
            if (selectedMonitorId > 0)
            {
                var refreshedSelection = _monitors.FirstOrDefault(row => row.Source.Id == selectedMonitorId);
                if (refreshedSelection is not null)
                {
                    MonitorsList.SelectedItem = refreshedSelection;
                    MonitorsList.ScrollIntoView(refreshedSelection);
                }
            }
        }
        finally
        {
            _preservingMonitorDetailSelection = false;
        }
    }

    /// <summary>
    /// Decides whether a batch of active alerts should make a sound. The first call records
    /// fingerprints silently. Later, a warning or critical alert qualifies when its incident id is
    /// new, or when its fingerprint's first field changed to CRITICAL. Only the lowest
    /// ActiveSortRank candidate plays; on ties the earlier alert wins because the comparison is
    /// strict.
    /// </summary>
    private void HandleActiveIncidentSoundState(IReadOnlyList<AlertEventDto> activeAlerts)
    {
        var current = new Dictionary<long, string>();
        AlertEventDto? soundCandidate = null;
        var soundReason = string.Empty;

        foreach (var alert in activeAlerts)
        {
            // Alerts without a positive incident id are neither tracked nor sounded. If an id
            // repeats, the later fingerprint overwrites the earlier one.
            if (alert.IncidentId <= 0)
            {
                continue;
            }

            var fingerprint = BuildActiveIncidentSoundFingerprint(alert);
            current[alert.IncidentId] = fingerprint;

            if (!_activeIncidentSoundBaselineReady)
            {
                continue;
            }

            var isProblem = IsActiveSoundProblem(alert);
            var hasPrevious = _activeIncidentSoundFingerprints.TryGetValue(alert.IncidentId, out var previous);
            var isNew = !hasPrevious;
            // Example: a previous fingerprint starting "WARNING|" and a current one starting
            // "CRITICAL|" counts as an escalation. Changes in the state or opened fields alone
            // never qualify.
            var escalatedToCritical = hasPrevious
                && !StartsWithCriticalFingerprint(previous!)
                && StartsWithCriticalFingerprint(fingerprint);

            if (isProblem && (isNew || escalatedToCritical))
            {
                var reason = isNew ? "new active incident" : "critical escalation";
                if (soundCandidate is null || ActiveSortRank(alert) < ActiveSortRank(soundCandidate))
                {
                    soundCandidate = alert;
                    soundReason = reason;
                }
            }
        }

        if (!_activeIncidentSoundBaselineReady)
        {
            ReplaceActiveIncidentSoundBaseline(current);
            _activeIncidentSoundBaselineReady = true;
            Log($"Active incident sound baseline seeded silently. count={current.Count}; ids={string.Join(",", current.Keys.OrderBy(v => v))}");
            return;
        }

        // The baseline is replaced before the sound is attempted. Incidents that disappeared are
        // forgotten and count as new if they return, and a sound blocked by the cooldown is not
        // retried on the next call.
        ReplaceActiveIncidentSoundBaseline(current);

        if (soundCandidate is not null)
        {
            PlayActiveIncidentArrivalSound(soundCandidate, soundReason);
        }
    }

    /// <summary>
    /// Entries are copied into the existing field dictionary rather than replacing it, so the same
    /// instance stays in use.
    /// </summary>
    private void ReplaceActiveIncidentSoundBaseline(Dictionary<long, string> current)
    {
        _activeIncidentSoundFingerprints.Clear();
        foreach (var kv in current)
        {
            _activeIncidentSoundFingerprints[kv.Key] = kv.Value;
        }
    }

    /// <summary>
    /// Builds "severity|state|opened". Severity falls back through rule level, monitor status,
    /// latest result status and alert status to "ALERT". State falls back to "UNKNOWN".
    /// </summary>
    private static string BuildActiveIncidentSoundFingerprint(AlertEventDto alert)
    {
        var severity = NormalizeAlertText(alert.Severity ?? alert.Rule?.Level ?? alert.Monitor?.Status ?? alert.LatestResult?.Status ?? alert.Status, "ALERT");
        var state = NormalizeAlertText(alert.LatestResult?.Status ?? alert.Monitor?.Status ?? alert.Status, "UNKNOWN");
        var opened = alert.OpenedAt ?? alert.Incident?.OpenedAt ?? alert.EventTime ?? "";
        return string.Join("|", new[] { severity, state, opened });
    }

    /// <summary>
    /// The prefix test ignores case. A blank fingerprint never counts as critical.
    /// </summary>
    private static bool StartsWithCriticalFingerprint(string fingerprint)
        => !string.IsNullOrWhiteSpace(fingerprint)
            && fingerprint.StartsWith("CRITICAL|", StringComparison.OrdinalIgnoreCase);

    private static bool IsActiveSoundProblem(AlertEventDto alert)
    {
        // These are the same fallback chains as the fingerprint, but with an empty default, so a
        // missing value reaches IsWarningOrCritical as an empty string.
        var severity = NormalizeAlertText(alert.Severity ?? alert.Rule?.Level ?? alert.Monitor?.Status ?? alert.LatestResult?.Status ?? alert.Status, "");
        var state = NormalizeAlertText(alert.LatestResult?.Status ?? alert.Monitor?.Status ?? alert.Status, "");
        return IsWarningOrCritical(severity) || IsWarningOrCritical(state);
    }

    /// <summary>
    /// The gates run in this order: cooldown, sound toggle, quiet hours. _lastActiveIncidentSoundAt
    /// changes only when the sound actually plays, so suppressed attempts do not extend the
    /// cooldown.
    /// </summary>
    private void PlayActiveIncidentArrivalSound(AlertEventDto alert, string reason)
    {
        var now = DateTimeOffset.UtcNow;
        if (now - _lastActiveIncidentSoundAt < ActiveIncidentSoundMinimumGap)
        {
            Log($"Active incident sound skipped by short cooldown. incident_id={alert.IncidentId}; reason={reason}; summary={alert.Summary}");
            return;
        }

        if (!(SoundCheck.IsChecked ?? false))
        {
            Log($"Active incident sound suppressed because sound is off. incident_id={alert.IncidentId}; reason={reason}; summary={alert.Summary}");
            return;
        }

        if (IsQuietHoursActive())
        {
            var critical = IsCriticalAlert(alert);
            var criticalMode = GetQuietCriticalMode();
            // During quiet hours the sound plays only for a critical alert when the mode value is
            // 0. Any other mode, or a non-critical alert, is silenced.
            if (!critical || criticalMode != 0)
            {
                Log($"Active incident sound suppressed by quiet hours. incident_id={alert.IncidentId}; reason={reason}; critical={critical}; mode={criticalMode}; summary={alert.Summary}");
                return;
            }
        }

        _lastActiveIncidentSoundAt = now;
        Log($"Playing active incident sound. incident_id={alert.IncidentId}; reason={reason}; severity={alert.Severity}; monitor={alert.Monitor?.Name}; summary={alert.Summary}");

        PlayNotificationSound();

        // The balloon is shown only after the sound, and only when notifications are checked and a
        // tray icon exists. Any exception is swallowed, so a failing balloon cannot break the
        // refresh that called this.
        if ((NotifyCheck.IsChecked ?? false) && _trayIcon is not null)
        {
            try
            {
                _lastNotificationIncidentId = alert.IncidentId;
                var title = IsCriticalAlert(alert) ? L.T("Notification_CriticalAlert") : L.T("Notification_WarningAlert");
                var body = alert.Summary + "\n" + (alert.Monitor?.Name ?? L.T("Extra_Monitor"));
                // The balloon timeout is 8000 milliseconds.
                _trayIcon.ShowBalloonTip(8000, title, body, System.Windows.Forms.ToolTipIcon.Warning);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Uses the same baseline scheme keyed by monitor id. A CRIT or WARN monitor also qualifies
    /// when any fingerprint field changes, compared without case. The reason prefers new, then
    /// escalation, then change. The chosen candidate is only logged, not played, so the baseline
    /// still advances on every call.
    /// </summary>
    private void HandleMonitorSoundState(IReadOnlyList<MonitorRowView> monitors)
    {
        var current = new Dictionary<long, string>();
        MonitorRowView? soundCandidate = null;
        var soundReason = string.Empty;

        foreach (var monitor in monitors)
        {
            var monitorId = monitor.Source.Id;
            if (monitorId <= 0)
            {
                continue;
            }

            var fingerprint = BuildMonitorSoundFingerprint(monitor);
            current[monitorId] = fingerprint;

            if (!_monitorSoundBaselineReady)
            {
                continue;
            }

            // Only CRIT and WARN count here. UNKNOWN monitors are tracked but never become
            // candidates.
            var isProblem = monitor.Status == "CRIT" || monitor.Status == "WARN";
            var hasPrevious = _monitorSoundFingerprints.TryGetValue(monitorId, out var previous);
            var isNew = hasPrevious is false;
            var changed = hasPrevious && !string.Equals(previous, fingerprint, StringComparison.OrdinalIgnoreCase);
            var escalatedToCritical = hasPrevious
                && !StartsWithMonitorCriticalFingerprint(previous!)
                && StartsWithMonitorCriticalFingerprint(fingerprint);

            if (isProblem && (isNew || changed || escalatedToCritical))
            {
                var reason = isNew
                    ? "new problem monitor"
                    : escalatedToCritical
                        ? "monitor escalated to critical"
                        : "problem monitor changed";

                if (soundCandidate is null || monitor.ProblemSortRank < soundCandidate.ProblemSortRank)
                {
                    soundCandidate = monitor;
                    soundReason = reason;
                }
            }
        }

        if (!_monitorSoundBaselineReady)
        {
            ReplaceMonitorSoundBaseline(current);
            _monitorSoundBaselineReady = true;
            // The seed log lists the sorted ids of monitors that were CRIT or WARN at the time of
            // seeding.
            Log($"Monitor sound baseline seeded silently. count={current.Count}; problem_ids={string.Join(",", monitors.Where(m => m.Status == "CRIT" || m.Status == "WARN").Select(m => m.Source.Id).OrderBy(v => v))}");
            return;
        }

        ReplaceMonitorSoundBaseline(current);

        if (soundCandidate is not null)
        {
            Log($"Monitor sound suppressed by single-ding policy. monitor_id={soundCandidate.Source.Id}; reason={soundReason}; status={soundCandidate.Status}; name={soundCandidate.Name}");
        }
    }

    private void ReplaceMonitorSoundBaseline(Dictionary<long, string> current)
    {
        _monitorSoundFingerprints.Clear();
        foreach (var kv in current)
        {
            _monitorSoundFingerprints[kv.Key] = kv.Value;
        }
    }

    /// <summary>
    /// Builds "status|failures|result id|result status|ran at|last status change". Any new check
    /// result changes it. Example: "CRIT|3|812|…" followed by "CRIT|4|813|…" counts as changed but
    /// not escalated.
    /// </summary>
    private static string BuildMonitorSoundFingerprint(MonitorRowView monitor)
    {
        var source = monitor.Source;
        var state = monitor.Status;
        var latestId = source.LatestResult?.Id?.ToString() ?? "";
        var latestStatus = NormalizeAlertText(source.LatestResult?.Status, "");
        var ranAt = source.LatestResult?.RanAt ?? source.LastRunAt ?? "";
        var lastStatusChange = source.LastStatusChange ?? "";
        return string.Join("|", new[] { state, source.ConsecutiveFailures.ToString(), latestId, latestStatus, ranAt, lastStatusChange });
    }

    /// <summary>
    /// This is true when the first fingerprint field is CRIT, matched without case.
    /// </summary>
    private static bool StartsWithMonitorCriticalFingerprint(string fingerprint)
        => !string.IsNullOrWhiteSpace(fingerprint)
            && fingerprint.StartsWith("CRIT|", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Applies the same gates as the incident sound, but with its own timestamp and
    /// MonitorSoundMinimumGap. Here critical means the status is exactly CRIT.
    /// </summary>
    private void PlayProblemMonitorSound(MonitorRowView monitor, string reason)
    {
        var now = DateTimeOffset.UtcNow;
        if (now - _lastMonitorSoundAt < MonitorSoundMinimumGap)
        {
            Log($"Monitor sound skipped by short cooldown. monitor_id={monitor.Source.Id}; reason={reason}; status={monitor.Status}; name={monitor.Name}");
            return;
        }

        if (!(SoundCheck.IsChecked ?? false))
        {
            Log($"Monitor sound suppressed because sound is off. monitor_id={monitor.Source.Id}; reason={reason}; status={monitor.Status}; name={monitor.Name}");
            return;
        }

        if (IsQuietHoursActive())
        {
            var critical = monitor.Status == "CRIT";
            var criticalMode = GetQuietCriticalMode();
            if (!critical || criticalMode != 0)
            {
                Log($"Monitor sound suppressed by quiet hours. monitor_id={monitor.Source.Id}; reason={reason}; critical={critical}; mode={criticalMode}; status={monitor.Status}; name={monitor.Name}");
                return;
            }
        }

        _lastMonitorSoundAt = now;
        Log($"Playing monitor sound. monitor_id={monitor.Source.Id}; reason={reason}; status={monitor.Status}; name={monitor.Name}; detail={monitor.Detail}");

        PlayNotificationSound();

        if ((NotifyCheck.IsChecked ?? false) && _trayIcon is not null)
        {
            try
            {
                var title = monitor.Status == "CRIT" ? L.T("Notification_CriticalMonitor") : L.T("Notification_WarningMonitor");
                var body = L.F("Notification_MonitorBody", monitor.Name, FriendlyStateName(monitor.Status), monitor.Detail);
                _trayIcon.ShowBalloonTip(8000, title, body, System.Windows.Forms.ToolTipIcon.Warning);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Fetches the overview for the selected organisation in "mine" or "all" scope, reloads the
    /// lists, then rebuilds the summary. After each await, the result is dropped silently if a
    /// newer request raised _overviewRequestId or _sessionCts was replaced. The limits are cleared
    /// first so the graphs show nothing while loading.
    /// </summary>
    private async Task RefreshCompanionOverviewAsync(CancellationToken ct)
    {
        var request = ++_overviewRequestId;
        var sessionAtStart = _sessionCts;
        _lastOverviewLimits = null;
        UpdateAccountLimitsGraphs(null);
        LimitsGraphSubtitle.Text = L.T("Quota_Refreshing");

        try
        {
            var overview = await _api.OverviewAsync(SelectedScopeOrganisationId(), IsMineOnlyScopeView() ? "mine" : "all", ct);
            ct.ThrowIfCancellationRequested();
            if (request != _overviewRequestId || !ReferenceEquals(sessionAtStart, _sessionCts))
            {
                return;
            }

            // A failure reported by the server shows its message, dashes for the counts and a
            // zeroed unprotected summary, then returns.
            if (!overview.Ok)
            {
                var message = overview.Message ?? overview.Error ?? "Overview unavailable";
                RadarStatusText.Text = $"{L.T("Extra_OverviewUnavailable")}: {message}";
                MonitorCountText.Text = $"{L.T("Xaml_064")}: -";
                AgentCountText.Text = $"{L.T("Xaml_067")}: -";
                UpdateUnprotectedProblemSummary(0, 0, 0, 0, true);
                UpdateAccountLimitsGraphs(null);
                return;
            }

            ApplyScopeSnapshot(overview.User, overview.Scope);

            var monitorStats = overview.Stats?.Monitors;
            var agentStats = overview.Stats?.Agents;
            // When the server stats lack an active count, the local active alert count is used.
            var activeCount = overview.Stats?.Alerts?.Active ?? _activeAlerts.Count;
            var limits = overview.Limits ?? overview.Stats?.Limits;

            // The lists are reloaded after ApplyScopeSnapshot so that the local rows follow the
            // scope just applied.
            await RefreshCompanionListsAsync(ct);
            ct.ThrowIfCancellationRequested();
            if (request != _overviewRequestId || !ReferenceEquals(sessionAtStart, _sessionCts))
            {
                return;
            }

            UpdateCompanionSummaryFromLocalLists(activeCount, monitorStats, agentStats, limits);
            var refreshedAt = TimeDisplay.NowClock();
            SetCodeText(HeaderRefreshText, () => L.F("Window_LastRefresh", refreshedAt));

            if (_selectedEvent is not null)
            {
                await LoadDetailForSelectedAsync(null);
            }
        }
        catch (OperationCanceledException)
        {
            // On cancellation the graphs are reset only if this refresh is still current. The
            // exception is then rethrown so the caller sees the cancellation.
            if (request == _overviewRequestId && ReferenceEquals(sessionAtStart, _sessionCts))
            {
                UpdateAccountLimitsGraphs(null);
            }
            throw;
        }
        catch (Exception ex)
        {
            // Other errors are shown and logged only for the current refresh, and they are not
            // rethrown.
            if (request != _overviewRequestId || !ReferenceEquals(sessionAtStart, _sessionCts))
            {
                return;
            }

            RadarStatusText.Text = $"{L.T("Extra_OverviewUnavailable")}: {ex.Message}";
            UpdateAccountLimitsGraphs(null);
            Log("Overview refresh failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Every server count wins when present; otherwise the matching local rows are counted. The
    /// inputs are stored in the _lastOverview fields and the snapshot is marked as present.
    /// </summary>
    private void UpdateCompanionSummaryFromLocalLists(
        int activeCount,
        MonitorStatsDto? serverMonitorStats,
        AgentStatsDto? serverAgentStats,
        LimitsOverviewDto? limits)
    {
        _lastOverviewActiveCount = activeCount;
        _lastOverviewMonitorStats = serverMonitorStats;
        _lastOverviewAgentStats = serverAgentStats;
        _lastOverviewLimits = limits;
        _hasOverviewSnapshot = true;

        var monitorRows = CurrentMonitorRows();
        // Revoked agents are excluded both from the rows and from the list counts below.
        var agentRows = CurrentAgentRows().Where(a => !a.IsRevoked).ToList();
        var monitorListCount = _monitors.Count;
        var myMonitorListCount = _monitors.Count(m => m.IsOwnedBySignedInUser);
        var agentListCount = _agents.Count(a => !a.IsRevoked);
        var myAgentListCount = _agents.Count(a => !a.IsRevoked && a.IsOwnedBySignedInUser);
        var myAlertListCount = _activeAlerts.Count(a => a.IsOwnedBySignedInUser);
        var scopedAlertListCount = _activeAlerts.Count(a => AlertMatchesScope(a));
        // When local alerts exist, the count covers those matching the scope. Otherwise the
        // mine-only view shows the owned count, which is 0 on an empty list, and the all view
        // shows the server's activeCount.
        var alertHeaderCount = _activeAlerts.Count > 0 ? scopedAlertListCount : IsMineOnlyScopeView() ? myAlertListCount : activeCount;

        // Local monitor data is trusted when rows exist or the server total is missing or 0.
        // Example: a server total of 12 with an empty _monitors gives false, so the problem list
        // and protection check are left untouched.
        var hasMonitorSnapshot = _monitors.Count > 0 || (serverMonitorStats?.Total ?? 0) == 0;
        var monitorTotal = serverMonitorStats?.Total ?? monitorRows.Count;
        var monitorOk = serverMonitorStats?.Ok ?? monitorRows.Count(m => m.Status == "OK");
        var monitorWarn = serverMonitorStats?.Warn ?? monitorRows.Count(m => m.Status == "WARN");
        var monitorCrit = serverMonitorStats?.Crit ?? monitorRows.Count(m => m.Status == "CRIT");
        var monitorUnknown = serverMonitorStats?.Unknown ?? monitorRows.Count(m => m.Status == "UNKNOWN");
        var monitorDisabled = serverMonitorStats?.Disabled ?? monitorRows.Count(m => m.Status == "DISABLED");
        // The problem total includes UNKNOWN but not DISABLED.
        var monitorProblemTotal = monitorWarn + monitorCrit + monitorUnknown;
        var monitorRadarSource = hasMonitorSnapshot
            ? monitorRows.Where(m => m.Status is "CRIT" or "WARN").ToList()
            : new List<MonitorRowView>();
        // Unprotected rows are counted only when every CRIT or WARN row has alert-rule metadata;
        // otherwise all three counts are 0. An empty source passes, because All is true on an
        // empty list.
        var monitorProtectionGuardReady = hasMonitorSnapshot && monitorRadarSource.All(m => m.HasAlertRuleMetadata);
        var unprotectedMonitorRows = monitorProtectionGuardReady
            ? monitorRadarSource.Where(m => m.IsCritWarnWithoutActiveAlertRule).ToList()
            : new List<MonitorRowView>();
        var unprotectedProblemCount = unprotectedMonitorRows.Count;
        var unprotectedCriticalCount = unprotectedMonitorRows.Count(m => m.Status == "CRIT");
        var unprotectedWarningCount = unprotectedMonitorRows.Count(m => m.Status == "WARN");

        // Fills the list with the top 20 problem rows ordered by rank, then name. The empty panel
        // and the list swap visibility based on that count.
        if (hasMonitorSnapshot)
        {
            _problemMonitors.Clear();
            foreach (var monitor in monitorRows.Where(m => m.IsProblem)
                         .OrderBy(m => m.ProblemSortRank)
                         .ThenBy(m => m.Name)
                         .Take(20))
            {
                _problemMonitors.Add(monitor);
            }

            ProblemMonitorsEmptyPanel.Visibility = _problemMonitors.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            ProblemMonitorsList.Visibility = _problemMonitors.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        // Agent data is trusted under the same rule as monitors. The problem total counts stale
        // plus offline agents.
        var hasAgentSnapshot = _agents.Count > 0 || (serverAgentStats?.Total ?? 0) == 0;
        var agentTotal = serverAgentStats?.Total ?? agentRows.Count;
        var agentOnline = serverAgentStats?.Online ?? agentRows.Count(a => a.State == "online");
        var agentStale = serverAgentStats?.Stale ?? agentRows.Count(a => a.State == "stale");
        var agentOffline = serverAgentStats?.Offline ?? agentRows.Count(a => a.State == "offline");
        var agentProblemTotal = agentStale + agentOffline;
        if (hasAgentSnapshot)
        {
            _agentRadar.Clear();
            // Every non-online agent is listed, offline first, then any other state, each group
            // sorted by hostname and capped at 20.
            foreach (var agent in agentRows.Where(a => a.State != "online")
                         .OrderBy(a => a.State == "offline" ? 0 : 1)
                         .ThenBy(a => a.Hostname)
                         .Take(20))
            {
                _agentRadar.Add(agent);
            }

            AgentRadarEmptyText.Text = agentTotal == 0
                ? (IsMineOnlyScopeView() ? L.T("Dyn_089") : L.T("Dyn_090"))
                : L.T("Dyn_091");
            AgentRadarEmptyPanel.Visibility = _agentRadar.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            AgentRadarList.Visibility = _agentRadar.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        ActiveCountText.Text = alertHeaderCount == 1 ? L.T("Dyn_077") : L.F("Tpl_IncidentsActive", alertHeaderCount);
        ActivePanelCountText.Text = alertHeaderCount == 1 ? L.T("Dyn_078") : L.F("Tpl_CountActiveIncidents", alertHeaderCount);
        // The disabled variant of the text is chosen when any monitor is disabled. The same four
        // values are passed to either variant.
        MonitorCountText.Text = monitorTotal == 0
            ? L.T("Dyn_092")
            : L.F(monitorDisabled > 0 ? "Runtime_MonitorCountWithDisabled" : "Runtime_MonitorCount",
                monitorOk, monitorTotal, monitorProblemTotal, monitorDisabled);
        AgentCountText.Text = agentTotal == 0
            ? L.T("Dyn_093")
            : L.F("Runtime_AgentCount", agentOnline, agentTotal, agentProblemTotal);

        UpdateUnprotectedProblemSummary(unprotectedProblemCount, unprotectedCriticalCount, unprotectedWarningCount, monitorTotal, monitorProtectionGuardReady);
        UpdateHealthSnapshotGraphs(monitorTotal, monitorOk, monitorWarn, monitorCrit, monitorUnknown, monitorDisabled,
            agentTotal, agentOnline, agentStale, agentOffline);

        DashboardActiveIncidentsText.Text = alertHeaderCount == 1 ? L.T("Dyn_094") : L.F("Runtime_CountActive", alertHeaderCount);
        DashboardMonitorsText.Text = monitorTotal == 1 ? L.T("Dyn_095") : L.F("Runtime_CountVisible", monitorTotal);
        DashboardMonitorsSubText.Text = monitorProblemTotal == 0
            ? (monitorTotal == 0 ? L.T("Dyn_096") : L.T("Xaml_101"))
            : L.F("Runtime_NeedAttention", monitorProblemTotal);
        DashboardAgentsText.Text = agentTotal == 1 ? L.T("Dyn_095") : L.F("Runtime_CountVisible", agentTotal);
        DashboardAgentsSubText.Text = agentProblemTotal == 0
            ? (agentTotal == 0 ? L.T("Dyn_097") : L.T("Dyn_091"))
            : L.F("Runtime_NeedAttention", agentProblemTotal);
        UpdateProblemMonitorHeader(monitorProblemTotal, monitorTotal);

        UpdateAccountLimitsGraphs(limits);

        // The text is chosen by the problem count. Example: 0 problems with 0 monitors gives the
        // empty text, 1 uses the singular key, and 2 or more use the plural key.
        var monitorDetail = monitorProblemTotal switch
        {
            0 when monitorTotal == 0 => L.T("Dyn_098"),
            0 => L.F("Runtime_AllVisibleMonitorsOk", monitorTotal),
            1 => L.F("Runtime_OneMonitorNotOk", monitorProblemTotal, monitorCrit, monitorWarn, monitorUnknown),
            _ => L.F("Runtime_ManyMonitorsNotOk", monitorProblemTotal, monitorCrit, monitorWarn, monitorUnknown),
        };
        var agentDetail = agentProblemTotal switch
        {
            0 when agentTotal == 0 => L.T("Dyn_099"),
            0 => L.F("Runtime_AllVisibleAgentsOnline", agentTotal),
            1 => L.F("Runtime_OneAgentNeedsAttention", agentProblemTotal, agentOffline, agentStale),
            _ => L.F("Runtime_ManyAgentsNeedAttention", agentProblemTotal, agentOffline, agentStale),
        };
        var activeIncidentsText = alertHeaderCount == 1 ? L.T("Dyn_078") : L.F("Tpl_CountActiveIncidents", alertHeaderCount);

        RadarStatusText.Text = L.F("Runtime_RadarSummary", activeIncidentsText, monitorDetail, agentDetail);
        OverviewRadarAlertsText.Text = alertHeaderCount == 1 ? L.T("Dyn_100") : L.F("Tpl_AlertsActive", alertHeaderCount);
        OverviewRadarMonitorsText.Text = monitorTotal == 1 ? L.T("Dyn_101") : L.F("Tpl_MonitorsVisible", monitorTotal);
        OverviewRadarAgentsText.Text = agentTotal == 1 ? L.T("Dyn_102") : L.F("Tpl_AgentsVisible", agentTotal);

        // Scope controls receive the unfiltered local list counts along with the server's active
        // count.
        UpdateScopeModeUi(monitorListCount, myMonitorListCount, agentListCount, myAgentListCount, activeCount, myAlertListCount);
        UpdateAutoRefreshText();
    }
}
