/*
 * Refreshes the overview dashboard from the monitor, agent and alert lists held in memory. When a
 * local list is empty but the server reports items, it falls back to the server-supplied stats
 * instead. UpdateCompanionSummaryFromLocalLists stores its inputs, derives the counts and rebuilds
 * the problem-monitor and agent-radar lists. It then writes the summary texts and hands the
 * numbers to the helpers for the unprotected-problem card, the health graphs, the limits graphs
 * and the scope controls. The ten-argument UpdateHealthSnapshotGraphs compares a string key with
 * _lastHealthPanelRenderKey and skips redrawing when nothing changed, and the donuts are drawn as
 * arc paths on a canvas. BuildAccountLimitsRenderKey builds a similar key from the language, the
 * scope, the limits data, the grouped rows and the scope organisations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZendaTec;

public partial class MainWindow
{
/// <summary>
/// The four arguments and _hasOverviewSnapshot are written to fields before any counting, so they
/// are stored even if a later step throws. All remaining work reads _monitors, _agents,
/// _activeAlerts and the CurrentMonitorRows/CurrentAgentRows projections.
/// </summary>
private void UpdateCompanionSummaryFromLocalLists(int activeCount, MonitorStatsDto? serverMonitorStats, AgentStatsDto? serverAgentStats, LimitsOverviewDto? limits)
{
_lastOverviewActiveCount = activeCount;
_lastOverviewMonitorStats = serverMonitorStats;
_lastOverviewAgentStats = serverAgentStats;
_lastOverviewLimits = limits;
_hasOverviewSnapshot = true;

var monitors = CurrentMonitorRows();
var agents = CurrentAgentRows();
var organisationMonitorTotal = _monitors.Count;
var myMonitorTotal = _monitors.Count(m => m.IsOwnedBySignedInUser);
var organisationAgentTotal = _agents.Count;
var myAgentTotal = _agents.Count(a => a.IsOwnedBySignedInUser);
var ownerOnlyAlertTotal = _activeAlerts.Count(a => a.IsOwnedBySignedInUser);
var selectedScopeAlertTotal = _activeAlerts.Count(a => AlertMatchesScope(a));
// When local alerts exist, the scope filter decides the number. When there are none, the mine-only
// view shows ownerOnlyAlertTotal, which counts the same empty list and is therefore 0. Other views
// show the server's activeCount. Example: no local alerts, organisation view, activeCount 4 gives
// 4.
var displayedActiveTotal = _activeAlerts.Count > 0
    ? selectedScopeAlertTotal
    : IsMineOnlyScopeView()
        ? ownerOnlyAlertTotal
        : activeCount;
// Local counts are trusted when _monitors has rows or the server reports no monitors (null stats
// count as 0). Example: _monitors empty and server Total 12 means every monitor figure below comes
// from serverMonitorStats, so the card shows 12 rather than 0. Counts themselves come from
// CurrentMonitorRows(), while readiness checks _monitors.
var localMonitorCountsReady = _monitors.Count > 0 || (serverMonitorStats?.Total ?? 0) == 0;
var monitorTotal = localMonitorCountsReady ? monitors.Count : serverMonitorStats?.Total ?? 0;
var monitorOk = localMonitorCountsReady ? monitors.Count(m => m.Status == "OK") : serverMonitorStats?.Ok ?? 0;
var monitorWarn = localMonitorCountsReady ? monitors.Count(m => m.Status == "WARN") : serverMonitorStats?.Warn ?? 0;
var monitorCrit = localMonitorCountsReady ? monitors.Count(m => m.Status == "CRIT") : serverMonitorStats?.Crit ?? 0;
var monitorUnknown = localMonitorCountsReady ? monitors.Count(m => m.Status == "UNKNOWN") : serverMonitorStats?.Unknown ?? 0;
var monitorDisabled = localMonitorCountsReady ? monitors.Count(m => m.Status == "DISABLED") : serverMonitorStats?.Disabled ?? 0;
// DISABLED and OK rows are not issues; only WARN, CRIT and UNKNOWN add to this count.
var monitorIssueCount = monitorWarn + monitorCrit + monitorUnknown;
var warningOrCriticalMonitors = localMonitorCountsReady
    ? monitors.Where(m => m.Status is "CRIT" or "WARN").ToList()
    : new List<MonitorRowView>();
// All() is true on an empty sequence, so with local data and no WARN/CRIT rows the metadata counts
// as available. With server fallback the flag is always false.
var hasWarningOrCriticalMonitorMetadata = localMonitorCountsReady
    && warningOrCriticalMonitors.All(m => m.HasAlertRuleMetadata);
// Without complete rule metadata the unprotected list stays empty, so its totals are 0 and the
// card is switched to its no-metadata state.
var unprotectedProblemMonitors = !hasWarningOrCriticalMonitorMetadata
    ? new List<MonitorRowView>()
    : warningOrCriticalMonitors.Where(m => m.IsCritWarnWithoutActiveAlertRule).ToList();
var unprotectedProblemTotal = unprotectedProblemMonitors.Count;
var unprotectedProblemCritical = unprotectedProblemMonitors.Count(m => m.Status == "CRIT");
var unprotectedProblemWarning = unprotectedProblemMonitors.Count(m => m.Status == "WARN");

// The problem list is rebuilt only from local rows; on server fallback it keeps whatever the
// previous call put there.
if (localMonitorCountsReady)
{
_problemMonitors.Clear();
// Problem rows are ordered by ProblemSortRank, then by Name, and at most 20 are shown.
foreach (var monitor in monitors.Where(m => m.IsProblem).OrderBy(m => m.ProblemSortRank).ThenBy(m => m.Name).Take(20))
{
_problemMonitors.Add(monitor);
}

ProblemMonitorsEmptyPanel.Visibility = _problemMonitors.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
ProblemMonitorsList.Visibility = _problemMonitors.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
}

var localAgentCountsReady = _agents.Count > 0 || (serverAgentStats?.Total ?? 0) == 0;
var agentTotal = localAgentCountsReady ? agents.Count : serverAgentStats?.Total ?? 0;
var agentOnline = localAgentCountsReady ? agents.Count(a => a.State == "online") : serverAgentStats?.Online ?? 0;
var agentStale = localAgentCountsReady ? agents.Count(a => a.State == "stale") : serverAgentStats?.Stale ?? 0;
var agentOffline = localAgentCountsReady ? agents.Count(a => a.State == "offline") : serverAgentStats?.Offline ?? 0;
var agentIssueCount = agentStale + agentOffline;

if (localAgentCountsReady)
{
_agentRadar.Clear();
// Every agent whose State is not "online" is listed, offline ones first, then by Hostname, capped
// at 20. A State outside the three known values also lands here but is not counted in
// agentIssueCount.
foreach (var agent in agents.Where(a => a.State != "online").OrderBy(a => a.State == "offline" ? 0 : 1).ThenBy(a => a.Hostname).Take(20))
{
_agentRadar.Add(agent);
}

AgentRadarEmptyText.Text = agentTotal == 0
    ? IsMineOnlyScopeView() ? L.T("Dyn_089") : L.T("Dyn_090")
    : L.T("Dyn_091");
AgentRadarEmptyPanel.Visibility = _agentRadar.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
AgentRadarList.Visibility = _agentRadar.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
}

// Exactly one incident uses a fixed singular text; any other number, including 0, uses the
// formatted template.
ActiveCountText.Text = displayedActiveTotal == 1 ? L.T("Dyn_077") : L.F("Tpl_IncidentsActive", displayedActiveTotal);
ActivePanelCountText.Text = displayedActiveTotal == 1 ? L.T("Dyn_078") : L.F("Tpl_CountActiveIncidents", displayedActiveTotal);
// The template with the disabled count is chosen only when at least one monitor is disabled.
MonitorCountText.Text = monitorTotal == 0
    ? L.T("Dyn_092")
    : L.F(monitorDisabled > 0 ? "Runtime_MonitorCountWithDisabled" : "Runtime_MonitorCount", monitorOk, monitorTotal, monitorIssueCount, monitorDisabled);
AgentCountText.Text = agentTotal == 0
    ? L.T("Dyn_093")
    : L.F("Runtime_AgentCount", agentOnline, agentTotal, agentIssueCount);
// The total passed here is the visible monitor total, so the card can tell "no monitors" apart
// from "no unprotected problems".
UpdateUnprotectedProblemSummary(unprotectedProblemTotal, unprotectedProblemCritical, unprotectedProblemWarning, monitorTotal, hasWarningOrCriticalMonitorMetadata);
UpdateHealthSnapshotGraphs(monitorTotal, monitorOk, monitorWarn, monitorCrit, monitorUnknown, monitorDisabled, agentTotal, agentOnline, agentStale, agentOffline);
DashboardActiveIncidentsText.Text = displayedActiveTotal == 1 ? L.T("Dyn_094") : L.F("Runtime_CountActive", displayedActiveTotal);
DashboardMonitorsText.Text = monitorTotal == 1 ? L.T("Dyn_095") : L.F("Runtime_CountVisible", monitorTotal);
DashboardMonitorsSubText.Text = monitorIssueCount == 0
    ? monitorTotal == 0 ? L.T("Dyn_096") : L.T("Xaml_101")
    : L.F("Runtime_NeedAttention", monitorIssueCount);
DashboardAgentsText.Text = agentTotal == 1 ? L.T("Dyn_095") : L.F("Runtime_CountVisible", agentTotal);
DashboardAgentsSubText.Text = agentIssueCount == 0
    ? agentTotal == 0 ? L.T("Dyn_097") : L.T("Dyn_091")
    : L.F("Runtime_NeedAttention", agentIssueCount);
UpdateProblemMonitorHeader(monitorIssueCount, monitorTotal);
UpdateAccountLimitsGraphs(limits);
// There are four outcomes: no monitors, all visible monitors OK, one issue, or several issues
// broken down into CRIT/WARN/UNKNOWN. Agents follow the same pattern with offline/stale below.
var healthText = monitorIssueCount == 0 ? monitorTotal == 0 ? L.T("Dyn_098") : L.F("Runtime_AllVisibleMonitorsOk", monitorTotal)
    : monitorIssueCount == 1 ? L.F("Runtime_OneMonitorNotOk", monitorIssueCount, monitorCrit, monitorWarn, monitorUnknown)
    : L.F("Runtime_ManyMonitorsNotOk", monitorIssueCount, monitorCrit, monitorWarn, monitorUnknown);
var agentAttentionText = agentIssueCount == 0 ? agentTotal == 0 ? L.T("Dyn_099") : L.F("Runtime_AllVisibleAgentsOnline", agentTotal)
    : agentIssueCount == 1 ? L.F("Runtime_OneAgentNeedsAttention", agentIssueCount, agentOffline, agentStale)
    : L.F("Runtime_ManyAgentsNeedAttention", agentIssueCount, agentOffline, agentStale);
var activeText = displayedActiveTotal == 1 ? L.T("Dyn_078") : L.F("Tpl_CountActiveIncidents", displayedActiveTotal);
// The radar line combines the three phrases built just above, so they must be computed first.
RadarStatusText.Text = L.F("Runtime_RadarSummary", activeText, healthText, agentAttentionText);
OverviewRadarAlertsText.Text = displayedActiveTotal == 1 ? L.T("Dyn_100") : L.F("Tpl_AlertsActive", displayedActiveTotal);
OverviewRadarMonitorsText.Text = monitorTotal == 1 ? L.T("Dyn_101") : L.F("Tpl_MonitorsVisible", monitorTotal);
OverviewRadarAgentsText.Text = agentTotal == 1 ? L.T("Dyn_102") : L.F("Tpl_AgentsVisible", agentTotal);
// Scope controls receive the unfiltered organisation totals and the owned counts from the full
// lists, plus the server's activeCount, not the scope-filtered figures.
UpdateScopeModeUi(organisationMonitorTotal,
                  myMonitorTotal,
                  organisationAgentTotal,
                  myAgentTotal,
                  activeCount,
                  ownerOnlyAlertTotal);
UpdateAutoRefreshText();
}


/// <summary>
/// Any exception while setting the headings is swallowed, leaving the previous texts in place.
/// </summary>
private void UpdateProblemMonitorHeader(int monitorIssueCount, int monitorTotal)
{
try
{
if (monitorIssueCount <= 0)
{
ProblemMonitorsTitleText.Text = L.T("Dyn_103");
ProblemMonitorsSubtitleText.Text = monitorTotal == 0
    ? L.T("Dyn_104")
    : L.T("Dyn_105");
return;
}

ProblemMonitorsTitleText.Text = L.T("Dyn_106");
ProblemMonitorsSubtitleText.Text = L.T("Dyn_107");
}
catch
{
}
}

/// <summary>
/// Detail text is decided in priority order: missing rule metadata, then no visible monitors, then
/// no unprotected problems, then the CRIT/WARN breakdown. Exceptions are swallowed like the header
/// update.
/// </summary>
private void UpdateUnprotectedProblemSummary(int total, int critical, int warning, int visibleMonitorTotal, bool ruleMetadataAvailable)
{
try
{
UnprotectedProblemCountText.Text = total == 1
    ? L.T("Dyn_108")
    : L.F("Runtime_NoRuleProblems", total);

if (!ruleMetadataAvailable)
{
UnprotectedProblemDetailText.Text = L.T("Dyn_109");
}
else if (visibleMonitorTotal <= 0)
{
UnprotectedProblemDetailText.Text = L.T("Dyn_110");
}
else if (total <= 0)
{
UnprotectedProblemDetailText.Text = critical + warning > 0
    ? L.T("Dyn_111")
    : L.T("Dyn_112");
}
else
{
UnprotectedProblemDetailText.Text = L.F("Runtime_NoRuleProblemCounts", critical, warning);
}

// All three brushes follow one rule: the first colour when metadata is missing, the second when
// any unprotected monitor is critical, the third when only warnings remain, and the last when
// there are none.
var accentHex = !ruleMetadataAvailable ? "#64748B" : total > 0 && critical > 0 ? "#DC2626" : total > 0 ? "#F59E0B" : "#16A34A";
var badgeHex = !ruleMetadataAvailable ? "#E2E8F0" : total > 0 && critical > 0 ? "#FEE2E2" : total > 0 ? "#FEF3C7" : "#DCFCE7";
var borderHex = !ruleMetadataAvailable ? "#CBD5E1" : total > 0 && critical > 0 ? "#FCA5A5" : total > 0 ? "#FCD34D" : "#BBF7D0";
UnprotectedProblemAccent.Background = BrushFromHex(accentHex);
UnprotectedProblemIconBadge.Background = BrushFromHex(badgeHex);
UnprotectedProblemCard.BorderBrush = BrushFromHex(borderHex);
UnprotectedProblemCard.ToolTip = !ruleMetadataAvailable
    ? L.T("Dyn_113")
    : total <= 0
        ? L.T("Dyn_114")
        : L.F("Runtime_NoRuleProblemTooltip", total);
}
catch
{
}
}

/// <summary>
/// Shorter overload that maps a single issue count onto the ten-argument version.
/// </summary>
private void UpdateHealthSnapshotGraphs(int monitorTotal, int ok, int monitorIssueCount, int agentTotal, int online, int agentIssueCount)
{
// The issue count is drawn as CRIT, not WARN: the full overload
// receives warn 0, crit = max(0, monitorIssueCount), unknown 0 and disabled 0. Negative counts are
// clamped to zero before drawing.
var monitorIssues = Math.Max(0, monitorIssueCount);
var agentIssues = Math.Max(0, agentIssueCount);
UpdateHealthSnapshotGraphs(monitorTotal, ok, 0, monitorIssues, 0, 0, agentTotal, online, 0, agentIssues);
}

private void UpdateHealthSnapshotGraphs(int monitorTotal, int ok, int warn, int crit, int unknown, int disabled, int agentTotal, int online, int stale, int offline)
{
// The language code is part of the key, so switching language redraws the labels even when every
// count is unchanged.
var renderKey = string.Join("|",
LocalizationService.Instance.CurrentCode,
monitorTotal, ok, warn, crit, unknown, disabled,
agentTotal, online, stale, offline);
// An identical key means identical numbers and language, so the texts, bars and donuts are left as
// drawn.
if (string.Equals(_lastHealthPanelRenderKey, renderKey, StringComparison.Ordinal))
{
return;
}
_lastHealthPanelRenderKey = renderKey;
DashboardHealthSummaryText.Text = monitorTotal == 0
    ? L.T("Dyn_115")
    : L.F(disabled > 0 ? "Runtime_MonitorHealthSummaryWithDisabled" : "Runtime_MonitorHealthSummary", monitorTotal, ok, warn, crit, unknown, disabled);
UpdateDashboardHealthRow(DashboardMonitorOkRowText, DashboardMonitorOkProgress, "OK", ok, monitorTotal);
UpdateDashboardHealthRow(DashboardMonitorWarnRowText, DashboardMonitorWarnProgress, "WARN", warn, monitorTotal);
UpdateDashboardHealthRow(DashboardMonitorCritRowText, DashboardMonitorCritProgress, "CRIT", crit, monitorTotal);
UpdateDashboardHealthRow(DashboardMonitorUnknownRowText, DashboardMonitorUnknownProgress, L.T("Common_Unknown"), unknown, monitorTotal);
UpdateDashboardHealthRow(DashboardMonitorDisabledRowText, DashboardMonitorDisabledProgress, L.T("Common_Disabled"), disabled, monitorTotal);
DashboardMonitorDonutTotalText.Text = monitorTotal.ToString(LocalizationService.Instance.CurrentCulture);
DashboardMonitorDonutCaptionText.Text = monitorTotal == 1 ? L.T("Runtime_MonitorSingular") : L.T("Runtime_MonitorsPlural");
DrawDashboardDonut(DashboardMonitorDonutCanvas, monitorTotal, new[]
{
new DashboardDonutSegment("OK", ok, "#198754"),
new DashboardDonutSegment("WARN", warn, "#FFC107"),
new DashboardDonutSegment("CRIT", crit, "#DC3545"),
new DashboardDonutSegment(L.T("Common_Unknown"), unknown, "#6C757D"),
new DashboardDonutSegment(L.T("Common_Disabled"), disabled, "#0D6EFD")
});

DashboardAgentSummaryText.Text = agentTotal == 0
    ? L.T("Dyn_116")
    : L.F("Runtime_AgentHealthSummary", agentTotal, online, stale, offline);
UpdateDashboardHealthRow(DashboardAgentOnlineRowText, DashboardAgentOnlineProgress, L.T("Common_Online"), online, agentTotal);
UpdateDashboardHealthRow(DashboardAgentStaleRowText, DashboardAgentStaleProgress, L.T("Common_Stale"), stale, agentTotal);
UpdateDashboardHealthRow(DashboardAgentOfflineRowText, DashboardAgentOfflineProgress, L.T("Common_Offline"), offline, agentTotal);
DashboardAgentDonutTotalText.Text = agentTotal.ToString(LocalizationService.Instance.CurrentCulture);
DashboardAgentDonutCaptionText.Text = agentTotal == 1 ? L.T("Runtime_AgentSingular") : L.T("Runtime_AgentsPlural");
DrawDashboardDonut(DashboardAgentDonutCanvas, agentTotal, new[]
{
new DashboardDonutSegment(L.T("Common_Online"), online, "#198754"),
new DashboardDonutSegment(L.T("Common_Stale"), stale, "#FFC107"),
new DashboardDonutSegment(L.T("Common_Offline"), offline, "#DC3545")
});
}

/// <summary>
/// The bar takes Percent(value, total); a total of 0 or less gets the "none" label instead of a
/// value/total/percent line.
/// </summary>
private static void UpdateDashboardHealthRow(TextBlock label, ProgressBar bar, string name, int value, int total)
{
var percent = Percent(value, total);
bar.Value = percent;
label.Text = total <= 0
    ? L.F("Runtime_HealthRowNone", name)
    : L.F("Runtime_HealthRowValue", name, value, total, percent);
}

/// <summary>
/// The canvas is cleared on every draw and a full 136-pixel grey ring is added as the background
/// track. Segments with a value of 0 or less are dropped.
/// </summary>
private static void DrawDashboardDonut(Canvas canvas, int total, IReadOnlyList<DashboardDonutSegment> segments)
{
canvas.Children.Clear();
var track = new Ellipse { Width = 136, Height = 136, StrokeThickness = 17, Stroke = DashboardBrush("#E9ECEF"), Fill = Brushes.Transparent };
canvas.Children.Add(track);

var visibleSegments = segments.Where(segment => segment.Value > 0).ToList();
// With no total or no positive segment, only the empty track remains.
if (total <= 0 || visibleSegments.Count == 0)
{
return;
}

// A single positive segment is drawn as a whole ellipse, because a 360° ArcSegment would start and
// end at the same point and draw nothing.
if (visibleSegments.Count == 1)
{
var full = new Ellipse { Width = 136, Height = 136, StrokeThickness = 17, Stroke = DashboardBrush(visibleSegments[0].Colour), Fill = Brushes.Transparent };
canvas.Children.Add(full);
return;
}

// -90° puts the start point straight above the centre, since screen y grows downward. Segments
// then run clockwise in list order.
var angle = -90d;
foreach (var segment in visibleSegments)
{
// Sweep is proportional to the total; 1.6° is cut from each segment to leave a visible gap, with
// at least 1° drawn. Example: value 3 of total 10 gives 108°, drawn as 106.4°, and the next
// segment starts 108° later.
var sweep = segment.Value / (double)Math.Max(1, total) * 360d;
var visibleSweep = Math.Max(1, sweep - 1.6);
// The centre (68, 68) is the middle of the 136-pixel track; radius 54 and thickness 17 are fixed
// for every segment.
DrawDashboardDonutSegment(canvas, 68, 68, 54, angle, visibleSweep, 17, segment.Colour);
angle += sweep;
}
}

/// <summary>
/// A single open, unfilled figure holds one arc from the start angle to start plus sweep, stroked
/// in the given colour.
/// </summary>
private static void DrawDashboardDonutSegment(Canvas canvas, double cx, double cy, double radius, double startAngle, double sweepAngle, double strokeThickness, string colour)
{
var start = DashboardDonutPoint(cx, cy, radius, startAngle);
var end = DashboardDonutPoint(cx, cy, radius, startAngle + sweepAngle);
var figure = new System.Windows.Media.PathFigure
{
StartPoint = start,
IsClosed = false,
IsFilled = false
};
figure.Segments.Add(new System.Windows.Media.ArcSegment
{
Point = end,
Size = new Size(radius, radius),
IsLargeArc = sweepAngle > 180,
SweepDirection = System.Windows.Media.SweepDirection.Clockwise
});
var geometry = new System.Windows.Media.PathGeometry();
geometry.Figures.Add(figure);
var path = new Path
{
Data = geometry,
Stroke = DashboardBrush(colour),
StrokeThickness = strokeThickness,
StrokeStartLineCap = System.Windows.Media.PenLineCap.Flat,
StrokeEndLineCap = System.Windows.Media.PenLineCap.Flat,
Fill = Brushes.Transparent
};
canvas.Children.Add(path);
}

private static System.Windows.Point DashboardDonutPoint(double cx, double cy, double radius, double angleDegrees)
{
// Degrees are converted to radians for Math.Cos/Math.Sin. Example: 0° maps to (cx + r, cy) and 90°
// to (cx, cy + r), below the centre.
var radians = angleDegrees * Math.PI / 180.0;
return new System.Windows.Point(cx + radius * Math.Cos(radians), cy + radius * Math.Sin(radians));
}

private static System.Windows.Media.Brush DashboardBrush(string colour)
{
// BrushConverter parses colour strings such as the hex values passed in above.
return (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(colour)!;
}

/// <summary>
/// The key starts with the language, the organisation-wide flag, the scope view mode and the
/// selected scope organisation, each separated by '|'.
/// </summary>
private string BuildAccountLimitsRenderKey(LimitsOverviewDto? limits)
{
var builder = new StringBuilder(512);
builder.Append(LocalizationService.Instance.CurrentCode)
    .Append('|').Append(_isOrganisationWideScope ? '1' : '0')
    .Append('|').Append(_scopeViewMode)
    .Append('|').Append(SelectedScopeOrganisationId());

var summary = limits?.Summary;
AppendLimitUsageRenderKey(builder, summary?.Monitors);
AppendLimitUsageRenderKey(builder, summary?.Agents);
AppendLimitUsageRenderKey(builder, summary?.Users);
AppendLimitUsageRenderKey(builder, summary?.ChildOrgs);

// Buckets are sorted by RootOrgId so the server's ordering does not change the key; null Buckets
// count as an empty list.
foreach (var bucket in (limits?.Buckets ?? new List<LimitBucketDto>()).OrderBy(item => item.RootOrgId))
{
builder.Append("|B:").Append(bucket.RootOrgId).Append(':').Append(bucket.RootOrgName)
    .Append(':').Append(bucket.PlanLabel).Append(':').Append(bucket.PlanStatus).Append(':').Append(bucket.OrganisationCount);
}

// Monitor rows are grouped by organisation (a null OrgId counts as 0) and ownership, and only the
// row count per group is written. A status change alone therefore leaves this part of the key
// unchanged.
foreach (var group in CurrentMonitorRows()
         .GroupBy(row => new { OrgId = row.Source.OrgId ?? 0L, Owned = row.IsOwnedBySignedInUser })
         .OrderBy(group => group.Key.OrgId)
         .ThenBy(group => group.Key.Owned))
{
builder.Append("|M:").Append(group.Key.OrgId).Append(':').Append(group.Key.Owned ? '1' : '0').Append(':').Append(group.Count());
}

foreach (var group in CurrentAgentRows()
         .GroupBy(row => new { OrgId = row.Source.OrgId ?? 0L, Owned = row.IsOwnedBySignedInUser })
         .OrderBy(group => group.Key.OrgId)
         .ThenBy(group => group.Key.Owned))
{
builder.Append("|A:").Append(group.Key.OrgId).Append(':').Append(group.Key.Owned ? '1' : '0').Append(':').Append(group.Count());
}

// Scope organisations are appended by Id with their names, so a rename also changes the key.
foreach (var org in _scopeFilterOrganisations.OrderBy(org => org.Id))
{
builder.Append("|O:").Append(org.Id).Append(':').Append(org.Name);
}

return builder.ToString();
}

private static void AppendLimitUsageRenderKey(StringBuilder builder, LimitUsageDto? item)
{
// A missing usage item writes a fixed "null" marker, which keeps it distinct from an item whose
// fields are all empty or zero.
if (item is null)
{
builder.Append("|L:null");
return;
}

builder.Append("|L:").Append(item.Key)
    .Append(':').Append(item.Label)
    .Append(':').Append(item.Used)
    .Append(':').Append(item.Max)
    .Append(':').Append(item.Remaining?.ToString(CultureInfo.InvariantCulture) ?? "null")
    .Append(':').Append(item.Unlimited ? '1' : '0')
    .Append(':').Append(item.PercentUsed)
    .Append(':').Append(item.PercentLeft);
}

}
