/*
 * Checks how AlertDetailText builds the copied alert summary and applies the alert and activity
 * filters to an AlertEventView. Each case builds an AlertEventDto, wraps it with View, and asserts
 * on the text lines or the filter result.
 */
using Xunit;

namespace ZendaTec.Tests;

/// <summary>
/// Classes in the same xUnit collection do not run in parallel with one another.
/// </summary>
[Collection("Localisation")]
public class AlertDetailTests
{
    /// <summary>
    /// The optional id is the signed-in user, which the "mine" filter compares with OwnerUserId.
    /// </summary>
    private static AlertEventView View(AlertEventDto alert, long? signedIn = null) => new(alert, signedIn);

    /// <summary>
    /// Splitting on Environment.NewLine lets each case compare whole lines instead of one joined
    /// string.
    /// </summary>
    private static string[] Lines(AlertEventDto alert) => AlertDetailText.CopiedSummary(View(alert)).Split(Environment.NewLine);

    [Fact]
    public void CopiedSummaryListsEachFieldAndReadsTheNestedAcknowledgement()
    {
        var lines = Lines(new AlertEventDto
        {
            IncidentId = 42,
            Severity = "crit",
            Summary = "Disk almost full",
            OwnerName = "Ann",
            Monitor = new MonitorDto { Name = "db-1 disk", Target = "db-1:/var" },
            State = new AlertStateDto { IsAcknowledged = true, AcknowledgedByName = "Bob" },
            LatestNote = new LatestNoteDto { Note = " Cleaning logs ", UserName = "Cy" }
        });

        // The order is fixed: heading, summary, incident, monitor, severity, owner,
        // acknowledgement, note and target last. "crit" reads as "Critical", the acknowledgement
        // comes from the nested State, and the note is trimmed with its author in brackets.
        Assert.Equal(new[]
        {
            "Alert summary", "Disk almost full", "Incident: 42", "Monitor: db-1 disk", "Severity: Critical", "Owner: Ann",
            "Acknowledged by: Bob", "Latest note: Cleaning logs (Cy)", "Target: db-1:/var"
        }, lines);
    }

    [Fact]
    public void CopiedSummaryTakesTheTopAcknowledgementAndMarksMissingParts()
    {
        // With only the top-level acknowledgement fields set, the email stands in for the missing
        // name. An absent monitor gives "Not reported" and an absent severity gives "Unknown".
        var acknowledged = Lines(new AlertEventDto { IncidentId = 7, IsAcknowledgedTop = true, AcknowledgedByEmailTop = "dee@example.test" });
        Assert.Contains("Acknowledged by: dee@example.test", acknowledged);
        Assert.Contains("Monitor: Not reported", acknowledged);
        Assert.Contains("Target: Not reported", acknowledged);
        Assert.Contains("Severity: Unknown", acknowledged);
        Assert.DoesNotContain(acknowledged, line => line.StartsWith("Latest note", StringComparison.Ordinal));

        // Acknowledged without a name still says so; not acknowledged leaves the line out, even
        // when a stale name is present.
        Assert.Contains("Acknowledged by: Not reported", Lines(new AlertEventDto { IncidentId = 7, IsAcknowledgedTop = true }));
        // A note of only spaces counts as no note.
        var open = Lines(new AlertEventDto { IncidentId = 7, AcknowledgedByNameTop = "Old", LatestNote = new LatestNoteDto { Note = "  " } });
        Assert.DoesNotContain(open, line => line.StartsWith("Acknowledged", StringComparison.Ordinal) || line.StartsWith("Latest note", StringComparison.Ordinal));
    }

    [Theory]
    [InlineData("all", "ok", 2L, true)]
    [InlineData("critical", "warning", 1L, false)]
    [InlineData("warning", "crit", 1L, false)]
    [InlineData("mine", "crit", 2L, false)]
    public void AlertFilterKeepsSeverityOrOwnership(string filter, string severity, long ownerId, bool kept)
    {
        // Signed in as user 1: "all" keeps even an ok alert, "critical" drops a warning, "warning"
        // drops a crit, and "mine" drops an alert owned by user 2.
        var alert = View(new AlertEventDto { Severity = severity, OwnerUserId = ownerId }, signedIn: 1);
        Assert.Equal(kept, AlertDetailText.MatchesAlertFilter(alert, filter));
    }

    [Fact]
    public void ActivityFilterMatchesKindAndKeepsTheWindowBoundary()
    {
        var now = new DateTimeOffset(2025, 3, 1, 12, 0, 0, TimeSpan.Zero);
        AlertEventView At(DateTimeOffset? time, bool trigger = true, bool recovery = false, string? action = null)
            => View(new AlertEventDto { IsTrigger = trigger, IsRecovery = recovery, Action = action ?? "", EventTime = time?.ToString("o") ?? "" });
        var hour = TimeSpan.FromHours(1);

        // With no window, only the kind is tested: a trigger matches "trigger" but not "recovery".
        // An action event matches both "action" and "all".
        Assert.True(AlertDetailText.MatchesActivityFilter(At(now), "trigger", null, now));
        Assert.False(AlertDetailText.MatchesActivityFilter(At(now), "recovery", null, now));
        Assert.True(AlertDetailText.MatchesActivityFilter(At(now, recovery: true), "recovery", null, now));
        Assert.True(AlertDetailText.MatchesActivityFilter(At(now, trigger: false, action: "note"), "action", null, now));
        Assert.True(AlertDetailText.MatchesActivityFilter(At(now, trigger: false, action: "note"), "all", null, now));

        // An event exactly one hour old is still inside a one-hour window, and one second older
        // falls out. A missing time fails any window but passes when there is none.
        Assert.True(AlertDetailText.MatchesActivityFilter(At(now - hour), "all", hour, now));
        Assert.False(AlertDetailText.MatchesActivityFilter(At(now - hour - TimeSpan.FromSeconds(1)), "all", hour, now));
        Assert.False(AlertDetailText.MatchesActivityFilter(At(null), "all", hour, now));
        Assert.True(AlertDetailText.MatchesActivityFilter(At(null), "all", null, now));
    }
}
