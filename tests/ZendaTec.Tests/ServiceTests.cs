using System.Net;
using System.Net.Http.Headers;
using Xunit;
using static ZendaTec.Tests.StandInServer;

namespace ZendaTec.Tests;

/// <summary>
/// The client against the stand-in's seed. Admin (organisation 1) also sees the child
/// organisation 2; Sam sees only organisation 2 and owns incident 12 there, Admin owns 11 and 13.
/// </summary>
public class ServiceTests(StandInServer stub) : IClassFixture<StandInServer>
{
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task SignInTakesOnlyTheRightPassword()
    {
        var client = new CompanionApiClient(stub.BaseUrl);
        foreach (var password in new[] { "wrong", " " })
        {
            var refused = await client.LoginAsync(Admin, password, None);
            Assert.False(refused.Ok);
            Assert.False(string.IsNullOrWhiteSpace(refused.Message));
            Assert.False(client.IsSignedIn);
        }

        var signedIn = await client.LoginAsync(Admin, AdminPassword, None);
        Assert.True(signedIn.Ok);
        Assert.True(client.IsSignedIn);
        Assert.Equal("admin", signedIn.User?.Role);
    }

    [Fact]
    public async Task OverviewCountsWhatTheScopeHolds()
    {
        var admin = await stub.SignInAsync(Admin, AdminPassword);
        var all = await admin.OverviewAsync(null, "all", None);
        Assert.Equal([1L, 2L], all.Scope!.OrganisationIds);
        Assert.True(PermissionPolicy.Admin(all.User, all.Scope));
        var monitors = all.Stats!.Monitors;
        Assert.Equal((8, 2, 2, 2, 1, 1), (monitors.Total, monitors.Ok, monitors.Warn, monitors.Crit, monitors.Unknown, monitors.Disabled));
        // The revoked agent is not counted.
        Assert.Equal((4, 2, 1, 1), (all.Stats.Agents.Total, all.Stats.Agents.Online, all.Stats.Agents.Stale, all.Stats.Agents.Offline));
        Assert.Equal(3, all.Stats.Alerts.Active);
        var quota = all.Limits!.Summary.Monitors;
        Assert.Equal((8, 10, 2, 80), (quota.Used, quota.Max, quota.Remaining!.Value, quota.PercentUsed));
        Assert.True(all.Limits.Summary.Users.Unlimited);
        Assert.Equal(2, all.Limits.Orgs!.Count);

        var mine = await admin.OverviewAsync(null, "mine", None);
        Assert.Equal((5, 1), (mine.Stats!.Monitors.Total, mine.Stats.Monitors.Disabled));
        Assert.Equal(2, mine.Stats.Alerts.Active);

        var child = await admin.OverviewAsync(2, "all", None);
        Assert.Equal((4, 2), (child.Stats!.Monitors.Total, child.Stats.Alerts.Active));
        Assert.Equal(2, Assert.Single(child.Limits!.Orgs!).OrgId);

        var sam = await stub.SignInAsync(User, UserPassword);
        var own = await sam.OverviewAsync(null, "all", None);
        var organisation = Assert.Single(own.Scope!.Organisations);
        Assert.True(organisation.IsChildOrganisation);
        Assert.Empty(organisation.VisibleParentIds!);
        Assert.False(PermissionPolicy.Admin(own.User, own.Scope));
        Assert.False(own.Limits!.Available);
        var refused = await sam.OverviewAsync(1, "all", None);
        Assert.False(refused.Ok);
        Assert.False(string.IsNullOrWhiteSpace(refused.Message));
    }

    [Fact]
    public async Task AttentionListsOpenIncidentsMonitorsAndAgentsInScope()
    {
        var sam = await stub.SignInAsync(User, UserPassword);
        var all = await sam.AttentionAsync(null, "all", None);
        Assert.Equal([13L, 12L], all.Alerts.Select(a => a.IncidentId));
        Assert.All(all.Alerts, a => Assert.True(a.State is not null && a.Incident is not null && a.Monitor is not null && a.Rule is not null));
        Assert.Equal([4L, 5L, 6L, 8L], all.Monitors.Select(m => m.Id));
        Assert.Equal(["offline", "offline", "online"], all.Agents.Select(a => a.State));
        Assert.True(all.Agents.Single(a => a.Id == 4).TokenRevoked);

        var mine = await sam.AttentionAsync(null, "mine", None);
        Assert.Equal([12L], mine.Alerts.Select(a => a.IncidentId));
        Assert.Equal([4L, 6L, 8L], mine.Monitors.Select(m => m.Id));

        var refused = await Assert.ThrowsAsync<CompanionApiException>(() => sam.AttentionAsync(1, "all", None));
        Assert.Equal(403, refused.StatusCode);
    }

    [Fact]
    public async Task AlertDetailLetsOnlyAdminsAndOwnersControl()
    {
        var admin = await stub.SignInAsync(Admin, AdminPassword);
        var sam = await stub.SignInAsync(User, UserPassword);
        var whole = await admin.AlertAsync(11, None);
        Assert.Equal(["acknowledge", "snooze", "close", "note"], whole.State.AvailableActions);
        Assert.Equal("CRIT", whole.LatestResult.Status);
        Assert.NotNull(whole.Monitor.Config);
        Assert.NotNull(whole.Monitor.MonitorEvidence);
        Assert.Equal(3, whole.Monitor.RecentResults.Count);
        Assert.True(PermissionPolicy.Action((await admin.AlertAsync(13, None)).State, "close"));

        var others = await sam.AlertAsync(13, None);
        Assert.False(PermissionPolicy.Action(others.State, "close"));
        Assert.True(PermissionPolicy.Action(others.State, "note"));
        Assert.True(PermissionPolicy.Action((await sam.AlertAsync(12, None)).State, "acknowledge"));
        var hidden = await Assert.ThrowsAsync<CompanionApiException>(() => sam.AlertAsync(11, None));
        Assert.Equal(404, hidden.StatusCode);
        Assert.Equal("Larkspur Labs", (await sam.MonitorAsync(4, None)).OrganisationName);
    }

    [Fact]
    public async Task UpdateCheckComparesVersionsAndThemeLeavesTheBaseToTheClient()
    {
        var client = await stub.SignInAsync(User, UserPassword);
        var newer = await client.AppUpdateAsync("1.10.0", None);
        Assert.False(newer.IsUpdateAvailable);
        var older = await client.AppUpdateAsync("1.3.2", None);
        Assert.True(older.IsUpdateAvailable);
        Assert.False(older.IsUpdateRequired);
        Assert.StartsWith(stub.BaseUrl, older.DownloadUrl);
        var unsupported = await client.AppUpdateAsync("1.1.9", None);
        Assert.True(unsupported.IsUpdateRequired);
        Assert.False(string.IsNullOrWhiteSpace(unsupported.RequiredMessage));

        var theme = await client.ThemeAsync(None);
        Assert.Equal("ZendaTec", theme.AppName);
        Assert.Null(theme.BaseUrl);
    }

    [Fact]
    public async Task TeamMessageStaysUntilThisUserReadsIt()
    {
        var sam = await stub.SignInAsync(User, UserPassword);
        var message = await sam.TeamMessageAsync(None);
        Assert.Equal("Maintenance tonight", message?.Subject);
        Assert.True((await sam.MarkTeamMessageReadAsync(message!.Id, None)).Ok);
        Assert.Null(await sam.TeamMessageAsync(None));
        var admin = await stub.SignInAsync(Admin, AdminPassword);
        Assert.NotNull(await admin.TeamMessageAsync(None));
    }

    [Fact]
    public async Task SignOutEndsTheToken()
    {
        var client = new CompanionApiClient(stub.BaseUrl);
        var token = (await client.LoginAsync(Admin, AdminPassword, None)).Token;
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        Assert.Equal(HttpStatusCode.OK, (await http.GetAsync(stub.BaseUrl + "/api/companion/theme")).StatusCode);

        Assert.True((await client.LogoutAsync(None)).Ok);
        Assert.False(client.IsSignedIn);
        Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync(stub.BaseUrl + "/api/companion/theme")).StatusCode);
        var refused = await Assert.ThrowsAsync<CompanionApiException>(() => client.ThemeAsync(None));
        Assert.Equal(401, refused.StatusCode);
        Assert.False((await client.OverviewAsync(null, "all", None)).Ok);
    }
}

/// <summary>
/// Actions change the state, so they get a stand-in of their own.
/// </summary>
public class ServiceActionTests(StandInServer stub) : IClassFixture<StandInServer>
{
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task ActionsChangeTheIncidentAttentionAndFeed()
    {
        var admin = await stub.SignInAsync(Admin, AdminPassword);
        var sam = await stub.SignInAsync(User, UserPassword);
        var refused = await sam.CloseAsync(13, None);
        Assert.False(refused.Ok);
        Assert.Contains("owner", refused.Message);

        Assert.True((await admin.AcknowledgeAsync(11, "On it", None)).Ok);
        Assert.True((await admin.SnoozeAsync(11, 30, None)).Ok);
        Assert.True((await sam.NoteAsync(13, "Tape swapped", None)).Ok);
        Assert.True((await sam.CloseAsync(12, None)).Ok);

        var handled = await admin.AlertAsync(11, None);
        Assert.Equal((true, "Morgan Hale", "On it"), (handled.State.IsAcknowledged, handled.State.AcknowledgedByName, handled.State.AcknowledgedNote));
        Assert.DoesNotContain("acknowledge", handled.State.AvailableActions);
        Assert.True(handled.Incident.IsSilenced);
        Assert.True(DateTimeOffset.Parse(handled.Incident.SilencedUntil) > DateTimeOffset.UtcNow.AddMinutes(29));
        var noted = await admin.AlertAsync(13, None);
        Assert.Equal(("Tape swapped", "Sam Reed"), (noted.LatestNote.Note, noted.LatestNote.UserName));
        Assert.True((await sam.AlertAsync(12, None)).Incident.IsClosed);
        Assert.Equal([11L, 13L], (await admin.AttentionAsync(null, "all", None)).Alerts.Select(a => a.IncidentId));
        Assert.Equal(1, (await admin.OverviewAsync(2, "all", None)).Stats!.Alerts.Active);

        var feed = await admin.FeedAsync(5, None);
        Assert.Equal(["close", "note", "snooze", "acknowledge", null], feed.Events.Select(e => e.Action));
        Assert.Equal("Sam Reed", feed.Events[0].ActionUserName);
        Assert.DoesNotContain((await sam.FeedAsync(50, None)).Events, e => e.IncidentId == 11);
    }
}
