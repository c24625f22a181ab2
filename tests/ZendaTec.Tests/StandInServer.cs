using Microsoft.AspNetCore.Builder;
using Xunit;
using ZendaTec.Stub;

namespace ZendaTec.Tests;

/// <summary>
/// The service stand-in, started in-process on a free loopback port for one test class.
/// </summary>
public sealed class StandInServer : IAsyncLifetime
{
    public const string Admin = "admin@zendatec.test", AdminPassword = "admin-pass";
    public const string User = "sam@zendatec.test", UserPassword = "user-pass";

    private readonly WebApplication _app = StandIn.Build(["--urls", "http://127.0.0.1:0"]);

    public string BaseUrl { get; private set; } = "";

    public async Task InitializeAsync()
    {
        await _app.StartAsync();
        // Urls reads the server's address feature, which holds the bound port once started.
        BaseUrl = _app.Urls.Single();
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    public async Task<CompanionApiClient> SignInAsync(string email, string password)
    {
        var client = new CompanionApiClient(BaseUrl);
        Assert.True((await client.LoginAsync(email, password, CancellationToken.None)).Ok);
        return client;
    }
}
