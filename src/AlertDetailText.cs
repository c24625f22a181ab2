/*
 * Builds the texts of the alert detail, the monitor detail and the clipboard summary, and decides
 * which alerts and feed events pass the list filters. Many values sit on the DTO twice, once at
 * the root and once under State or Incident, so the readers merge them with
 * WebLinkHelper.FirstNonEmpty, mostly root first. Every labelled row goes through Line, which
 * sends its value through OrNotReported, so a blank value still gives a row rather than a gap.
 * Chips returns a fixed-order array whose positions the window reads by index.
 */
namespace ZendaTec;

/// <summary>
/// The texts of the alert detail, the monitor detail and the copied summary, and the alert and
/// activity filter rules; free of WPF so tests can reach them. A missing value reads "not reported".
/// </summary>
public static class AlertDetailText
{
    /// <summary>
    /// filter is all, critical, warning or mine.
    /// </summary>
    public static bool MatchesAlertFilter(AlertEventView alert, string filter) => filter switch
    {
        "critical" => alert.IsCritical,
        "warning" => alert.IsWarning,
        "mine" => alert.IsOwnedBySignedInUser,
        _ => true
    };

    /// <summary>
    /// kind is all or an AlertEventView.Kind; a time window keeps events at or after now - window,
    /// and drops events without a time.
    /// </summary>
    public static bool MatchesActivityFilter(AlertEventView item, string kind, TimeSpan? window, DateTimeOffset now)
        => (kind == "all" || item.Kind == kind) && (window is null || item.EventTime >= now - window);

    /// <summary>
    /// Closed when the incident flag is true or either closed timestamp is non-empty. An incident
    /// whose IsClosed is false but which has a ClosedAt value still counts as closed.
    /// </summary>
    public static bool IsClosed(AlertEventDto alert)
        => alert.Incident?.IsClosed == true || WebLinkHelper.FirstNonEmpty(alert.ClosedAt, alert.Incident?.ClosedAt).Length > 0;

    /// <summary>
    /// The AppIcon kind: closed, snoozed, acknowledged, critical, warning, or null.
    /// </summary>
    public static string? IconKind(AlertEventView alert)
        => IsClosed(alert.Source) ? "closed"
            : alert.IsSnoozed ? "snoozed"
            : alert.IsAcknowledged ? "acknowledged"
            : alert.IsCritical ? "critical"
            : alert.IsWarning ? "warning"
            : null;

    /// <summary>
    /// Expects the normalised upper-case form that AlertEventView.Severity produces. An unlisted
    /// value such as "INFO" is shown as it came.
    /// </summary>
    public static string SeverityLabel(string severity) => severity switch
    {
        "CRITICAL" => L.T("Model_StatusCritical"),
        "WARNING" => L.T("Model_StatusWarning"),
        "OK" => L.T("Model_StatusOk"),
        "UNKNOWN" => L.T("Model_StatusUnknown"),
        _ => severity
    };

    /// <summary>
    /// For example, an open CRITICAL alert gives the critical label, " · ", then the open label.
    /// </summary>
    public static string CurrentStatus(AlertEventView alert)
        => SeverityLabel(alert.Severity) + " · " + L.T(IsClosed(alert.Source) ? "Model_StatusClosed" : "Model_StatusOpen");

    /// <summary>
    /// StateText is empty when the alert is neither acknowledged nor snoozed, and only then does
    /// the open or closed sentence appear.
    /// </summary>
    public static string StateSummary(AlertEventView alert)
        => alert.StateText is { Length: > 0 } state ? state
            : L.T(IsClosed(alert.Source) ? "Runtime_ThisIncidentClosed" : "Runtime_ThisIncidentOpen");

    /// <summary>
    /// The six chips in order: incident, monitor, owner, acknowledgement, snooze, permission.
    /// </summary>
    public static string[] Chips(AlertEventView alert)
    {
        // The snooze chip and the acknowledgement time read the root value first and the State or
        // Incident copy second.
        var source = alert.Source;
        // Empty when neither source reports a time, which picks the acknowledgement chip's variant
        // without a time.
        var acknowledgedAt = AcknowledgedAt(source);
        // Ready when any one of acknowledge, snooze or close is allowed. Note-only when just note
        // is allowed. Otherwise disabled.
        var permission = PermissionPolicy.Action(source.State, "acknowledge") || PermissionPolicy.Action(source.State, "snooze") || PermissionPolicy.Action(source.State, "close")
            ? "Runtime_ChipActionsReady"
            : PermissionPolicy.Action(source.State, "note") ? "Runtime_ChipActionsNoteOnly" : "Runtime_ChipActionsDisabled";
        // MainWindow.ShowAlertDetail reads this array by index 0 to 5, so reordering or adding
        // entries must be matched there.
        return
        [
            alert.IncidentId > 0 ? L.F("Runtime_ChipIncident", alert.IncidentId) : L.T("Runtime_ChipIncidentNone"),
            L.F("Runtime_ChipMonitor", OrNotReported(alert.MonitorName)),
            L.F("Runtime_ChipOwner", alert.OwnerText),
            !alert.IsAcknowledged ? L.T("Runtime_ChipAckNone")
                : acknowledgedAt.Length == 0 ? L.F("Runtime_ChipAck", OrNotReported(alert.AcknowledgedBy))
                : L.F("Runtime_ChipAckAt", OrNotReported(alert.AcknowledgedBy), Time(acknowledgedAt)),
            alert.IsSnoozed ? L.F("Runtime_SnoozedUntilValue", Time(SnoozedUntil(source))) : L.T("Runtime_ChipSnoozeOff"),
            L.T(permission)
        ];
    }

    /// <summary>
    /// The monitor name falls back to the not-reported text, while the owner text already carries
    /// its own unknown-owner fallback.
    /// </summary>
    public static string Subtitle(AlertEventView alert)
        => L.F("Runtime_DetailSubtitle", OrNotReported(alert.MonitorName), alert.OwnerText);

    public static string Timing(AlertEventView alert)
    {
        // Each timing value takes the root field first and the incident's copy second.
        var source = alert.Source;
        // The trigger count is the larger of the two counts, with a missing incident counting as
        // 0. For example, root 3 and incident 5 give 5.
        var lines = new List<string>
        {
            Line("Detail_Opened", Time(WebLinkHelper.FirstNonEmpty(source.OpenedAt, source.Incident?.OpenedAt))),
            Line("Detail_LastTriggered", Time(WebLinkHelper.FirstNonEmpty(source.EventTime, source.CreatedAt))),
            Line("Detail_TriggerCount", Math.Max(source.TriggerCount, source.Incident?.TriggerCount ?? 0).ToString())
        };
        // The snooze line appears only while snoozed, so an unsnoozed alert shows three lines.
        if (alert.IsSnoozed)
        {
            lines.Add(Line("Detail_SnoozedUntil", Time(SnoozedUntil(source))));
        }

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// The technical details: incident, rule, message, acknowledgement, snooze, what the
    /// signed-in user may do and the incident's web address.
    /// </summary>
    public static string Technical(AlertEventView alert, string webAppBaseUrl)
    {
        // Uses the state once for the acknowledgement note and again for the permission lines
        // below.
        var source = alert.Source;
        var state = source.State;
        // An incident id of 0 or less is passed as blank and so reads as not reported.
        var lines = new List<string>
        {
            Line("Detail_ID", alert.IncidentId > 0 ? alert.IncidentId.ToString() : ""),
            Line("Detail_Status", WebLinkHelper.FirstNonEmpty(source.Status, source.Incident?.Status)),
            Line("Detail_Severity", SeverityLabel(alert.Severity)),
            Line("Model_Rule", source.Rule?.Name),
            Line("Detail_Level", source.Rule?.Level),
            Line("Detail_Message", WebLinkHelper.FirstNonEmpty(source.Message, source.Summary))
        };
        // The who, when and note lines appear only for an acknowledged alert.
        if (alert.IsAcknowledged)
        {
            // AcknowledgedBy is blank when no name or email is reported, and then reads as not
            // reported.
            lines.Add(Line("Detail_AckBy", alert.AcknowledgedBy));
            lines.Add(Line("Detail_AckAt", Time(AcknowledgedAt(source))));
            lines.Add(Line("Detail_AckNote", WebLinkHelper.FirstNonEmpty(source.AcknowledgedNoteTop, state?.AcknowledgedNote)));
        }

        // The snooze rows appear only while snoozed.
        if (alert.IsSnoozed)
        {
            lines.Add(Line("Detail_SnoozedBy", alert.SnoozedBy));
            // Prefers the root snoozed time, then the root silenced time, then the incident's two
            // copies, in that order.
            lines.Add(Line("Detail_SnoozedAt", Time(WebLinkHelper.FirstNonEmpty(source.SnoozedAtTop, source.SilencedAtTop, source.Incident?.SnoozedAt, source.Incident?.SilencedAt))));
            lines.Add(Line("Detail_SnoozeReason", WebLinkHelper.FirstNonEmpty(source.SilencedReason, source.Incident?.SilencedReason)));
        }

        // A missing state or action list joins to an empty string rather than throwing.
        lines.Add(Line("Detail_AvailableActions", string.Join(", ", state?.AvailableActions ?? new List<string>())));
        // A null state or a null CanControl reads as No.
        lines.Add(Line("Detail_CanControl", L.T(state?.CanControl == true ? "Common_Yes" : "Common_No")));
        lines.Add(Line("Detail_CanNote", L.T(state?.CanNote == true ? "Common_Yes" : "Common_No")));
        // The absolute address is preferred over the detail path, and either is passed through
        // BuildUrl with the web app base.
        var link = WebLinkHelper.FirstNonEmpty(source.AbsoluteWebUrl, source.DetailUrl);
        // An empty link stays blank instead of becoming a bare base address.
        lines.Add(Line("Detail_Links", link.Length == 0 ? "" : WebLinkHelper.BuildUrl(webAppBaseUrl, link, "")));
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// The latest check result (the alert's, else its monitor's) and the monitor's last error.
    /// </summary>
    public static string CheckOutput(AlertEventDto alert)
    {
        // The alert's own latest result wins, and the monitor's is used only when the alert has
        // none.
        var latest = alert.LatestResult ?? alert.Monitor?.LatestResult;
        // Each row tolerates a null result, so an alert with no result at all still yields five
        // rows.
        return string.Join(Environment.NewLine,
            Line("Detail_Status", latest?.Status),
            Line("Detail_Time", Time(latest?.RanAt)),
            Line("Detail_Message", latest?.Message),
            Line("Diagnostic_CheckOutput", latest?.Output),
            Line("Detail_LastError", alert.Monitor?.LastError));
    }

    /// <summary>
    /// A null monitor or a monitor without evidence gives the not-reported text instead of the
    /// evidence block.
    /// </summary>
    public static string Evidence(MonitorDto? monitor)
        => monitor?.MonitorEvidence is { } evidence ? EvidenceDisplay.Format(evidence) : L.T("Model_NotReported");

    /// <summary>
    /// The plain-text summary put on the clipboard: incident, monitor, severity, owner, who
    /// acknowledged it (either source; only when acknowledged), the latest note (only when there is
    /// one) and the target.
    /// </summary>
    public static string CopiedSummary(AlertEventView alert)
    {
        // The title line always comes first, and each later line is added only when its rule
        // allows it.
        var source = alert.Source;
        var lines = new List<string> { L.T("Runtime_CopiedSummaryTitle") };
        // An empty summary is skipped entirely rather than shown as not reported.
        if (alert.Summary.Length > 0)
        {
            lines.Add(alert.Summary);
        }

        // An id of 0 or less shows the not-reported text in place of a number.
        lines.Add(L.F("Runtime_CopiedIncident", alert.IncidentId > 0 ? alert.IncidentId.ToString() : L.T("Model_NotReported")));
        lines.Add(L.F("Runtime_CopiedMonitor", OrNotReported(alert.MonitorName)));
        lines.Add(L.F("Runtime_CopiedSeverity", SeverityLabel(alert.Severity)));
        lines.Add(L.F("Runtime_CopiedOwner", alert.OwnerText));
        // The acknowledger line uses the variant with a time only when AcknowledgedAt found one.
        if (alert.IsAcknowledged)
        {
            var at = AcknowledgedAt(source);
            lines.Add(at.Length == 0
                ? L.F("Runtime_CopiedAcknowledgedBy", OrNotReported(alert.AcknowledgedBy))
                : L.F("Runtime_CopiedAcknowledgedByAt", OrNotReported(alert.AcknowledgedBy), Time(at)));
        }

        // This guard also ensures LatestNote is not null on the next line.
        if (!string.IsNullOrWhiteSpace(source.LatestNote?.Note))
        {
            lines.Add(L.F("Runtime_CopiedLatestNoteBy", source.LatestNote.Note.Trim(), source.LatestNote.ActorDisplay));
        }

        // The target comes from the monitor, and a null monitor reads as not reported.
        lines.Add(L.F("Runtime_CopiedTarget", OrNotReported(source.Monitor?.Target)));
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// The monitor detail panel's text for a row built from the freshly fetched monitor.
    /// </summary>
    public static string MonitorDetail(MonitorRowView row)
    {
        // The row is built from the freshly fetched monitor, so the name, status pill, owner and
        // address come from that fetch.
        var monitor = row.Source;
        // Uses the agent's hostname when present. Otherwise it uses the agent-number text built
        // from AgentId, for example with AgentId 7. With neither, it is blank.
        var agent = WebLinkHelper.FirstNonEmpty(row.Agent?.Hostname) is { Length: > 0 } host ? host
            : monitor.AgentId is long agentId ? L.F("Model_AgentNumber", agentId) : "";
        // The lines are joined in display order, with the evidence heading followed by the
        // evidence block as the last two entries.
        return string.Join(Environment.NewLine,
            Line("Detail_Name", row.Name),
            Line("Detail_Status", row.Pill),
            Line("Extra_MonitorType", WebLinkHelper.FirstNonEmpty(monitor.TypeLabel, monitor.Type, monitor.CanonicalType)),
            Line("Detail_Owner", row.OwnerText),
            Line("Detail_Agent", agent),
            Line("Detail_Target", monitor.Target),
            Line("Detail_Frequency", monitor.FrequencySeconds > 0 ? L.F("Runtime_SecondsValue", monitor.FrequencySeconds) : ""),
            Line("Detail_LastRun", Time(monitor.LastRunAt)),
            Line("Detail_NextRun", Time(monitor.NextRunAt)),
            Line("Detail_Failures", monitor.ConsecutiveFailures.ToString()),
            Line("Detail_LastError", monitor.LastError),
            Line("Detail_AlertRules", monitor.AlertRuleCount is null && monitor.ActiveAlertRuleCount is null ? ""
                : L.F("Detail_AlertRuleCounts", OrNotReported(monitor.ActiveAlertRuleCount?.ToString()), OrNotReported(monitor.AlertRuleCount?.ToString()))),
            Line("Detail_ActiveAlertRule", EvidenceDisplay.Boolean(monitor.HasActiveAlertRule?.ToString())),
            Line("Detail_WebAddress", row.WebUrl),
            L.T("Extra_Evidence") + ":",
            Evidence(monitor));
    }

    /// <summary>
    /// Root value first, then the one in State.
    /// </summary>
    private static string AcknowledgedAt(AlertEventDto alert) => WebLinkHelper.FirstNonEmpty(alert.AcknowledgedAtTop, alert.State?.AcknowledgedAt);

    /// <summary>
    /// Root value first, then the one in Incident.
    /// </summary>
    private static string SnoozedUntil(AlertEventDto alert) => WebLinkHelper.FirstNonEmpty(alert.SilencedUntil, alert.Incident?.SilencedUntil);

    /// <summary>
    /// Passes the not-reported text as FormatTimestamp's fallback, so a missing time never leaves a
    /// blank.
    /// </summary>
    private static string Time(string? value) => TimeDisplay.FormatTimestamp(value, L.T("Model_NotReported"));

    /// <summary>
    /// Used wherever a blank should read as not reported, including inside formatted chips and
    /// summary lines.
    /// </summary>
    private static string OrNotReported(string? value) => LocalizationService.Instance.TranslateServerOrLocal(value, "Model_NotReported");

    /// <summary>
    /// Gives L.T(labelKey), then ": ", then the value or the not-reported text.
    /// </summary>
    private static string Line(string labelKey, string? value) => L.T(labelKey) + ": " + OrNotReported(value);
}
