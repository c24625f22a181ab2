/*
 * Runs the real CompanionApiClient over HTTP against an in-process server fixture, signing in
 * through the fixture's SignInAsync helper. Read-only tests share one fixture for the class. Tests
 * that change incident state sit in a second class so they get a fixture of their own. A fake
 * handler that returns an HTML error page checks how refusals without JSON turn into exceptions.
 */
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
        // A fresh client is built here instead of using SignInAsync, because the test must see a
        // failed login first. A wrong password comes back as Ok false with a message, not as an
        // exception.
        var client = new CompanionApiClient(stub.BaseUrl);
        var refused = await client.LoginAsync(Admin, "wrong", None);
        Assert.False(refused.Ok);
        Assert.False(string.IsNullOrWhiteSpace(refused.Message));

        var signedIn = await client.LoginAsync(Admin, AdminPassword, None);
        Assert.True(signedIn.Ok);
        Assert.True(client.IsSignedIn);
        Assert.Equal("admin", signedIn.User?.Role);
    }

    [Fact]
    public async Task OverviewCountsWhatTheScopeHolds()
    {
        var admin = await stub.SignInAsync(Admin, AdminPassword);
        // The scope and organisation arguments narrow the counts: 8 monitors across both
        // organisations with "all", 5 with "mine", and 4 when limited to organisation 2.
        var all = await admin.OverviewAsync(null, "all", None);
        Assert.True(PermissionPolicy.Admin(all.User, all.Scope));
        Assert.Equal(8, all.Stats!.Monitors.Total);
        Assert.Equal(5, (await admin.OverviewAsync(null, "mine", None)).Stats!.Monitors.Total);
        Assert.Equal(4, (await admin.OverviewAsync(2, "all", None)).Stats!.Monitors.Total);
    }

    [Fact]
    public async Task AttentionListsOpenIncidentsMonitorsAndAgentsInScope()
    {
        var sam = await stub.SignInAsync(User, UserPassword);
        // For the regular user, a null organisation with "all" covers only organisation 2. Every
        // returned alert carries its state, incident, monitor and rule.
        var all = await sam.AttentionAsync(null, "all", None);
        Assert.Equal([12L, 13L], all.Alerts.Select(a => a.IncidentId).Order());
        Assert.All(all.Alerts, a => Assert.True(a.State is not null && a.Incident is not null && a.Monitor is not null && a.Rule is not null));
        Assert.Equal([4L, 5L, 6L, 8L], all.Monitors.Select(m => m.Id).Order());
        Assert.Equal([3L, 4L, 5L], all.Agents.Select(a => a.Id).Order());

        // Asking for organisation 1, outside the user's reach, throws a 403 instead of returning
        // an empty result.
        var refused = await Assert.ThrowsAsync<CompanionApiException>(() => sam.AttentionAsync(1, "all", None));
        Assert.Equal(403, refused.StatusCode);
    }

    [Fact]
    public async Task AlertDetailComesWholeAndLetsOnlyOwnersControl()
    {
        var admin = await stub.SignInAsync(Admin, AdminPassword);
        var sam = await stub.SignInAsync(User, UserPassword);
        // Fetching a single alert returns the full record, including the latest result and the
        // monitor's config and evidence.
        var whole = await admin.AlertAsync(11, None);
        Assert.Equal("CRIT", whole.LatestResult.Status);
        Assert.NotNull(whole.Monitor.Config);
        Assert.NotNull(whole.Monitor.MonitorEvidence);

        // Incident 13 belongs to the admin, so the user may add a note but not close it. On their
        // own incident 12, acknowledge is allowed. PermissionPolicy.Action decides from the
        // alert's state alone.
        var others = await sam.AlertAsync(13, None);
        Assert.False(PermissionPolicy.Action(others.State, "close"));
        Assert.True(PermissionPolicy.Action(others.State, "note"));
        Assert.True(PermissionPolicy.Action((await sam.AlertAsync(12, None)).State, "acknowledge"));
        Assert.Equal("Larkspur Labs", (await sam.MonitorAsync(4, None)).OrganisationName);
    }

    [Fact]
    public async Task TeamMessageStaysUntilRead()
    {
        var sam = await stub.SignInAsync(User, UserPassword);
        var message = await sam.TeamMessageAsync(None);
        Assert.Equal("Maintenance tonight", message?.Subject);
        // Marking the message read must make the next fetch return null.
        Assert.True((await sam.MarkTeamMessageReadAsync(message!.Id, None)).Ok);
        Assert.Null(await sam.TeamMessageAsync(None));
    }

    [Fact]
    public async Task SignOutEndsTheToken()
    {
        var client = new CompanionApiClient(stub.BaseUrl);
        // The raw token is used through a separate HttpClient. The 401 after logout therefore
        // shows the server ended the token, not just that the client dropped it.
        var token = (await client.LoginAsync(Admin, AdminPassword, None)).Token;
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        Assert.Equal(HttpStatusCode.OK, (await http.GetAsync(stub.BaseUrl + "/api/companion/theme")).StatusCode);

        Assert.True((await client.LogoutAsync(None)).Ok);
        Assert.False(client.IsSignedIn);
        Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync(stub.BaseUrl + "/api/companion/theme")).StatusCode);
    }

    [Fact]
    public async Task RefusalWithoutJsonGivesTheStatusAsTheMessage()
    {
        // GatewayPage replaces the network, so no server runs. With an HTML body, the exception
        // message falls back to the status code and reason phrase.
        var client = new CompanionApiClient("http://service.test", new GatewayPage());
        var refused = await Assert.ThrowsAsync<CompanionApiException>(() => client.AppUpdateAsync("1.0.0", None));
        Assert.Equal((502, "502 Bad Gateway"), (refused.StatusCode, refused.Message));
    }

    /// <summary>
    /// A proxy in front of the service answering with its own HTML page.
    /// </summary>
    private sealed class GatewayPage : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(new HttpResponseMessage(HttpStatusCode.BadGateway) { Content = new StringContent("<html>Bad gateway</html>") });
    }
}

/// <summary>
/// Actions change the state, so they get a stand-in of their own.
/// </summary>
public class ServiceActionTests(StandInServer stub) : IClassFixture<StandInServer>
{
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task ActionsChangeTheIncidentAndFeed()
    {
        // The user's close on another owner's incident comes back as Ok false with a message
        // mentioning the owner, not as an exception.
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
        Assert.True(handled.Incident.IsSilenced);
        // A 30-minute snooze must end more than 29 minutes from now, which leaves a minute for the
        // test's own running time.
        Assert.True(DateTimeOffset.Parse(handled.Incident.SilencedUntil) > DateTimeOffset.UtcNow.AddMinutes(29));
        var noted = await admin.AlertAsync(13, None);
        Assert.Equal(("Tape swapped", "Sam Reed"), (noted.LatestNote.Note, noted.LatestNote.UserName));
        Assert.True((await sam.AlertAsync(12, None)).Incident.IsClosed);

        // The feed is expected newest first: the four actions above in reverse order, then an
        // earlier event with no action.
        var feed = await admin.FeedAsync(5, None);
        Assert.Equal(["close", "note", "snooze", "acknowledge", null], feed.Events.Select(e => e.Action));
    }
}
