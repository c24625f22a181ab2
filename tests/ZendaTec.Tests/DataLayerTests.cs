/*
 * Checks the client's data helpers: permission rules, organisation rows, web links, evidence
 * flattening, timestamps and scope rules. Each fact feeds hand-made DTOs, JSON or strings and
 * compares the result with localised text from L.T and L.F.
 */
using System.Globalization;
using System.Text.Json;
using Xunit;

namespace ZendaTec.Tests;

/// <summary>
/// Shares the xUnit collection with the alert tests, so these classes do not run in parallel.
/// </summary>
[Collection("Localisation")]
public class DataLayerTests
{
    [Fact]
    public void PolicyFlagsBeatRolesAndActionsNeedListAndRight()
    {
        // The role " Admin " still counts after trimming and ignoring case. An explicit
        // CanUseAdminScopeControls of false beats the role, a capability flag grants admin to a
        // plain user, and IsSuperadmin on either user or scope grants it with no scope.
        var admin = new UserDto { Role = " Admin " };
        var user = new UserDto { Role = "user" };
        Assert.True(PermissionPolicy.Admin(admin, new ScopeDto()));
        Assert.False(PermissionPolicy.Admin(admin, new ScopeDto { CanUseAdminScopeControls = false }));
        Assert.True(PermissionPolicy.Admin(user, new ScopeDto { Capabilities = new ScopeCapabilitiesDto { AdminScopeControls = true } }));
        Assert.False(PermissionPolicy.Admin(user, null));
        Assert.True(PermissionPolicy.Admin(new UserDto { IsSuperadmin = true }, null));
        Assert.True(PermissionPolicy.IsSuper(user, new ScopeDto { IsSuperadmin = true }));
        Assert.False(PermissionPolicy.OwnerFilter(admin, new ScopeDto { CanUseOwnerScopeFilter = false }));
        Assert.False(PermissionPolicy.OrganisationFilter(user, new ScopeDto { CanUseOrganisationScopeFilter = true }));

        // An action needs both the listed name, matched regardless of case ("NOTE" allows "note"),
        // and the matching right. Note needs CanNote and close needs CanControl. A null list or a
        // null state allows nothing.
        var state = new AlertStateDto { CanNote = true, CanControl = false, AvailableActions = ["NOTE", "close"] };
        Assert.True(PermissionPolicy.Action(state, "note"));
        Assert.False(PermissionPolicy.Action(state, "close"));
        Assert.False(PermissionPolicy.Action(new AlertStateDto { CanControl = true, AvailableActions = ["close"] }, "snooze"));
        Assert.False(PermissionPolicy.Action(new AlertStateDto { CanControl = true, AvailableActions = null! }, "close"));
        Assert.False(PermissionPolicy.Action(null, "note"));
    }

    [Fact]
    public void OrganisationRowsDescribeTheHierarchy()
    {
        // Id 0 is dropped and the second id 1 ("Repeat") loses to the first, whose name " Group "
        // is trimmed. A blank name falls back to a numbered label.
        var scope = new ScopeDto
        {
            Organisations =
            [
                new OrgDto { Id = 2, Name = "Labs", IsChildOrganisation = true, VisibleParentIds = [1, 9, 2] },
                new OrgDto { Id = 1, Name = " Group ", IsChildOrganisation = false },
                new OrgDto { Id = 1, Name = "Repeat" },
                new OrgDto { Id = 0, Name = "Dropped" },
                new OrgDto { Id = 3, Name = "Orphan", IsChildOrganisation = true, VisibleParentIds = [9] },
                new OrgDto { Id = 4, Name = " " },
            ]
        };

        var rows = ConnectionOrganisationRow.Build(scope).Select(r => (r.Name, r.Relationship)).ToList();

        // Labs finds Group among its visible parent ids, skipping the unknown 9 and itself. Orphan
        // has only the unknown 9, so it gets the plain child label. Org 4, with no child flag
        // given, gets "hierarchy unavailable". The rows come out in this order, not in input
        // order.
        Assert.Equal(
            [
                ("Group", L.T("Connection_MainOrg")),
                (L.F("Runtime_OrganisationNumber", 4), L.T("Connection_HierarchyUnavailable")),
                ("Labs", L.F("Connection_ChildOf", "Group")),
                ("Orphan", L.T("Connection_ChildOrg")),
            ],
            rows);
        Assert.Empty(ConnectionOrganisationRow.Build(null));
    }

    [Theory]
    [InlineData("https://app.test/", "https://other.test/x", "alerts", "https://other.test/x")]
    [InlineData(" https://app.test// ", "  ", "alerts", "https://app.test/alerts")]
    [InlineData("//", "agents/7", "alerts", WebLinkHelper.DefaultBaseUrl + "/agents/7")]
    public void WebLinksJoinBaseAndCandidate(string baseUrl, string candidate, string fallback, string expected)
        => Assert.Equal(expected, WebLinkHelper.BuildUrl(baseUrl, candidate, fallback));

    [Fact]
    public void EvidenceIsFlattenedWithinLimits()
    {
        // Nested keys join with " / " and take localised labels. true shows as the localised yes,
        // array items count from 1, and null reads as not reported. An empty array gets the empty
        // label, while an empty object stays "{}".
        var nested = JsonDocument.Parse("""{"service":{"state":"running","enabled":true},"ports":[80,null],"tags":[],"extra":{}}""").RootElement;
        Assert.Equal(
            string.Join(Environment.NewLine,
                $"{L.T("Evidence_Service")} / {L.T("Evidence_State")}: running",
                $"{L.T("Evidence_Service")} / {L.T("Evidence_Enabled")}: {L.T("Modern_Yes")}",
                "ports [1]: 80",
                $"ports [2]: {L.T("Model_NotReported")}",
                $"tags: {L.T("Evidence_Empty")}",
                "extra: {}"),
            EvidenceDisplay.Format(nested));

        // 400 items yield 300 lines plus the closing "limited" line, 301 in all.
        var many = JsonDocument.Parse("[" + string.Join(",", Enumerable.Range(0, 400)) + "]").RootElement;
        var lines = EvidenceDisplay.Format(many).Split(Environment.NewLine);
        Assert.Equal(301, lines.Length);
        Assert.Equal(L.T("Evidence_Limited"), lines[^1]);
    }

    [Fact]
    public void TimestampsShowInLocalTimeOrAsGiven()
    {
        // Blank text gives the fallback and text that is not a time comes back unchanged.
        Assert.Equal("missing", TimeDisplay.FormatTimestamp("  ", "missing"));
        Assert.Equal("soon", TimeDisplay.FormatTimestamp("soon", "missing"));
        // 14:30 at +02:00 is the same instant as 12:30Z, so both print alike in local time using
        // the current culture's short "g" pattern.
        var utc = new DateTimeOffset(2026, 3, 1, 12, 30, 0, TimeSpan.Zero);
        Assert.Equal(utc.ToLocalTime().ToString("g", CultureInfo.CurrentCulture), TimeDisplay.FormatTimestamp("2026-03-01T12:30:00Z", "missing"));
        Assert.Equal(utc.ToLocalTime().ToString("g", CultureInfo.CurrentCulture), TimeDisplay.FormatTimestamp("2026-03-01T14:30:00+02:00", "missing"));
    }

    [Fact]
    public void ScopeRulesPickRowsAndOwners()
    {
        Assert.True(ScopeView.Matches(true, null, true, 5));
        Assert.False(ScopeView.Matches(true, 5, false, 5));
        Assert.True(ScopeView.Matches(false, 5, false, 5));
        Assert.False(ScopeView.Matches(false, 5, true, null));
        Assert.True(ScopeView.Matches(false, null, false, null));

        // An id wins as "id:7". Without one, the email decides the key, trimmed and ignoring case,
        // whatever the name. A blank email falls back to the trimmed name, giving "name:Sam".
        Assert.Equal("id:7", ScopeView.OwnerKey(7, "Sam", "sam@x.test"));
        Assert.Equal(ScopeView.OwnerKey(null, "Sam", " SAM@x.test"), ScopeView.OwnerKey(null, "Samuel", "sam@x.test "));
        Assert.Equal("name:Sam", ScopeView.OwnerKey(null, " Sam ", " "));

        // The negative id is dropped and the second id 2 loses to the first, leaving ids 1 then 2
        // though 2 came first.
        var scope = new ScopeDto { Organisations = [new OrgDto { Id = 2, Name = "b" }, new OrgDto { Id = 1, Name = "A" }, new OrgDto { Id = 2, Name = "z" }, new OrgDto { Id = -1, Name = "x" }] };
        Assert.Equal([1L, 2L], ScopeView.FilterOrganisations(scope).Select(org => org.Id));
        // "org_admin" maps to the organisation admin key, and the scope's superadmin flag
        // overrides a plain user role.
        Assert.Equal("Common_OrganisationAdmin", ScopeView.RoleKey(new UserDto { Role = "org_admin" }, null));
        Assert.Equal("Common_Superadmin", ScopeView.RoleKey(new UserDto { Role = "user" }, new ScopeDto { IsSuperadmin = true }));
    }
}
