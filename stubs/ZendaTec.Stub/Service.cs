/*
 * Loads a JSON seed once, rewrites its "_minutes_ago" offsets as times relative to startup, and
 * then answers requests from that in-memory state as JSON. The constructor holds back incidents
 * opened after startup in _arriving. It builds the feed from trigger and recovery events of the
 * rest, in time order. OpenArrivedIncidents, when called, moves due incidents in, copies their
 * monitor changes onto the monitor and appends a trigger event. Sessions map bearer tokens to seed
 * users. Visible and Ancestors walk the organisation tree. Scoped narrows an answer to one
 * organisation or to what the user owns. Act changes an incident in place and appends a feed event
 * whose Id is the event count plus one.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ZendaTec.Stub;

/// <summary>
/// The state, and every answer computed from it for the signed-in user. Members see their own
/// organisations; admins also those below, control every incident there and see plan limits. A
/// plain user controls the incidents of his own monitors and may note any he sees. Seed monitors
/// and agents stay JSON objects, their keys already the contract's.
/// </summary>
internal sealed class Service
{
    private static readonly (string Key, string Label)[] LimitKinds =
        [("monitors", "Monitors"), ("agents", "Agents"), ("users", "Users"), ("child_orgs", "Child organisations")];

    private readonly Seed _seed;
    private readonly Dictionary<string, User> _sessions = [];
    private readonly HashSet<(long User, long Message)> _read = [];
    private readonly List<FeedEvent> _events = [];
    private readonly List<Incident> _arriving;

    public Service(string seedPath)
    {
        var node = JsonNode.Parse(File.ReadAllText(seedPath))!;
        var start = Now;
        Relativise(node, start);
        _seed = node.Deserialize<Seed>(new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower })!;
        _arriving = _seed.Incidents.Where(i => i.OpenedAt > start).ToList();
        _seed.Incidents.RemoveAll(_arriving.Contains);
        var seeded = _seed.Incidents.Select(i => (At: i.OpenedAt, Kind: "trigger", Incident: i))
            .Concat(_seed.Incidents.Where(i => i.ClosedAt is not null).Select(i => (At: i.ClosedAt!.Value, Kind: "recovery", Incident: i)));
        foreach (var (at, kind, incident) in seeded.OrderBy(e => e.At))
        {
            _events.Add(new FeedEvent(_events.Count + 1, kind, incident, at));
        }
    }

    private static DateTimeOffset Now => DateTimeOffset.UtcNow;

    public static IResult Fail(int status, string message) => Json(new { ok = false, message }, status);

    public IResult Login(string? email, string? password)
    {
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            return Fail(401, "Enter your email address and password.");
        }

        var user = _seed.Users.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase) && u.Password == password);
        if (user is null)
        {
            return Fail(401, "The email address or password is wrong.");
        }

        var token = Guid.NewGuid().ToString("N");
        _sessions[token] = user;
        return Json(new { ok = true, message = "Signed in.", token, user = UserJson(user) });
    }

    public User? SignedIn(HttpRequest request) => _sessions.GetValueOrDefault(Token(request));

    /// <summary>
    /// A seed incident opened after the start does not exist until then; once its time has come,
    /// it joins the others, its monitor takes on its monitor_changes and the feed gets its trigger.
    /// </summary>
    public void OpenArrivedIncidents()
    {
        foreach (var incident in _arriving.Where(i => i.OpenedAt <= Now).ToList())
        {
            _arriving.Remove(incident);
            _seed.Incidents.Add(incident);
            foreach (var (key, value) in incident.MonitorChanges ?? [])
            {
                MonitorOf(incident)[key] = value?.DeepClone();
            }

            _events.Add(new FeedEvent(_events.Count + 1, "trigger", incident, incident.OpenedAt));
        }
    }

    public IResult Logout(HttpRequest request)
    {
        _sessions.Remove(Token(request));
        return Json(new { ok = true, message = "Signed out." });
    }

    public IResult Overview(User user, long? orgId, bool mine) => Scoped(user, orgId, mine, (orgs, owner) =>
    {
        var monitors = Monitors(orgs, owner).ToList();
        var agents = Agents(orgs, owner).Where(a => !Revoked(a)).Select(AgentJson).ToList();
        int Status(string status) => monitors.Count(m => Enabled(m) && (string?)m["status"] == status);
        int State(string state) => agents.Count(a => (string?)a["state"] == state);
        return new
        {
            ok = true,
            user = UserJson(user),
            scope = ScopeJson(user),
            stats = new
            {
                alerts = new { active = Incidents(orgs, owner).Count(i => i.ClosedAt is null) },
                monitors = new { total = monitors.Count, ok = Status("OK"), warn = Status("WARN"), crit = Status("CRIT"), unknown = Status("UNKNOWN"), disabled = monitors.Count(m => !Enabled(m)) },
                agents = new { total = agents.Count, online = State("online"), stale = State("stale"), offline = State("offline") }
            },
            limits = Limits(user, orgs)
        };
    });

    public IResult Attention(User user, long? orgId, bool mine) => Scoped(user, orgId, mine, (orgs, owner) => new
    {
        alerts = Incidents(orgs, owner).Where(i => i.ClosedAt is null)
            .OrderBy(i => i.Severity == "critical" ? 0 : 1).ThenByDescending(i => i.OpenedAt)
            .Select(i => AlertJson(i, user, false)),
        monitors = Monitors(orgs, owner).Select(m => MonitorJson(m, false)),
        agents = Agents(orgs, owner).Select(AgentJson)
    });

    /// <summary>
    /// Newest first; the cursor is the newest event's id.
    /// </summary>
    public IResult Feed(User user, int limit)
    {
        var visible = Incidents(Visible(user), null).ToHashSet();
        var events = _events.Where(e => visible.Contains(e.Incident)).OrderByDescending(e => e.Id).Take(Math.Clamp(limit, 1, 200)).ToList();
        return Json(new { events = events.Select(e => EventJson(e, user)), cursor = events.FirstOrDefault()?.Id.ToString(CultureInfo.InvariantCulture) });
    }

    public IResult Alert(User user, long id)
        => FindIncident(user, id) is { } incident ? Json(AlertJson(incident, user, true)) : Fail(404, $"Incident {id} was not found.");

    public IResult MonitorDetail(User user, long id)
        => Monitors(Visible(user), null).FirstOrDefault(m => Id(m) == id) is { } monitor ? Json(MonitorJson(monitor, true)) : Fail(404, $"Monitor {id} was not found.");

    public IResult Act(User user, long id, string action, string? note, int? minutes)
    {
        if (FindIncident(user, id) is not { } incident)
        {
            return Fail(404, $"Incident {id} was not found.");
        }

        if (!Actions(incident, user, out var canControl).Contains(action))
        {
            return !canControl ? Fail(403, $"Only the monitor's owner or an administrator can {action} incident {id}.")
                : Fail(409, incident.ClosedAt is null ? $"Incident {id} is already acknowledged." : $"Incident {id} is closed.");
        }

        var now = Now;
        note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        switch (action)
        {
            case "acknowledge":
                incident.Acknowledged = (now, user, note);
                break;
            case "snooze" when minutes is not > 0:
                return Fail(400, "Choose how many minutes to snooze for.");
            case "snooze":
                incident.Snoozed = (now, user, now.AddMinutes(minutes.Value));
                break;
            case "close":
                incident.ClosedAt = now;
                incident.ClosedBy = user;
                break;
            case "note" when note is null:
                return Fail(400, "Write a note first.");
            default:
                incident.Note = (now, user, note!);
                break;
        }

        _events.Add(new FeedEvent(_events.Count + 1, action, incident, now, user, note));
        return Json(new
        {
            ok = true,
            message = action switch
            {
                "acknowledge" => "Incident acknowledged.",
                "snooze" => $"Incident snoozed for {minutes} minutes.",
                "close" => "Incident closed.",
                _ => "Note added."
            }
        });
    }

    /// <summary>
    /// The download paths of the seed are on this stand-in, answered with its own address; the
    /// client reads required_message only when the update is required.
    /// </summary>
    public IResult AppUpdate(string? platform, string? currentVersion, string baseUrl)
    {
        if (_seed.AppUpdate[platform ?? ""]?.DeepClone() is not JsonObject update)
        {
            return Fail(404, $"There is no release for platform '{platform}'.");
        }

        foreach (var key in new[] { "download_url", "installer_url" })
        {
            update[key] = baseUrl + (string?)update[key];
        }

        var current = ParseVersion(currentVersion);
        update["is_update_available"] = current < ParseVersion((string?)update["latest_version"]);
        update["is_update_required"] = current < ParseVersion((string?)update["minimum_supported_version"]);
        return Json(update);
    }

    public IResult Theme() => Json(_seed.Theme);

    /// <summary>
    /// The newest message of the user's account that he has not read, or JSON null.
    /// </summary>
    public IResult TeamMessage(User user) => Json(Messages(user)
        .Where(m => !_read.Contains((user.Id, m.Id)))
        .OrderByDescending(m => m.CreatedAt)
        .Select(m => new { id = m.Id, subject = m.Subject, body = m.Body, sender_name = m.SenderName, created_at = Iso(m.CreatedAt), web_url = m.WebUrl })
        .FirstOrDefault());

    public IResult MarkRead(User user, long id)
    {
        if (!Messages(user).Any(m => m.Id == id))
        {
            return Fail(404, $"Team message {id} was not found.");
        }

        _read.Add((user.Id, id));
        return Json(new { ok = true, message = "Marked as read." });
    }

    /// <summary>
    /// Serialises at once, while the caller still holds the lock on the state; null is written as
    /// JSON null.
    /// </summary>
    private static IResult Json(object? value, int status = 200)
        => Results.Content(JsonSerializer.Serialize(value), "application/json", statusCode: status);

    private static string? Iso(DateTimeOffset? time) => time?.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

    private static long Id(JsonNode node, string key = "id") => (long)node[key]!;

    private static bool Enabled(JsonObject monitor) => (bool?)monitor["enabled"] != false;

    private static bool Revoked(JsonObject agent) => (bool?)agent["token_revoked"] == true;

    private static Version ParseVersion(string? text)
        => Version.TryParse(text, out var v) ? new Version(v.Major, v.Minor, Math.Max(v.Build, 0)) : new Version(0, 0, 0);

    private static string Token(HttpRequest request)
        => request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : "";

    /// <summary>
    /// Turns each seed key "x_minutes_ago": n into "x": the time n minutes before the start (after
    /// it when n is negative).
    /// </summary>
    private static void Relativise(JsonNode? node, DateTimeOffset start)
    {
        foreach (var item in node as JsonArray ?? [])
        {
            Relativise(item, start);
        }

        foreach (var (key, value) in (node as JsonObject)?.ToList() ?? [])
        {
            if (key.EndsWith("_minutes_ago", StringComparison.Ordinal))
            {
                node![key[..^"_minutes_ago".Length]] = Iso(start.AddMinutes(-(double)value!));
                ((JsonObject)node).Remove(key);
            }
            else
            {
                Relativise(value, start);
            }
        }
    }

    /// <summary>
    /// Answers for the asked organisation (403 when the user cannot see it), else for every one he
    /// sees; with view=mine, for what he owns.
    /// </summary>
    private IResult Scoped(User user, long? orgId, bool mine, Func<List<long>, User?, object> answer)
    {
        var visible = Visible(user);
        if (orgId is long id && !visible.Contains(id))
        {
            return Fail(403, $"You cannot see organisation {id}.");
        }

        return Json(answer(orgId is long one ? [one] : visible, mine ? user : null));
    }

    private Org OrgOf(long id) => _seed.Organisations.First(o => o.Id == id);

    private User UserOf(long id) => _seed.Users.First(u => u.Id == id);

    private IEnumerable<long> Ancestors(long orgId)
    {
        for (var parent = OrgOf(orgId).ParentId; parent is long id; parent = OrgOf(id).ParentId)
        {
            yield return id;
        }
    }

    private long Root(long orgId) => Ancestors(orgId).LastOrDefault(orgId);

    private List<long> Tree(long rootId) => _seed.Organisations.Where(o => o.Id == rootId || Ancestors(o.Id).Contains(rootId)).Select(o => o.Id).ToList();

    private List<long> Visible(User user) => _seed.Organisations
        .Where(o => user.OrgIds.Contains(o.Id) || user.IsAdmin && Ancestors(o.Id).Any(user.OrgIds.Contains))
        .Select(o => o.Id).ToList();

    private IEnumerable<JsonObject> Monitors(List<long> orgs, User? owner)
        => _seed.Monitors.Where(m => orgs.Contains(Id(m, "org_id")) && (owner is null || Id(m, "user_id") == owner.Id));

    private IEnumerable<JsonObject> Agents(List<long> orgs, User? owner)
        => _seed.Agents.Where(a => orgs.Contains(Id(a, "org_id")) && (owner is null || Id(a, "user_id") == owner.Id));

    private IEnumerable<Incident> Incidents(List<long> orgs, User? owner)
    {
        var monitorIds = Monitors(orgs, owner).Select(m => Id(m)).ToHashSet();
        return _seed.Incidents.Where(i => monitorIds.Contains(i.MonitorId));
    }

    private Incident? FindIncident(User user, long id) => Incidents(Visible(user), null).FirstOrDefault(i => i.Id == id);

    private JsonObject MonitorOf(Incident incident) => _seed.Monitors.First(m => Id(m) == incident.MonitorId);

    private IEnumerable<TeamMessage> Messages(User user)
    {
        var roots = Visible(user).Select(Root).ToHashSet();
        return _seed.TeamMessages.Where(m => roots.Contains(Root(m.OrgId)));
    }

    private List<string> Actions(Incident incident, User user, out bool canControl)
    {
        canControl = user.IsAdmin || Id(MonitorOf(incident), "user_id") == user.Id;
        List<string> actions = [];
        if (incident.ClosedAt is null && canControl)
        {
            actions.AddRange(incident.Acknowledged is null ? ["acknowledge", "snooze", "close"] : ["snooze", "close"]);
        }

        actions.Add("note");
        return actions;
    }

    private object UserJson(User user) => new
    {
        id = user.Id,
        name = user.Name,
        email = user.Email,
        role = user.Role,
        organisation_name = OrgOf(user.OrgIds[0]).Name
    };

    private object ScopeJson(User user)
    {
        var visible = Visible(user);
        return new
        {
            organisations = visible.Select(OrgOf).Select(org => new
            {
                id = org.Id,
                name = org.Name,
                is_child_organisation = org.ParentId is not null,
                visible_parent_ids = Ancestors(org.Id).Where(visible.Contains)
            }),
            can_use_admin_scope_controls = user.IsAdmin,
            can_use_owner_scope_filter = user.IsAdmin,
            can_use_organisation_scope_filter = user.IsAdmin && visible.Count > 1
        };
    }

    /// <summary>
    /// Plan limits are account-wide: the bucket is the plan of the root organisation in scope
    /// (view=mine does not narrow it); plain users get available:false.
    /// </summary>
    private object Limits(User user, List<long> orgs)
    {
        if (!user.IsAdmin)
        {
            return new { available = false, checked_at = Iso(Now) };
        }

        var plan = _seed.Plans.First(p => p.RootOrgId == Root(orgs[0]));
        var tree = Tree(plan.RootOrgId);
        var used = Usage(tree);
        var items = LimitKinds.ToDictionary(k => k.Key, k =>
        {
            var max = plan.Max.GetValueOrDefault(k.Key);
            var percent = max > 0 ? Math.Clamp((int)Math.Round(used[k.Key] * 100.0 / max.Value), 0, 100) : 0;
            return new
            {
                key = k.Key,
                label = k.Label,
                used = used[k.Key],
                max = max ?? 0,
                remaining = max is int m ? Math.Max(0, m - used[k.Key]) : (int?)null,
                unlimited = max is null,
                percent_used = percent,
                percent_left = 100 - percent
            };
        });
        return new
        {
            available = true,
            checked_at = Iso(Now),
            summary = items,
            buckets = new[]
            {
                new
                {
                    root_org_id = plan.RootOrgId,
                    root_org_name = OrgOf(plan.RootOrgId).Name,
                    plan_label = plan.Label,
                    plan_status = plan.Status,
                    organisation_count = tree.Count,
                    items
                }
            },
            orgs = orgs.Select(id => new { org_id = id, org_name = OrgOf(id).Name, usage = Usage([id]) })
        };
    }

    /// <summary>
    /// Revoked agents do not count against a plan; child organisations are those whose parent is
    /// among the given ones.
    /// </summary>
    private Dictionary<string, int> Usage(List<long> orgs) => new()
    {
        ["monitors"] = _seed.Monitors.Count(m => orgs.Contains(Id(m, "org_id"))),
        ["agents"] = _seed.Agents.Count(a => orgs.Contains(Id(a, "org_id")) && !Revoked(a)),
        ["users"] = _seed.Users.Count(u => u.OrgIds.Any(orgs.Contains)),
        ["child_orgs"] = _seed.Organisations.Count(o => o.ParentId is long parent && orgs.Contains(parent))
    };

    /// <summary>
    /// A list row leaves out config, evidence and past results; the whole monitor has them.
    /// </summary>
    private JsonObject MonitorJson(JsonObject source, bool whole)
    {
        var monitor = (JsonObject)source.DeepClone();
        var owner = UserOf(Id(monitor, "user_id"));
        monitor["organisation_name"] = OrgOf(Id(monitor, "org_id")).Name;
        monitor["owner_name"] = owner.Name;
        monitor["owner_email"] = owner.Email;
        monitor["has_alert_rule"] = (int)monitor["alert_rule_count"]! > 0;
        monitor["has_active_alert_rule"] = (int)monitor["active_alert_rule_count"]! > 0;
        monitor["latest_result"] = (monitor["recent_results"] as JsonArray)?.FirstOrDefault()?.DeepClone();
        monitor["last_run_at"] = monitor["latest_result"]?["ran_at"]?.DeepClone();
        monitor["links"] = new JsonObject { ["web_path"] = $"/monitors/{Id(monitor)}" };
        if (whole)
        {
            monitor["event_log"] = new JsonArray();
        }
        else
        {
            foreach (var key in new[] { "config", "monitor_evidence", "recent_results" })
            {
                monitor.Remove(key);
            }
        }

        return monitor;
    }

    /// <summary>
    /// Seed agents keep reporting: last seen is always seconds_since_seen ago, and the state
    /// follows from it (online up to 2 minutes, stale up to 15, then offline).
    /// </summary>
    private JsonObject AgentJson(JsonObject source)
    {
        var agent = (JsonObject)source.DeepClone();
        var owner = UserOf(Id(agent, "user_id"));
        var seconds = (int)agent["seconds_since_seen"]!;
        agent["organisation_name"] = OrgOf(Id(agent, "org_id")).Name;
        agent["owner_name"] = owner.Name;
        agent["owner_email"] = owner.Email;
        agent["last_seen_at"] = Iso(Now.AddSeconds(-seconds));
        agent["state"] = seconds <= 120 ? "online" : seconds <= 900 ? "stale" : "offline";
        agent["links"] = new JsonObject { ["web_path"] = $"/agents/{Id(agent)}" };
        return agent;
    }

    private JsonObject AlertJson(Incident incident, User user, bool whole)
    {
        var monitor = MonitorJson(MonitorOf(incident), whole);
        var actions = Actions(incident, user, out var canControl);
        var open = incident.ClosedAt is null;
        var (ack, snooze, note) = (incident.Acknowledged, incident.Snoozed, incident.Note);
        return JsonSerializer.SerializeToNode(new
        {
            incident_id = incident.Id,
            severity = incident.Severity,
            summary = incident.Summary,
            event_time = Iso(incident.EventTime),
            detail_url = $"/incidents/{incident.Id}",
            monitor,
            rule = incident.Rule,
            latest_result = whole ? monitor["latest_result"] : null,
            latest_note = note is { } n ? new { note = n.Text, created_at = Iso(n.At), user_name = n.By.Name, user_email = n.By.Email } : null,
            incident = new
            {
                id = incident.Id,
                status = open ? "open" : "closed",
                is_closed = !open,
                is_silenced = open && snooze?.Until > Now,
                opened_at = Iso(incident.OpenedAt),
                closed_at = Iso(incident.ClosedAt),
                silenced_until = Iso(snooze?.Until),
                snoozed_at = Iso(snooze?.At),
                snoozed_by_name = snooze?.By.Name,
                snoozed_by_email = snooze?.By.Email,
                trigger_count = incident.TriggerCount
            },
            state = new
            {
                is_acknowledged = ack is not null,
                acknowledged_at = Iso(ack?.At),
                acknowledged_by_name = ack?.By.Name,
                acknowledged_by_email = ack?.By.Email,
                acknowledged_note = ack?.Note,
                cleared_at = incident.ClosedBy is null ? null : Iso(incident.ClosedAt),
                cleared_by_name = incident.ClosedBy?.Name,
                cleared_by_email = incident.ClosedBy?.Email,
                can_control = canControl,
                can_note = true,
                available_actions = actions
            }
        })!.AsObject();
    }

    /// <summary>
    /// A feed event is its incident as it stands now, plus what happened, when and by whom.
    /// </summary>
    private JsonObject EventJson(FeedEvent e, User user)
    {
        var json = AlertJson(e.Incident, user, false);
        json["is_trigger"] = e.Kind == "trigger";
        json["is_recovery"] = e.Kind == "recovery";
        json["action"] = e.Kind is "trigger" or "recovery" ? null : e.Kind;
        json["user_name"] = e.By?.Name;
        json["user_email"] = e.By?.Email;
        json["message"] = e.Note;
        json["event_time"] = Iso(e.At);
        json["created_at"] = Iso(e.At);
        if (e.Kind == "recovery")
        {
            json["severity"] = "ok";
        }

        return json;
    }
}

internal sealed record Seed(
    List<Org> Organisations, List<User> Users, List<JsonObject> Monitors, List<JsonObject> Agents, List<Incident> Incidents,
    List<Plan> Plans, List<TeamMessage> TeamMessages, JsonObject AppUpdate, JsonObject Theme);

internal sealed record Org(long Id, string Name, long? ParentId);

internal sealed record User(long Id, string Name, string Email, string Password, string Role, List<long> OrgIds)
{
    public bool IsAdmin => Role == "admin";
}

/// <summary>
/// An incident as seeded, EventTime being its last trigger; the fields hold what the team did to it
/// since.
/// </summary>
internal sealed class Incident
{
    public long Id { get; set; }
    public long MonitorId { get; set; }
    public string Severity { get; set; } = "";
    public string Summary { get; set; } = "";
    public JsonObject? Rule { get; set; }
    public DateTimeOffset OpenedAt { get; set; }
    public DateTimeOffset? ClosedAt { get; set; }
    public DateTimeOffset EventTime { get; set; }
    public int TriggerCount { get; set; }
    public JsonObject? MonitorChanges { get; set; }
    public (DateTimeOffset At, User By, string? Note)? Acknowledged;
    public (DateTimeOffset At, User By, DateTimeOffset Until)? Snoozed;
    public (DateTimeOffset At, User By, string Text)? Note;
    public User? ClosedBy;
}

internal sealed record Plan(long RootOrgId, string Label, string Status, Dictionary<string, int?> Max);

internal sealed record TeamMessage(long Id, long OrgId, string Subject, string Body, string SenderName, DateTimeOffset CreatedAt, string? WebUrl);

internal sealed record FeedEvent(long Id, string Kind, Incident Incident, DateTimeOffset At, User? By = null, string? Note = null);
