// A stand-in for the monitoring service, not the real one: it answers the companion's API under
// /api/companion with what seed.json beside it holds, keeping its state in memory, so a restart
// starts afresh. Start it with
//   dotnet run --project stubs/ZendaTec.Stub -- --urls http://127.0.0.1:5080
using Microsoft.AspNetCore.Mvc;

namespace ZendaTec.Stub;

public static class StandIn
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The app with its routes, not yet started. It listens where --urls says; tests pass
    /// http://127.0.0.1:0 and read the bound port from app.Urls once started.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var service = new Service(Path.Combine(AppContext.BaseDirectory, "seed.json"));

        // One request at a time works on the state; every call but login needs a live token.
        IResult SignedIn(HttpContext context, Func<User, IResult> answer)
        {
            lock (service)
            {
                service.OpenArrivedIncidents();
                return service.SignedIn(context.Request) is { } user
                    ? answer(user)
                    : Service.Fail(401, "Sign in first: the session token is missing or has ended.");
            }
        }

        var api = app.MapGroup("/api/companion");
        api.MapPost("/login", (Credentials? body) =>
        {
            lock (service)
            {
                return service.Login(body?.Email, body?.Password);
            }
        });
        api.MapPost("/logout", (HttpContext c) => SignedIn(c, _ => service.Logout(c.Request)));
        api.MapGet("/overview", (HttpContext c, [FromQuery(Name = "org_id")] long? orgId, string? view)
            => SignedIn(c, user => service.Overview(user, orgId, view == "mine")));
        api.MapGet("/attention", (HttpContext c, [FromQuery(Name = "org_id")] long? orgId, string? view)
            => SignedIn(c, user => service.Attention(user, orgId, view == "mine")));
        api.MapGet("/feed", (HttpContext c, int? limit) => SignedIn(c, user => service.Feed(user, limit ?? 50)));
        api.MapGet("/alerts/{id:long}", (HttpContext c, long id) => SignedIn(c, user => service.Alert(user, id)));
        api.MapPost("/alerts/{id:long}/{action:regex(^(acknowledge|snooze|close|note)$)}", (HttpContext c, long id, string action, ActionBody? body)
            => SignedIn(c, user => service.Act(user, id, action, body?.Note, body?.Minutes)));
        api.MapGet("/monitors/{id:long}", (HttpContext c, long id) => SignedIn(c, user => service.MonitorDetail(user, id)));
        api.MapGet("/app-update", (HttpContext c, string? platform, [FromQuery(Name = "current_version")] string? currentVersion)
            => SignedIn(c, _ => service.AppUpdate(platform, currentVersion, $"{c.Request.Scheme}://{c.Request.Host}")));
        api.MapGet("/theme", (HttpContext c) => SignedIn(c, _ => service.Theme()));
        api.MapGet("/team-message", (HttpContext c) => SignedIn(c, service.TeamMessage));
        api.MapPost("/team-message/{id:long}/read", (HttpContext c, long id) => SignedIn(c, user => service.MarkRead(user, id)));
        return app;
    }
}

internal sealed record Credentials(string? Email, string? Password);

internal sealed record ActionBody(string? Note, int? Minutes);
