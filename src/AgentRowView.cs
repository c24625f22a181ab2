namespace ZendaTec;

/// <summary>
/// One agent in the agent list and radar. Localised texts are read in the getters, so a language
/// change shows after the list's Items.Refresh().
/// </summary>
public sealed class AgentRowView
{
    public AgentRowView(AgentDto source, long? signedInUserId)
    {
        Source = source;
        Hostname = source.Hostname?.Trim() ?? "";
        // Any state the service does not name is shown as offline.
        var state = source.State?.Trim().ToLowerInvariant();
        State = state is "online" or "stale" ? state : "offline";
        IsOwnedBySignedInUser = signedInUserId is not null && source.UserId == signedInUserId;
    }

    public AgentDto Source { get; }

    public string Hostname { get; }

    /// <summary>
    /// online, stale or offline.
    /// </summary>
    public string State { get; }

    public bool IsOwnedBySignedInUser { get; }

    public bool IsRevoked => Source.TokenRevoked;

    public string Title => Hostname.Length > 0 ? Hostname : L.F("Model_AgentNumber", Source.Id);

    public string StateText => IsRevoked ? L.T("Row_AgentRevoked") : State switch
    {
        "online" => L.T("Common_Online"),
        "stale" => L.T("Common_Stale"),
        _ => L.T("Common_Offline")
    };

    /// <summary>
    /// Operating system, version and last-seen time, each left out when not reported.
    /// </summary>
    public string Detail => string.Join(" · ", new[]
    {
        Source.Os?.Trim(),
        Source.Version?.Trim(),
        string.IsNullOrWhiteSpace(Source.LastSeenAt) ? null : L.F("Model_LastSeenAt", TimeDisplay.FormatTimestamp(Source.LastSeenAt, ""))
    }.Where(part => !string.IsNullOrEmpty(part)));

    public string OwnerText => LocalizationService.Instance.TranslateServerOrLocal(WebLinkHelper.FirstNonEmpty(Source.OwnerName, Source.OwnerEmail), "Model_UnknownOwner");

    public string StateColour => IsRevoked ? "#6C757D" : State switch
    {
        "online" => "#198754",
        "stale" => "#FFC107",
        _ => "#DC3545"
    };
}
