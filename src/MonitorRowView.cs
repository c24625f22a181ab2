namespace ZendaTec;

/// <summary>
/// One monitor in the monitor and problem lists. Localised texts are read in the getters, so a
/// language change shows after the list's Items.Refresh().
/// </summary>
public sealed class MonitorRowView
{
    /// <summary>
    /// Owner badge colours; an owner's palette index picks one, wrapping round when there are more
    /// owners than colours.
    /// </summary>
    private static readonly string[] OwnerBadgePalette = ["#0D6EFD", "#6F42C1", "#D63384", "#FD7E14", "#20C997", "#0DCAF0", "#198754", "#6C757D"];

    public MonitorRowView(MonitorDto source, long? signedInUserId, string webAppBaseUrl, int ownerBadgePaletteIndex, AlertEventDto? activeAlert, AgentDto? agent)
    {
        Source = source;
        ActiveAlert = activeAlert;
        Agent = agent;
        Status = NormaliseStatus(source);
        IsOwnedBySignedInUser = signedInUserId is not null && source.UserId == signedInUserId;
        // No leading slash: BuildUrl adds the slash itself.
        WebUrl = WebLinkHelper.BuildUrl(webAppBaseUrl, WebLinkHelper.FirstNonEmpty(source.Links?.WebUrl, source.Links?.WebPath), $"monitors/{source.Id}");
        OwnerBadgeColour = OwnerBadgePalette[((ownerBadgePaletteIndex % OwnerBadgePalette.Length) + OwnerBadgePalette.Length) % OwnerBadgePalette.Length];
    }

    public MonitorDto Source { get; }

    public AlertEventDto? ActiveAlert { get; }

    public AgentDto? Agent { get; }

    /// <summary>
    /// OK, WARN, CRIT, UNKNOWN or DISABLED. A disabled monitor is DISABLED whatever it last reported.
    /// </summary>
    public string Status { get; }

    public string WebUrl { get; }

    public string OwnerBadgeColour { get; }

    public bool IsOwnedBySignedInUser { get; }

    public string Name => string.IsNullOrWhiteSpace(Source.Name) ? L.F("Model_MonitorNumber", Source.Id) : Source.Name.Trim();

    public string Pill => StatusName(Status);

    /// <summary>
    /// The shown name of a normalised status (OK, WARN, CRIT, DISABLED; anything else is unknown).
    /// </summary>
    public static string StatusName(string status) => status switch
    {
        "OK" => L.T("Model_StatusOk"),
        "WARN" => L.T("Model_StatusWarning"),
        "CRIT" => L.T("Model_StatusCritical"),
        "DISABLED" => L.T("Common_Disabled"),
        _ => L.T("Model_StatusUnknown")
    };

    /// <summary>
    /// The first of: last error, latest result message or status, active alert summary, target.
    /// Line breaks become spaces so the reason fits one line.
    /// </summary>
    public string Detail => WebLinkHelper.FirstNonEmpty(
        Source.LastError,
        Source.LatestResult?.Message,
        Source.LatestResult?.Status,
        ActiveAlert?.Summary,
        Source.Target).ReplaceLineEndings(" ");

    public string OwnerText => LocalizationService.Instance.TranslateServerOrLocal(WebLinkHelper.FirstNonEmpty(Source.OwnerName, Source.OwnerEmail), "Model_UnknownOwner");

    public string StatusColour => Status switch
    {
        "OK" => "#198754",
        "WARN" => "#FFC107",
        "CRIT" => "#DC3545",
        "DISABLED" => "#0D6EFD",
        _ => "#6C757D"
    };

    /// <summary>
    /// Lower is worse: CRIT 0, WARN 1, UNKNOWN 2, OK 3, DISABLED 4.
    /// </summary>
    public int ProblemSortRank => Status switch
    {
        "CRIT" => 0,
        "WARN" => 1,
        "UNKNOWN" => 2,
        "OK" => 3,
        _ => 4
    };

    public bool IsProblem => Status is "CRIT" or "WARN" or "UNKNOWN";

    public bool HasAlertRuleMetadata => Source.AlertRuleCount is not null
        || Source.ActiveAlertRuleCount is not null
        || Source.HasAlertRule is not null
        || Source.HasActiveAlertRule is not null;

    /// <summary>
    /// True only when the service says there is no active rule (explicitly, by a zero count, or by
    /// having no rule at all); false when that is not reported.
    /// </summary>
    public bool IsCritWarnWithoutActiveAlertRule
    {
        get
        {
            if (Status is not ("CRIT" or "WARN"))
            {
                return false;
            }

            var hasActiveRule = Source.HasActiveAlertRule
                ?? (Source.ActiveAlertRuleCount is int active ? active > 0 : (bool?)null)
                ?? (Source.HasAlertRule == false || Source.AlertRuleCount == 0 ? false : (bool?)null);
            return hasActiveRule == false;
        }
    }

    /// <summary>
    /// Gives each distinct owner an index in key order, so the same owner keeps its index (and
    /// colour) whatever order the monitors arrive in.
    /// </summary>
    public static Dictionary<string, int> BuildOwnerBadgePaletteIndexes(List<MonitorDto> monitors)
    {
        var indexes = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var key in monitors.Select(OwnerKey).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal))
        {
            indexes[key] = indexes.Count % OwnerBadgePalette.Length;
        }

        return indexes;
    }

    public static int FindOwnerBadgePaletteIndex(MonitorDto monitor, Dictionary<string, int> indexes)
        => indexes.TryGetValue(OwnerKey(monitor), out var index) ? index : 0;

    private static string OwnerKey(MonitorDto monitor) => ScopeView.OwnerKey(monitor.UserId, monitor.OwnerName, monitor.OwnerEmail);

    private static string NormaliseStatus(MonitorDto monitor)
    {
        if (!monitor.Enabled)
        {
            return "DISABLED";
        }

        return WebLinkHelper.FirstNonEmpty(monitor.Status, monitor.State).ToUpperInvariant() switch
        {
            "OK" or "UP" => "OK",
            "WARN" or "WARNING" => "WARN",
            "CRIT" or "CRITICAL" or "DOWN" => "CRIT",
            "DISABLED" => "DISABLED",
            _ => "UNKNOWN"
        };
    }
}
