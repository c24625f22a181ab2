/*
 * Refreshes the main window's dashboard widgets: the problem-monitor header, the card for problems
 * without a rule, the monitor and agent health rows with their donut charts, the account quota
 * bars with the per-plan and per-organisation breakdown list, and the auto-refresh and time zone
 * labels. All visible text comes from localisation keys through L.T, L.F and L.D. The health panel
 * and the quota panel each build a render key from their inputs, including the current language
 * code. Each compares that key with the one stored from the previous call and skips the rebuild
 * when they match. Several updaters swallow every exception, so a failed update leaves the earlier
 * text in place.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;

namespace ZendaTec;

public partial class MainWindow
{
    /// <summary>
    /// Sets the problem-monitor title and subtitle. Any exception is swallowed, so a failure keeps
    /// the old text.
    /// </summary>
    private void UpdateProblemMonitorHeader(int monitorIssueCount, int monitorTotal)
    {
        try
        {
            // A zero or negative issue count picks the no-issue texts. Within that case the
            // subtitle also depends on whether any monitors exist.
            if (monitorIssueCount <= 0)
            {
                ProblemMonitorsTitleText.Text = L.T("Dyn_103");
                ProblemMonitorsSubtitleText.Text = monitorTotal == 0 ? L.T("Dyn_104") : L.T("Dyn_105");
            }
            else
            {
                ProblemMonitorsTitleText.Text = L.T("Dyn_106");
                ProblemMonitorsSubtitleText.Text = L.T("Dyn_107");
            }
        }
        catch
        {
        }
    }

    private void UpdateUnprotectedProblemSummary(int total, int critical, int warning, int visibleMonitorTotal, bool ruleMetadataAvailable)
    {
        try
        {
            // Uses a separate singular text when the total is exactly one, and a formatted count
            // for every other total, including zero.
            UnprotectedProblemCountText.Text = total == 1 ? L.T("Dyn_108") : L.F("Runtime_NoRuleProblems", total);
            // The detail text is chosen in priority order. Missing rule metadata comes first, then
            // no visible monitors, then a zero total, and only then the critical and warning
            // counts.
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
                // Even with no problems counted, the text still differs depending on whether the
                // critical or warning counts are above zero.
                UnprotectedProblemDetailText.Text = critical + warning > 0
                    ? L.T("Dyn_111")
                    : L.T("Dyn_112");
            }
            else
            {
                UnprotectedProblemDetailText.Text = L.F("Runtime_NoRuleProblemCounts", critical, warning);
            }

            // The accent, icon and border colours follow the same four states in the same order:
            // metadata unavailable, critical problems present, other problems present, or none.
            // The three expressions must stay in step.
            string accentHex = !ruleMetadataAvailable ? "#64748B" : total > 0 && critical > 0 ? "#DC2626" : total > 0 ? "#F59E0B" : "#16A34A";
            string iconHex = !ruleMetadataAvailable ? "#E2E8F0" : total > 0 && critical > 0 ? "#FEE2E2" : total > 0 ? "#FEF3C7" : "#DCFCE7";
            string borderHex = !ruleMetadataAvailable ? "#CBD5E1" : total > 0 && critical > 0 ? "#FCA5A5" : total > 0 ? "#FCD34D" : "#BBF7D0";
            UnprotectedProblemAccent.Background = BrushFromHex(accentHex);
            UnprotectedProblemIconBadge.Background = BrushFromHex(iconHex);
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
    /// Short form for callers that only have one issue count per kind. Monitor issues become the
    /// critical count and agent issues become the offline count. Warn, unknown, disabled and stale
    /// are passed as zero, and negative counts are raised to zero.
    /// </summary>
    private void UpdateHealthSnapshotGraphs(int monitorTotal, int ok, int monitorIssueCount, int agentTotal, int online, int agentIssueCount)
    {
        int monitorIssues = Math.Max(0, monitorIssueCount);
        int agentIssues = Math.Max(0, agentIssueCount);
        UpdateHealthSnapshotGraphs(monitorTotal, ok, 0, monitorIssues, 0, 0, agentTotal, online, 0, agentIssues);
    }

    private void UpdateHealthSnapshotGraphs(
        int monitorTotal,
        int ok,
        int warn,
        int crit,
        int unknown,
        int disabled,
        int agentTotal,
        int online,
        int stale,
        int offline)
    {
        // The key joins the language code with every count. A language switch therefore forces a
        // redraw even when the counts are unchanged.
        string renderKey = string.Join("|",
            LocalizationService.Instance.CurrentCode,
            monitorTotal,
            ok,
            warn,
            crit,
            unknown,
            disabled,
            agentTotal,
            online,
            stale,
            offline);
        // Identical inputs leave the panel untouched, which avoids clearing and rebuilding both
        // donut canvases on every poll.
        if (string.Equals(_lastHealthPanelRenderKey, renderKey, StringComparison.Ordinal))
        {
            return;
        }
        _lastHealthPanelRenderKey = renderKey;

        // The summary format switches to the variant with the disabled count only when disabled is
        // above zero. Both formats receive all six values.
        DashboardHealthSummaryText.Text = monitorTotal == 0
            ? L.T("Dyn_115")
            : L.F(disabled > 0 ? "Runtime_MonitorHealthSummaryWithDisabled" : "Runtime_MonitorHealthSummary", monitorTotal, ok, warn, crit, unknown, disabled);
        // Every row is a share of monitorTotal, so the rows need not add up to 100 if the counts
        // do not sum to the total.
        UpdateDashboardHealthRow(DashboardMonitorOkRowText, DashboardMonitorOkProgress, "OK", ok, monitorTotal);
        UpdateDashboardHealthRow(DashboardMonitorWarnRowText, DashboardMonitorWarnProgress, "WARN", warn, monitorTotal);
        UpdateDashboardHealthRow(DashboardMonitorCritRowText, DashboardMonitorCritProgress, "CRIT", crit, monitorTotal);
        UpdateDashboardHealthRow(DashboardMonitorUnknownRowText, DashboardMonitorUnknownProgress, L.T("Common_Unknown"), unknown, monitorTotal);
        UpdateDashboardHealthRow(DashboardMonitorDisabledRowText, DashboardMonitorDisabledProgress, L.T("Common_Disabled"), disabled, monitorTotal);
        DashboardMonitorDonutTotalText.Text = monitorTotal.ToString(LocalizationService.Instance.CurrentCulture);
        DashboardMonitorDonutCaptionText.Text = monitorTotal == 1 ? L.T("Runtime_MonitorSingular") : L.T("Runtime_MonitorsPlural");
        // The segments are drawn in list order, clockwise from the top. This order sets where each
        // colour sits on the ring.
        DrawDashboardDonut(DashboardMonitorDonutCanvas, monitorTotal,
        [
            new DashboardDonutSegment("OK", ok, "#198754"),
            new DashboardDonutSegment("WARN", warn, "#FFC107"),
            new DashboardDonutSegment("CRIT", crit, "#DC3545"),
            new DashboardDonutSegment(L.T("Common_Unknown"), unknown, "#6C757D"),
            new DashboardDonutSegment(L.T("Common_Disabled"), disabled, "#0D6EFD")
        ]);

        // Same pattern for agents: a fixed text when there are none, otherwise a formatted summary
        // of online, stale and offline.
        DashboardAgentSummaryText.Text = agentTotal == 0
            ? L.T("Dyn_116")
            : L.F("Runtime_AgentHealthSummary", agentTotal, online, stale, offline);
        UpdateDashboardHealthRow(DashboardAgentOnlineRowText, DashboardAgentOnlineProgress, L.T("Common_Online"), online, agentTotal);
        UpdateDashboardHealthRow(DashboardAgentStaleRowText, DashboardAgentStaleProgress, L.T("Common_Stale"), stale, agentTotal);
        UpdateDashboardHealthRow(DashboardAgentOfflineRowText, DashboardAgentOfflineProgress, L.T("Common_Offline"), offline, agentTotal);
        DashboardAgentDonutTotalText.Text = agentTotal.ToString(LocalizationService.Instance.CurrentCulture);
        DashboardAgentDonutCaptionText.Text = agentTotal == 1 ? L.T("Runtime_AgentSingular") : L.T("Runtime_AgentsPlural");
        DrawDashboardDonut(DashboardAgentDonutCanvas, agentTotal,
        [
            new DashboardDonutSegment(L.T("Common_Online"), online, "#198754"),
            new DashboardDonutSegment(L.T("Common_Stale"), stale, "#FFC107"),
            new DashboardDonutSegment(L.T("Common_Offline"), offline, "#DC3545")
        ]);
    }

    /// <summary>
    /// A bar shows Percent(value, total). When the total is zero or negative, the label uses a
    /// format without numbers and the bar is 0.
    /// </summary>
    private static void UpdateDashboardHealthRow(TextBlock label, ProgressBar bar, string name, int value, int total)
    {
        int percent = Percent(value, total);
        bar.Value = percent;
        label.Text = total <= 0 ? L.F("Runtime_HealthRowNone", name) : L.F("Runtime_HealthRowValue", name, value, total, percent);
    }

    /// <summary>
    /// Clears the canvas and draws a grey background ring first, so an empty chart still shows a
    /// ring.
    /// </summary>
    private static void DrawDashboardDonut(Canvas canvas, int total, IReadOnlyList<DashboardDonutSegment> segments)
    {
        canvas.Children.Clear();
        var ring = new Ellipse
        {
            Width = 136,
            Height = 136,
            StrokeThickness = 17,
            Stroke = DashboardBrush("#E9ECEF"),
            Fill = Brushes.Transparent
        };
        canvas.Children.Add(ring);

        // Zero-value segments are dropped before drawing, so they take no angle and leave no gap.
        List<DashboardDonutSegment> active = segments.Where(segment => segment.Value > 0).ToList();
        if (total <= 0 || active.Count == 0) return;
        // A single segment would be a 360-degree arc whose start and end points coincide, and WPF
        // draws nothing for such an arc. A full ellipse in that colour is drawn instead.
        if (active.Count == 1)
        {
            var fullRing = new Ellipse
            {
                Width = 136,
                Height = 136,
                StrokeThickness = 17,
                Stroke = DashboardBrush(active[0].Colour),
                Fill = Brushes.Transparent
            };
            canvas.Children.Add(fullRing);
            return;
        }

        // -90 degrees is the top of the circle because screen y grows downward.
        double startAngle = -90;
        foreach (DashboardDonutSegment segment in active)
        {
            // Each segment's sweep is its share of 360. Example: total 10 with values 5, 3 and 2
            // gives sweeps of 180, 108 and 72, starting at -90, 90 and 198.
            double fullSweep = (double)segment.Value / Math.Max(1, total) * 360;
            // 1.6 degrees is trimmed from each arc to leave a gap before the next one, so the
            // drawn sweeps are 178.4, 106.4 and 70.4. A floor of 1 degree keeps tiny shares
            // visible.
            double visibleSweep = Math.Max(1, fullSweep - 1.6);
            DrawDashboardDonutSegment(canvas, 68, 68, 54, startAngle, visibleSweep, 17, segment.Colour);
            // The start angle advances by the untrimmed sweep, so the gaps do not add up and push
            // later segments out of place.
            startAngle += fullSweep;
        }
    }

    /// <summary>
    /// Draws one open arc as a stroked path, with no fill, from the start angle through the sweep.
    /// </summary>
    private static void DrawDashboardDonutSegment(Canvas canvas, double cx, double cy, double radius, double startAngle, double sweepAngle, double strokeThickness, string colour)
    {
        Point start = DashboardDonutPoint(cx, cy, radius, startAngle);
        Point end = DashboardDonutPoint(cx, cy, radius, startAngle + sweepAngle);
        var figure = new PathFigure { StartPoint = start, IsClosed = false, IsFilled = false };
        // IsLargeArc must be set for sweeps over 180 degrees. Otherwise WPF would join the same
        // two points along the shorter side of the circle.
        figure.Segments.Add(new ArcSegment
        {
            Point = end,
            Size = new Size(radius, radius),
            IsLargeArc = sweepAngle > 180,
            SweepDirection = SweepDirection.Clockwise
        });

        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        var path = new System.Windows.Shapes.Path
        {
            Data = geometry,
            Stroke = DashboardBrush(colour),
            StrokeThickness = strokeThickness,
            StrokeStartLineCap = PenLineCap.Flat,
            StrokeEndLineCap = PenLineCap.Flat,
            Fill = Brushes.Transparent
        };
        canvas.Children.Add(path);
    }

    /// <summary>
    /// Converts polar coordinates in degrees to a canvas point. Angles grow clockwise on screen.
    /// Example: -90 degrees with centre (68, 68) and radius 54 gives (68, 14).
    /// </summary>
    private static Point DashboardDonutPoint(double cx, double cy, double radius, double angleDegrees)
    {
        double angle = angleDegrees * Math.PI / 180;
        return new Point(cx + radius * Math.Cos(angle), cy + radius * Math.Sin(angle));
    }

    private static Brush DashboardBrush(string colour)
    {
        // Parses a colour string through WPF's BrushConverter. A new brush is created on every
        // call.
        return (Brush)new BrushConverter().ConvertFromString(colour)!;
    }

    /// <summary>
    /// Builds a string describing every input the quota panel depends on: language, scope settings,
    /// the summary items, the plan buckets, and the per-organisation monitor and agent counts.
    /// </summary>
    private string BuildAccountLimitsRenderKey(LimitsOverviewDto? limits)
    {
        var builder = new StringBuilder(512);
        builder
            .Append(LocalizationService.Instance.CurrentCode)
            .Append('|')
            .Append(_isOrganisationWideScope ? '1' : '0')
            .Append('|')
            .Append(_scopeViewMode)
            .Append('|')
            .Append(SelectedScopeOrganisationId());

        LimitSummaryDto? summary = limits?.Summary;
        AppendLimitUsageRenderKey(builder, summary?.Monitors);
        AppendLimitUsageRenderKey(builder, summary?.Agents);
        AppendLimitUsageRenderKey(builder, summary?.Users);
        AppendLimitUsageRenderKey(builder, summary?.ChildOrgs);

        // Buckets, groups and organisations are sorted by id, so the key does not change when the
        // server or the local lists return the same items in a different order.
        foreach (LimitBucketDto bucket in (limits?.Buckets ?? []).OrderBy(item => item.RootOrgId))
        {
            builder
                .Append("|B:")
                .Append(bucket.RootOrgId)
                .Append(':')
                .Append(bucket.RootOrgName)
                .Append(':')
                .Append(bucket.PlanLabel)
                .Append(':')
                .Append(bucket.PlanStatus)
                .Append(':')
                .Append(bucket.OrganisationCount);
        }

        // Only the count of monitors per organisation and ownership flag goes into the key, not
        // their contents. A missing organisation id is counted under 0.
        foreach (var group in CurrentMonitorRows()
            .GroupBy(row => new { OrgId = row.Source.OrgId ?? 0, IsOwn = row.IsOwnedBySignedInUser })
            .OrderBy(group => group.Key.OrgId)
            .ThenBy(group => group.Key.IsOwn))
        {
            builder
                .Append("|M:")
                .Append(group.Key.OrgId)
                .Append(':')
                .Append(group.Key.IsOwn ? '1' : '0')
                .Append(':')
                .Append(group.Count());
        }

        foreach (var group in CurrentAgentRows()
            .GroupBy(row => new { OrgId = row.Source.OrgId ?? 0, IsOwn = row.IsOwnedBySignedInUser })
            .OrderBy(group => group.Key.OrgId)
            .ThenBy(group => group.Key.IsOwn))
        {
            builder
                .Append("|A:")
                .Append(group.Key.OrgId)
                .Append(':')
                .Append(group.Key.IsOwn ? '1' : '0')
                .Append(':')
                .Append(group.Count());
        }

        // Organisation names are included, so a rename in the scope filter also forces a rebuild.
        foreach (OrgDto org in _scopeFilterOrganisations.OrderBy(org => org.Id))
        {
            builder
                .Append("|O:")
                .Append(org.Id)
                .Append(':')
                .Append(org.Name);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Appends one usage item's fields to the key.
    /// </summary>
    private static void AppendLimitUsageRenderKey(StringBuilder builder, LimitUsageDto? item)
    {
        if (item is null)
        {
            // A distinct marker keeps a missing item from producing the same key as a present one.
            builder.Append("|L:null");
            return;
        }

        builder
            .Append("|L:")
            .Append(item.Key)
            .Append(':')
            .Append(item.Label)
            .Append(':')
            .Append(item.Used)
            .Append(':')
            .Append(item.Max)
            .Append(':')
            .Append(item.Remaining?.ToString(CultureInfo.InvariantCulture) ?? "null")
            .Append(':')
            .Append(item.Unlimited ? '1' : '0')
            .Append(':')
            .Append(item.PercentUsed)
            .Append(':')
            .Append(item.PercentLeft);
    }

    /// <summary>
    /// Redraws the quota bars and the breakdown list unless nothing they depend on has changed.
    /// </summary>
    private void UpdateAccountLimitsGraphs(LimitsOverviewDto? limits)
    {
        // Compare the exact visible rendering inputs plus the full API
        // contract (including every organisation bucket) before rebuilding
        // quota panels.
        string renderKey = BuildAccountLimitsRenderKey(limits) +
            JsonSerializer.Serialize(limits);
        // The skip applies only to non-null limits. A null overview always re-renders the
        // unavailable state, even if it was already shown.
        if (limits is not null && string.Equals(
            _lastAccountLimitsPanelRenderKey,
            renderKey,
            StringComparison.Ordinal))
        {
            return;
        }

        _lastAccountLimitsPanelRenderKey = renderKey;

        // The summary bars only make sense when there is a single plan;
        // all-plans totals add up incomparable numbers.
        bool multiPlan = limits?.Buckets?.Count > 1;
        QuotaSummaryBars.Visibility = multiPlan ? Visibility.Collapsed : Visibility.Visible;

        // Only an explicit false for Available hides the summary. A null Available still uses the
        // summary.
        LimitSummaryDto? summary = limits?.Available == false
            ? null
            : limits?.Summary;
        // The per-account title needs exactly one bucket. With zero or several buckets, the
        // all-plans title is used.
        LimitBucketDto? bucket = limits?.Buckets?.Count == 1
            ? limits.Buckets[0]
            : null;

        // With no summary, every bar is reset to its unavailable text and the breakdown is cleared
        // before returning.
        if (summary is null)
        {
            LimitsGraphTitle.Text = L.T("Xaml_263");
            LimitsGraphSubtitle.Text = L.T("Quota_Unavailable");
            UpdateLimitBar(LimitMonitorsText, LimitMonitorsProgress, LimitMonitorsLeftText, "Xaml_177", null);
            UpdateLimitBar(LimitAgentsText, LimitAgentsProgress, LimitAgentsLeftText, "Xaml_067", null);
            UpdateLimitBar(LimitUsersText, LimitUsersProgress, LimitUsersLeftText, "Common_Users", null);
            UpdateLimitBar(LimitChildOrgsText, LimitChildOrgsProgress, LimitChildOrgsLeftText, "Common_ChildOrganisations", null);
            UpdateLimitUsageBreakdown(null);
            return;
        }

        // The null-forgiving operator holds because the IsNullOrWhiteSpace check above rules out a
        // null name on this branch.
        string rootName = string.IsNullOrWhiteSpace(bucket?.RootOrgName) ? L.T("Common_Account") : bucket.RootOrgName!.Trim();

        LimitsGraphTitle.Text = bucket is null ? L.T("Quota_AllPlans") : L.F("Runtime_AccountLimitsTitle", rootName);
        LimitsGraphSubtitle.Text = L.T("Quota_Scope") + "\n" +
            L.T("Quota_AgentBasis") + "\n" +
            L.F("Quota_Checked", TimeDisplay.FormatTimestamp(limits?.CheckedAt, L.T("Quota_Missing")));
        UpdateLimitBar(LimitMonitorsText, LimitMonitorsProgress, LimitMonitorsLeftText, "Xaml_177", summary.Monitors);
        UpdateLimitBar(LimitAgentsText, LimitAgentsProgress, LimitAgentsLeftText, "Xaml_067", summary.Agents);
        UpdateLimitBar(LimitUsersText, LimitUsersProgress, LimitUsersLeftText, "Common_Users", summary.Users);
        UpdateLimitBar(LimitChildOrgsText, LimitChildOrgsProgress, LimitChildOrgsLeftText, "Common_ChildOrganisations", summary.ChildOrgs);
        UpdateLimitUsageBreakdown(limits);
    }

    /// <summary>
    /// Rebuilds the rows in _limitUsageBreakdownRows: one per plan bucket, followed by one per
    /// organisation.
    /// </summary>
    private void UpdateLimitUsageBreakdown(LimitsOverviewDto? limits)
    {
        // The title control is checked because the method can run before those controls exist. In
        // that case nothing is cleared or set.
        if (LimitUsageBreakdownTitleText is null)
        {
            return;
        }

        _limitUsageBreakdownRows.Clear();

        LimitUsageBreakdownTitleText.Text = L.T("Quota_AllPlans");
        LimitUsageBreakdownScopeText.Text = L.T("Quota_Scope");
        LimitUsageBreakdownSummaryText.Text = L.T("Quota_AgentBasis");

        // Uses the same availability rule as the summary: rows are built only when Available is
        // not explicitly false and a summary exists.
        if (limits is not null && limits.Available is not false && limits.Summary is not null)
        {
            foreach (LimitBucketDto plan in limits.Buckets ?? [])
            {
                // The numeric constructor arguments are all zero. These rows show their data only
                // through the Quota text properties set afterwards.
                LimitUsageBreakdownRowView row = new(
                    plan.RootOrgName ?? L.T("Common_Account"),
                    L.F("Quota_Bucket", L.D(plan.PlanLabel ?? "")),
                    0,
                    0,
                    0,
                    0,
                    0,
                    0);
                row.QuotaMonitorLine = plan.Items?.Monitors is null
                    ? L.T("Quota_Missing")
                    : FormatLimitCompact(plan.Items.Monitors, "Xaml_250");
                row.QuotaAgentLine = plan.Items?.Agents is null
                    ? L.T("Quota_Missing")
                    : FormatLimitCompact(plan.Items.Agents, "Xaml_257");
                row.QuotaBadge = string.Empty;
                // FormatLimitCompact returns an empty string for a missing item, and the Where
                // drops it, so no dangling separator appears.
                row.QuotaExtra = string.Join(" · ", new[]
                {
                    FormatLimitCompact(plan.Items?.Users, "Common_UsersLower"),
                    FormatLimitCompact(plan.Items?.ChildOrgs, "Common_ChildOrganisationsLower")
                }.Where(x => !string.IsNullOrEmpty(x)));
                _limitUsageBreakdownRows.Add(row);
            }

            foreach (LimitOrgUsageDto org in limits.Orgs ?? [])
            {
                var row = new LimitUsageBreakdownRowView(
                    org.OrgName ?? L.F("Runtime_OrganisationNumber", org.OrgId),
                    L.T("Quota_Organisation"),
                    0,
                    0,
                    0,
                    0,
                    0,
                    0)
                {
                    QuotaMonitorLine = org.Usage?.Monitors?.ToString() ?? L.T("Quota_Missing"),
                    QuotaAgentLine = org.Usage?.Agents?.ToString() ?? L.T("Quota_Missing"),
                    QuotaBadge = string.Empty,
                    QuotaExtra = L.F("Quota_UsersChildren", org.Usage?.Users?.ToString() ?? L.T("Quota_Missing"), org.Usage?.ChildOrgs?.ToString() ?? L.T("Quota_Missing"))
                };
                _limitUsageBreakdownRows.Add(row);
            }
        }

        LimitUsageBreakdownEmptyText.Text = L.T("Quota_Unavailable");
        // The empty message and the list are shown in turn, driven by the row count just built.
        LimitUsageBreakdownEmptyText.Visibility = _limitUsageBreakdownRows.Count == 0
            ? Visibility.Visible
            : Visibility.Collapsed;
        LimitUsageBreakdownRowsList.Visibility = _limitUsageBreakdownRows.Count == 0
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    /// <summary>
    /// Chooses a display label. A blank server label falls back to the localisation key, and so
    /// does a blank result from L.D, so the label is never left empty by either step.
    /// </summary>
    private static string LocalizeLimitLabel(string? serverLabel, string fallbackKey, bool lowerCase)
    {
        string label = string.IsNullOrWhiteSpace(serverLabel) ? L.T(fallbackKey) : L.D(serverLabel.Trim());
        if (string.IsNullOrWhiteSpace(label))
        {
            label = L.T(fallbackKey);
        }

        // Lower-casing uses the current UI culture, so the result follows language-specific casing
        // rules.
        return lowerCase ? label.ToLower(LocalizationService.Instance.CurrentCulture) : label;
    }

    private static string FormatLimitCompact(LimitUsageDto? item, string fallbackKey)
    {
        if (item is null) return string.Empty;
        string label = LocalizeLimitLabel(item.Label, fallbackKey, lowerCase: true);
        // A max of zero or below is treated as unlimited, just like the Unlimited flag, and shows
        // only the used count.
        if (item.Unlimited || item.Max <= 0)
        {
            return L.F("Runtime_LimitCompactUnlimited", item.Used, label);
        }

        // The server's remaining value wins. When it is absent, remaining is max minus used,
        // floored at zero. Example: used 12 with max 10 gives 0.
        int remaining = item.Remaining ?? Math.Max(0, item.Max - item.Used);
        return L.F("Runtime_LimitCompactFinite", item.Used, item.Max, label, remaining);
    }

    /// <summary>
    /// Fills one quota row: a label, a progress bar and a text for what is left.
    /// </summary>
    private void UpdateLimitBar(TextBlock label, ProgressBar bar, TextBlock leftLabel, string fallbackKey, LimitUsageDto? item)
    {
        string localizedLabel = LocalizeLimitLabel(item?.Label, fallbackKey, lowerCase: false);
        if (item is null)
        {
            label.Text = L.F("Runtime_LimitUnavailable", localizedLabel);
            bar.Value = 0;
            leftLabel.Text = string.Empty;
            return;
        }

        // Unlimited quotas and those with a max of zero or below show an empty bar and the fixed
        // unlimited text.
        if (item.Unlimited || item.Max <= 0)
        {
            label.Text = L.F("Runtime_LimitUsedUnlimited", localizedLabel, item.Used);
            bar.Value = 0;
            leftLabel.Text = L.T("Dyn_127");
            return;
        }

        // The percentages come from the server rather than from Used and Max, and are clamped to
        // 0–100 so the bar stays in range.
        int percentUsed = Math.Clamp(item.PercentUsed, 0, 100);
        int percentLeft = Math.Clamp(item.PercentLeft, 0, 100);
        int remaining = item.Remaining ?? Math.Max(0, item.Max - item.Used);
        bar.Value = percentUsed;
        label.Text = L.F("Runtime_LimitUsedFinite", localizedLabel, item.Used, item.Max, percentUsed);
        leftLabel.Text = L.F("Runtime_LimitRemaining", remaining, percentLeft);
    }

    /// <summary>
    /// Whole percentage of part in total. A zero or negative total gives 0.
    /// </summary>
    private static int Percent(int part, int total)
    {
        if (total <= 0)
        {
            return 0;
        }

        // Math.Round rounds halves to even, so 5 of 8 (62.5) gives 62 and 1 of 3 gives 33. The
        // clamp caps a part larger than the total at 100 and a negative part at 0.
        return Math.Clamp((int)Math.Round(part * 100.0 / total), 0, 100);
    }

    /// <summary>
    /// Writes the refresh status from the poll timer's state and interval, then refreshes the time
    /// zone labels.
    /// </summary>
    private void UpdateAutoRefreshText()
    {
        // Returns before any update, including the time zone labels, when the status control does
        // not exist yet.
        if (AutoRefreshText is null)
        {
            return;
        }

        string headerRefresh = _pollTimer.IsEnabled ? L.F("Runtime_NextRefreshAbout", _pollSeconds) : L.T("Runtime_NextRefreshPaused");
        AutoRefreshText.Text = _pollTimer.IsEnabled
            ? L.F("Runtime_AutoRefreshStatus", _pollSeconds, TimeDisplay.NowClock(), _pollSeconds, TimeDisplay.ViewerTimeZoneId)
            : L.F("Runtime_AutoRefreshPausedStatus", _pollSeconds, TimeDisplay.NowClock(), TimeDisplay.ViewerTimeZoneId);
        // The header label is set inside its own try block, so a failure there still lets the time
        // zone labels update.
        try
        {
            HeaderNextRefreshText.Text = headerRefresh;
        }
        catch
        {
        }

        UpdateTimeZoneLabels();
    }

    /// <summary>
    /// Shows the viewer's time zone id in the header, the status area and the dashboard. Exceptions
    /// are swallowed, so a failure can leave some labels stale.
    /// </summary>
    private void UpdateTimeZoneLabels()
    {
        try
        {
            string timezone = L.F("Tpl_Timezone", TimeDisplay.ViewerTimeZoneId);
            ViewerTimezoneText.Text = timezone;
            HeaderTimeZoneText.Text = TimeDisplay.ViewerTimeZoneId;
            HeaderTimeZoneText.ToolTip = timezone;
            DashboardTimezoneText.Text = timezone;
        }
        catch
        {
        }
    }
}
