/*
 * Wraps the companion HTTP API. Each public call builds a relative path and goes through
 * SendAsync, which adds the bearer token when one is held, sends any body as JSON and reads the
 * reply into the requested DTO. The token is the only state that changes: LoginAsync sets it only
 * on an ok answer with a token, and LogoutAsync clears it whatever the outcome. Data reads pass
 * throwOnError true. Login, logout, the overview, the alert actions and marking a message read
 * pass false, so their refusals that carry a message come back as objects.
 */
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace ZendaTec;

/// <summary>
/// Raised when the service refuses a call that returns data; Message is the service's own text.
/// </summary>
public sealed class CompanionApiException(string message, int statusCode) : Exception(message)
{
    public int StatusCode { get; } = statusCode;
}

/// <summary>
/// Talks to the monitoring service under {base}/api/companion. Sign-in keeps the bearer token and
/// sign-out drops it. Calls that answer {ok, message} return it even when refused; calls that
/// answer data throw CompanionApiException with the service's message.
/// </summary>
public sealed class CompanionApiClient
{
    private readonly HttpClient _http;
    /// <summary>
    /// Null means signed out, and requests then go without an Authorization header.
    /// </summary>
    private string? _token;

    public CompanionApiClient(string? baseUrl = null, HttpMessageHandler? handler = null)
    {
        // Uses the argument, else the ZENDATEC_BASE_URL environment variable, then normalises the
        // result.
        BaseUrl = WebLinkHelper.NormalizeBaseUrl(baseUrl ?? Environment.GetEnvironmentVariable("ZENDATEC_BASE_URL"));
        // The base address ends in a slash, so relative paths such as "alerts/5" are appended
        // under /api/companion/ rather than replacing its last segment. The handler can be
        // supplied, for example by tests.
        _http = new HttpClient(handler ?? new HttpClientHandler()) { BaseAddress = new Uri(BaseUrl + "/api/companion/"), Timeout = TimeSpan.FromSeconds(30) };
    }

    public string BaseUrl { get; }

    public bool IsSignedIn => _token is not null;

    public async Task<ApiResultDto> LoginAsync(string email, string password, CancellationToken ct)
    {
        var result = await SendAsync<ApiResultDto>(HttpMethod.Post, "login", new { email, password }, false, ct);
        // A refused login also clears any token held from an earlier session.
        _token = result.Ok && !string.IsNullOrWhiteSpace(result.Token) ? result.Token : null;
        return result;
    }

    public async Task<ApiResultDto> LogoutAsync(CancellationToken ct)
    {
        try
        {
            // Sent with the current token, because the token is cleared only afterwards.
            return await SendAsync<ApiResultDto>(HttpMethod.Post, "logout", null, false, ct);
        }
        finally
        {
            // Runs even when the request throws, so the client is signed out either way.
            _token = null;
        }
    }

    /// <summary>
    /// Passes throwOnError false, so a refusal whose body has a message is read into the overview
    /// DTO instead of throwing.
    /// </summary>
    public Task<CompanionOverviewDto> OverviewAsync(long? organisationId, string scope, CancellationToken ct)
        => SendAsync<CompanionOverviewDto>(HttpMethod.Get, "overview" + ScopeQuery(organisationId, scope), null, false, ct);

    public Task<CompanionAttentionDto> AttentionAsync(long? organisationId, string scope, CancellationToken ct)
        => SendAsync<CompanionAttentionDto>(HttpMethod.Get, "attention" + ScopeQuery(organisationId, scope), null, true, ct);

    /// <summary>
    /// Formatted with the invariant culture, so the query never gets culture-specific digits or
    /// separators.
    /// </summary>
    public Task<FeedDto> FeedAsync(int limit, CancellationToken ct)
        => SendAsync<FeedDto>(HttpMethod.Get, "feed?limit=" + limit.ToString(CultureInfo.InvariantCulture), null, true, ct);

    public Task<AlertEventDto> AlertAsync(long incidentId, CancellationToken ct)
        => SendAsync<AlertEventDto>(HttpMethod.Get, "alerts/" + incidentId.ToString(CultureInfo.InvariantCulture), null, true, ct);

    public Task<ApiResultDto> AcknowledgeAsync(long incidentId, string note, CancellationToken ct)
        => AlertActionAsync(incidentId, "acknowledge", new { note }, ct);

    public Task<ApiResultDto> SnoozeAsync(long incidentId, int minutes, CancellationToken ct)
        => AlertActionAsync(incidentId, "snooze", new { minutes }, ct);

    public Task<ApiResultDto> CloseAsync(long incidentId, CancellationToken ct)
        => AlertActionAsync(incidentId, "close", null, ct);

    public Task<ApiResultDto> NoteAsync(long incidentId, string note, CancellationToken ct)
        => AlertActionAsync(incidentId, "note", new { note }, ct);

    public Task<MonitorDto> MonitorAsync(long monitorId, CancellationToken ct)
        => SendAsync<MonitorDto>(HttpMethod.Get, "monitors/" + monitorId.ToString(CultureInfo.InvariantCulture), null, true, ct);

    /// <summary>
    /// The version is escaped, so characters such as '+' survive the query string.
    /// </summary>
    public Task<AppUpdateDto> AppUpdateAsync(string currentVersion, CancellationToken ct)
        => SendAsync<AppUpdateDto>(HttpMethod.Get, "app-update?platform=windows&current_version=" + Uri.EscapeDataString(currentVersion), null, true, ct);

    public Task<ThemeDto> ThemeAsync(CancellationToken ct)
        => SendAsync<ThemeDto>(HttpMethod.Get, "theme", null, true, ct);

    /// <summary>
    /// The newest unread team message, or null when there is none.
    /// </summary>
    public Task<TeamMessageDto?> TeamMessageAsync(CancellationToken ct)
        => SendAsync<TeamMessageDto?>(HttpMethod.Get, "team-message", null, true, ct);

    public Task<ApiResultDto> MarkTeamMessageReadAsync(long messageId, CancellationToken ct)
        => SendAsync<ApiResultDto>(HttpMethod.Post, "team-message/" + messageId.ToString(CultureInfo.InvariantCulture) + "/read", null, false, ct);

    private Task<ApiResultDto> AlertActionAsync(long incidentId, string action, object? body, CancellationToken ct)
        => SendAsync<ApiResultDto>(HttpMethod.Post, "alerts/" + incidentId.ToString(CultureInfo.InvariantCulture) + "/" + action, body, false, ct);

    /// <summary>
    /// For example, (42, "mine") gives "?view=mine&amp;org_id=42", and a null organisation gives
    /// "?view=mine".
    /// </summary>
    private static string ScopeQuery(long? organisationId, string scope)
        => "?view=" + Uri.EscapeDataString(scope)
            + (organisationId is long id ? "&org_id=" + id.ToString(CultureInfo.InvariantCulture) : "");

    /// <summary>
    /// With throwOnError false, a refusal whose JSON body carries a message is read into T like a
    /// success, so its ok and message reach the caller.
    /// </summary>
    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, bool throwOnError, CancellationToken ct)
    {
        // The request and the response are disposed when the method returns.
        using var request = new HttpRequestMessage(method, path);
        if (_token is not null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        }
        if (body is not null)
        {
            request.Content = JsonContent.Create(body);
        }

        using var response = await _http.SendAsync(request, ct);
        var text = await response.Content.ReadAsStringAsync(ct);
        // For example, a 403 with {"message":"Not allowed"} and throwOnError false is read into T.
        // A 500 with an HTML body has no message, so it throws "500 Internal Server Error".
        if (!response.IsSuccessStatusCode && (throwOnError || ReadMessage(text) is null))
        {
            throw new CompanionApiException(ReadMessage(text) ?? $"{(int)response.StatusCode} {response.ReasonPhrase}", (int)response.StatusCode);
        }

        // A literal null body gives null despite the non-null return type.
        return JsonSerializer.Deserialize<T>(text)!;
    }

    /// <summary>
    /// Returns a message only for a root object whose "message" property is a string.
    /// </summary>
    private static string? ReadMessage(string text)
    {
        try
        {
            using var document = JsonDocument.Parse(text);
            return document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("message", out var message)
                && message.ValueKind == JsonValueKind.String
                ? message.GetString()
                : null;
        }
        catch (JsonException)
        {
            // An empty or non-JSON body makes Parse throw JsonException, which is read as having
            // no message.
            return null;
        }
    }
}
