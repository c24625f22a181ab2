namespace ZendaTec;

/// <summary>
/// One open alert or feed event. Localised texts are read in the getters, so a language change
/// shows after the list's Items.Refresh().
/// </summary>
public sealed class AlertEventView
{
    public AlertEventView(AlertEventDto source, long? signedInUserId)
    {
        Source = source;
        var ownerId = source.OwnerUserId ?? source.MonitorOwnerUserId ?? source.MonitorUserId ?? source.Monitor?.UserId;
        IsOwnedBySignedInUser = signedInUserId is not null && ownerId == signedInUserId;
        EventTime = TimeDisplay.Parse(RawTime);
    }

    public AlertEventDto Source { get; }

    public bool IsOwnedBySignedInUser { get; }

    public DateTimeOffset? EventTime { get; }

    public long IncidentId => Source.IncidentId != 0 ? Source.IncidentId : Source.Incident?.Id ?? 0;

    public string Summary => WebLinkHelper.FirstNonEmpty(Source.Summary, Source.Message, Source.Monitor?.Name);

    /// <summary>
    /// The same severity as the incident sound and tray notice; UNKNOWN when none is given.
    /// </summary>
    public string Severity => SeverityOf(Source, "UNKNOWN");

    /// <summary>
    /// From the event's severity, else the rule level, the monitor status, the latest result or
    /// the event status, normalised; blank gives the fallback.
    /// </summary>
    public static string SeverityOf(AlertEventDto alert, string fallback)
        => NormalizeAlertText(alert.Severity ?? alert.Rule?.Level ?? alert.Monitor?.Status ?? alert.LatestResult?.Status ?? alert.Status, fallback);

    /// <summary>
    /// Trimmed and upper-cased, with CRIT and WARN spelt out (so a fingerprint starts "CRITICAL|");
    /// blank gives the fallback.
    /// </summary>
    public static string NormalizeAlertText(string? value, string fallback)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }

        var text = value.Trim().ToUpperInvariant();
        return text switch
        {
            "CRIT" => "CRITICAL",
            "WARN" => "WARNING",
            _ => text
        };
    }

    public bool IsCritical => Severity == "CRITICAL";

    public bool IsWarning => Severity == "WARNING";

    public string SeverityColour => Severity switch
    {
        "CRITICAL" => "#DC3545",
        "WARNING" => "#FFC107",
        "OK" => "#198754",
        _ => "#6C757D"
    };

    /// <summary>
    /// The flags sit both at the root (…Top) and in State/Incident; either one set is enough.
    /// </summary>
    public bool IsAcknowledged => Source.IsAcknowledgedTop || Source.State?.IsAcknowledged == true;

    public bool IsSnoozed => Source.IsSilencedTop || Source.Incident?.IsSilenced == true;

    /// <summary>
    /// recovery, trigger or action (a team member's action such as acknowledge or note).
    /// </summary>
    public string Kind => Source.IsRecovery ? "recovery"
        : Source.IsTrigger ? "trigger"
        : !string.IsNullOrWhiteSpace(Source.Action) ? "action"
        : "trigger";

    public string MonitorName => !string.IsNullOrWhiteSpace(Source.Monitor?.Name) ? Source.Monitor.Name.Trim()
        : Source.Monitor is { Id: > 0 } monitor ? L.F("Model_MonitorNumber", monitor.Id)
        : "";

    public string OwnerText => LocalizationService.Instance.TranslateServerOrLocal(WebLinkHelper.FirstNonEmpty(
        Source.OwnerName, Source.MonitorOwnerName, Source.Monitor?.OwnerName,
        Source.OwnerEmail, Source.MonitorOwnerEmail, Source.Monitor?.OwnerEmail), "Model_UnknownOwner");

    /// <summary>
    /// Who acknowledged it and who snoozed it, by name else email, from whichever source has it;
    /// blank when not reported.
    /// </summary>
    public string AcknowledgedBy => WebLinkHelper.FirstNonEmpty(
        Source.AcknowledgedByNameTop, Source.State?.AcknowledgedByName, Source.AcknowledgedByEmailTop, Source.State?.AcknowledgedByEmail);

    public string SnoozedBy => WebLinkHelper.FirstNonEmpty(
        Source.SnoozedByNameTop, Source.SilencedByNameTop, Source.Incident?.SnoozedByName, Source.Incident?.SilencedByName,
        Source.SnoozedByEmailTop, Source.SilencedByEmailTop, Source.Incident?.SnoozedByEmail, Source.Incident?.SilencedByEmail);

    public string TimeText => TimeDisplay.FormatTimestamp(RawTime, "");

    /// <summary>
    /// "Acknowledged by …" and/or "Snoozed by …"; blank when neither applies.
    /// </summary>
    public string StateText
    {
        get
        {
            var parts = new List<string>();
            if (IsAcknowledged)
            {
                parts.Add(L.F("Model_AcknowledgedBy", Who(AcknowledgedBy)));
            }

            if (IsSnoozed)
            {
                parts.Add(L.F("Model_SnoozedBy", Who(SnoozedBy)));
            }

            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// The activity feed's heading: what happened and, for a team action, who did it.
    /// </summary>
    public string Title
    {
        get
        {
            if (Kind == "recovery")
            {
                return L.T("Model_TitleRecovered");
            }

            if (Kind == "trigger")
            {
                return L.T("Model_TitleNeedsAttention");
            }

            var actor = Who(Source.ActionUserName, Source.ActionActorName, Source.ActionUserEmail, Source.ActionActorEmail);
            var action = Source.Action.Trim().ToLowerInvariant();
            var key = action.StartsWith("unack", StringComparison.Ordinal) ? "Model_TitleAcknowledgementRemoved"
                : action.StartsWith("ack", StringComparison.Ordinal) ? "Model_TitleAcknowledged"
                : action.StartsWith("snooze", StringComparison.Ordinal) || action.StartsWith("silence", StringComparison.Ordinal) ? "Model_TitleSnoozed"
                : action.StartsWith("unsnooze", StringComparison.Ordinal) || action.StartsWith("unsilence", StringComparison.Ordinal) || action.StartsWith("resume", StringComparison.Ordinal) ? "Model_TitleResumed"
                : action.StartsWith("note", StringComparison.Ordinal) ? "Model_TitleTeamNote"
                : action.StartsWith("close", StringComparison.Ordinal) ? "Row_TitleClosed"
                : "Model_TitleActivity";
            return L.F(key, actor);
        }
    }

    private string? RawTime => WebLinkHelper.FirstNonEmpty(Source.EventTime, Source.CreatedAt, Source.OpenedAt, Source.Incident?.OpenedAt);

    private static string Who(params string?[] candidates)
        => LocalizationService.Instance.TranslateServerOrLocal(WebLinkHelper.FirstNonEmpty(candidates), "Model_UnknownUser");
}
