/*
 * Covers the view wrappers that turn monitor, agent and alert DTOs into display values. These
 * include status text and problem ranking, ownership against the signed-in user id, and alert-rule
 * protection flags. They also include owner badge palette indexes, agent state, and alert
 * severity, kind, state and time. Each view is built straight from a DTO plus an optional
 * signed-in id, with no service call involved.
 */
using Xunit;

namespace ZendaTec.Tests;

public class RowViewTests
{
    /// <summary>
    /// Only the DTO and the signed-in id vary. The base address, the zero and the two nulls are
    /// fixed constructor arguments that none of these assertions depend on.
    /// </summary>
    private static MonitorRowView Row(MonitorDto monitor, long? signedIn = null)
        => new(monitor, signedIn, "https://app.test/", 0, null, null);

    /// <summary>
    /// Disabled overrides any status. Otherwise a non-blank Status decides regardless of case, so
    /// "Down" gives CRIT. A blank Status falls back to State, and unrecognised text such as
    /// "pending" becomes UNKNOWN.
    /// </summary>
    [Theory]
    [InlineData(false, "crit", null, "DISABLED")]
    [InlineData(true, "Down", "ok", "CRIT")]
    [InlineData(true, " ", "warning", "WARN")]
    [InlineData(true, "up", null, "OK")]
    [InlineData(true, "pending", null, "UNKNOWN")]
    public void StatusComesFromEnabledThenStatusThenState(bool enabled, string? status, string? state, string expected)
    {
        Assert.Equal(expected, Row(new MonitorDto { Enabled = enabled, Status = status, State = state }).Status);
    }

    [Fact]
    public void ProblemsSortCritWarnUnknownAndExcludeOkAndDisabled()
    {
        // The input order differs from the expected one, so the sort on ProblemSortRank alone must
        // produce it. The disabled "crit" monitor must sort last and must not count as a problem
        // despite its status.
        var rows = new[] { "ok", "unknown", "crit", "warn" }
            .Select(s => Row(new MonitorDto { Status = s }))
            .Append(Row(new MonitorDto { Enabled = false, Status = "crit" }))
            .OrderBy(r => r.ProblemSortRank)
            .ToList();

        Assert.Equal(new[] { "CRIT", "WARN", "UNKNOWN", "OK", "DISABLED" }, rows.Select(r => r.Status));
        Assert.Equal(new[] { true, true, true, false, false }, rows.Select(r => r.IsProblem));
    }

    [Fact]
    public void OwnershipNeedsASignedInIdThatMatchesTheOwner()
    {
        // A null signed-in id never gives ownership, even when the DTO's UserId is also unset.
        Assert.True(Row(new MonitorDto { UserId = 7 }, 7).IsOwnedBySignedInUser);
        Assert.False(Row(new MonitorDto { UserId = 7 }, 8).IsOwnedBySignedInUser);
        Assert.False(Row(new MonitorDto(), null).IsOwnedBySignedInUser);
        Assert.True(new AgentRowView(new AgentDto { UserId = 7 }, 7).IsOwnedBySignedInUser);
        Assert.False(new AgentRowView(new AgentDto(), null).IsOwnedBySignedInUser);

        // An alert names its owner in one of three places, the first given wins.
        Assert.True(new AlertEventView(new AlertEventDto { OwnerUserId = 7, Monitor = new MonitorDto { UserId = 8 } }, 7).IsOwnedBySignedInUser);
        Assert.True(new AlertEventView(new AlertEventDto { MonitorOwnerUserId = 7 }, 7).IsOwnedBySignedInUser);
        Assert.True(new AlertEventView(new AlertEventDto { Monitor = new MonitorDto { UserId = 7 } }, 7).IsOwnedBySignedInUser);
        // The alert's own UserId is not one of the three owner fields, so it grants no ownership.
        Assert.False(new AlertEventView(new AlertEventDto { UserId = 7 }, 7).IsOwnedBySignedInUser);
    }

    /// <summary>
    /// HasAlertRuleMetadata is true when any of the four fields is set, even to zero. A row is
    /// unprotected only when its status is crit or warn and a field says there is no rule: a false
    /// flag or a zero count. A true flag or a positive count protects it. An "ok" status never
    /// counts, and with no metadata at all nothing is flagged.
    /// </summary>
    [Theory]
    [InlineData("crit", false, null, null, null, true, true)]
    [InlineData("warn", null, 0, null, null, true, true)]
    [InlineData("crit", null, null, false, null, true, true)]
    [InlineData("crit", true, null, null, null, true, false)]
    [InlineData("crit", null, null, null, 2, true, false)]
    [InlineData("ok", false, null, null, null, true, false)]
    [InlineData("crit", null, null, null, null, false, false)]
    public void UnprotectedOnlyWhenCritOrWarnAndServiceSaysNoActiveRule(
        string status, bool? hasActive, int? activeCount, bool? hasRule, int? ruleCount, bool metadata, bool unprotected)
    {
        var row = Row(new MonitorDto
        {
            Status = status,
            HasActiveAlertRule = hasActive,
            ActiveAlertRuleCount = activeCount,
            HasAlertRule = hasRule,
            AlertRuleCount = ruleCount
        });

        Assert.Equal(metadata, row.HasAlertRuleMetadata);
        Assert.Equal(unprotected, row.IsCritWarnWithoutActiveAlertRule);
    }

    [Fact]
    public void SameOwnerKeepsItsBadgeWhateverTheListOrder()
    {
        // Monitors 1 and 4 share UserId 5 under different names, so the id rather than the name
        // identifies that owner. Monitors 2 and 5 share an email that differs only in case, so
        // emails compare case-insensitively. With monitor 3 that makes three distinct owners.
        // Building from the reversed list must give each owner the same index.
        var monitors = new List<MonitorDto>
        {
            new() { Id = 1, UserId = 5, OwnerName = "Ann" },
            new() { Id = 2, OwnerEmail = "Bo@Example.test" },
            new() { Id = 3, OwnerName = "Cy" },
            new() { Id = 4, UserId = 5, OwnerName = "Ann (renamed)" },
            new() { Id = 5, OwnerEmail = "bo@example.test" }
        };
        var reversed = Enumerable.Reverse(monitors).ToList();
        var forward = MonitorRowView.BuildOwnerBadgePaletteIndexes(monitors);
        var backward = MonitorRowView.BuildOwnerBadgePaletteIndexes(reversed);

        var indexes = monitors.Select(m => MonitorRowView.FindOwnerBadgePaletteIndex(m, forward)).ToList();
        Assert.Equal(indexes, monitors.Select(m => MonitorRowView.FindOwnerBadgePaletteIndex(m, backward)));
        Assert.Equal(indexes[0], indexes[3]);
        Assert.Equal(indexes[1], indexes[4]);
        Assert.Equal(3, indexes.Distinct().Count());
    }

    /// <summary>
    /// State is lower-cased, and "lost" is reported as "offline". IsRevoked mirrors TokenRevoked.
    /// </summary>
    [Theory]
    [InlineData("ONLINE", false, "online")]
    [InlineData("stale", true, "stale")]
    [InlineData("lost", false, "offline")]
    public void AgentStateIsLowerCaseAndRevokedComesFromTheToken(string? state, bool revoked, string expected)
    {
        var agent = new AgentRowView(new AgentDto { State = state, TokenRevoked = revoked }, null);
        Assert.Equal(expected, agent.State);
        Assert.Equal(revoked, agent.IsRevoked);
    }

    [Fact]
    public void AlertStateReadsEitherTheTopFieldsOrTheNestedOnes()
    {
        // The top-level flags and the nested state and incident flags are alternatives, and either
        // one sets IsAcknowledged or IsSnoozed. With neither set, StateText is empty.
        var top = new AlertEventView(new AlertEventDto { IsAcknowledgedTop = true, IsSilencedTop = true }, null);
        var nested = new AlertEventView(new AlertEventDto { State = new AlertStateDto { IsAcknowledged = true }, Incident = new IncidentDto { IsSilenced = true } }, null);
        var neither = new AlertEventView(new AlertEventDto { State = new AlertStateDto(), Incident = new IncidentDto() }, null);

        Assert.True(top.IsAcknowledged && top.IsSnoozed);
        Assert.True(nested.IsAcknowledged && nested.IsSnoozed);
        Assert.False(neither.IsAcknowledged || neither.IsSnoozed);
        Assert.Equal("", neither.StateText);
    }

    [Fact]
    public void AlertSeverityKindAndTimeFallBackInOrder()
    {
        // Severity takes the rule level before the monitor status, so fromRule is CRITICAL
        // although its monitor is OK. IsTrigger gives kind "trigger". A plain Action gives
        // "action". IsRecovery gives "recovery" even with Action "close".
        var fromRule = new AlertEventView(new AlertEventDto { Rule = new RuleDto { Level = "crit" }, Monitor = new MonitorDto { Status = "OK" }, IsTrigger = true }, null);
        var fromMonitor = new AlertEventView(new AlertEventDto { Monitor = new MonitorDto { Status = "warn" }, Action = "acknowledge", CreatedAt = "2024-05-01T10:00:00Z" }, null);
        var recovery = new AlertEventView(new AlertEventDto { Severity = "info", IsRecovery = true, Action = "close" }, null);
        // The sound's chain goes on to the latest result, so the list's colour agrees with the tray notice.
        var fromResult = new AlertEventView(new AlertEventDto { LatestResult = new LatestResultDto { Status = "crit" }, Status = "open" }, null);

        // fromResult has no rule or monitor, so its latest result's "crit" is used ahead of the
        // event's own Status "open".
        Assert.Equal(("CRITICAL", "trigger", true), (fromRule.Severity, fromRule.Kind, fromRule.IsCritical));
        Assert.Equal(("WARNING", "action", true), (fromMonitor.Severity, fromMonitor.Kind, fromMonitor.IsWarning));
        Assert.Equal(("INFO", "recovery"), (recovery.Severity, recovery.Kind));
        Assert.Equal("CRITICAL", fromResult.Severity);
        // EventTime parses CreatedAt as an offset and is null when CreatedAt is absent.
        Assert.Equal(new DateTimeOffset(2024, 5, 1, 10, 0, 0, TimeSpan.Zero), fromMonitor.EventTime);
        Assert.Null(fromRule.EventTime);
    }
}
