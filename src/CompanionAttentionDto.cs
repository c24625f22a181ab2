/*
 * Declares the data shapes that System.Text.Json fills from the service's snake_case JSON answers:
 * the overview, sign-in and action results, the alert feed, team messages, app update info, theme,
 * and the attention lists of alerts, monitors and agents. Each property is bound to its JSON key
 * by JsonPropertyName, so the C# name can change freely but the attribute string must match the
 * key on the wire. The types nest rather than share state: an overview carries user, scope, stats
 * and limits, and an alert event carries its incident, state, organisation, monitor, rule, latest
 * result and latest note. When a key is missing, value-typed fields fall back to 0 or false,
 * nullable ones to null, and lists that have an initializer to empty. LatestNoteDto.ActorDisplay
 * holds the only logic, building a one-line label for who wrote a note.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZendaTec
{
    /// <summary>
    /// The three lists start empty, so a reply that omits a key still gives an empty list to loop
    /// over. A key sent as JSON null replaces the list with null instead.
    /// </summary>
    public sealed class CompanionAttentionDto
    {
        [JsonPropertyName("alerts")]
        public List<AlertEventDto> Alerts { get; set; } = new();

        [JsonPropertyName("monitors")]
        public List<MonitorDto> Monitors { get; set; } = new();

        [JsonPropertyName("agents")]
        public List<AgentDto> Agents { get; set; } = new();
    }

    /// <summary>
    /// Unlike the attention lists, none of these four parts has an initializer. Each is null when
    /// its key is absent, so readers must check before reaching into it.
    /// </summary>
    public sealed class CompanionStatsDto
    {
        [JsonPropertyName("alerts")]
        public AlertStatsDto Alerts { get; set; }

        [JsonPropertyName("monitors")]
        public MonitorStatsDto Monitors { get; set; }

        [JsonPropertyName("agents")]
        public AgentStatsDto Agents { get; set; }

        /// <summary>
        /// Same type as CompanionOverviewDto.Limits, but read here from the stats object's own
        /// limits key.
        /// </summary>
        [JsonPropertyName("limits")]
        public LimitsOverviewDto Limits { get; set; }
    }

    /// <summary>
    /// Whole counts per monitor state. A missing key reads as 0, so a zero here cannot tell an
    /// empty state from an unsent one.
    /// </summary>
    public sealed class MonitorStatsDto
    {
        [JsonPropertyName("total")]
        public int Total { get; set; }

        [JsonPropertyName("ok")]
        public int Ok { get; set; }

        [JsonPropertyName("warn")]
        public int Warn { get; set; }

        [JsonPropertyName("crit")]
        public int Crit { get; set; }

        [JsonPropertyName("unknown")]
        public int Unknown { get; set; }

        [JsonPropertyName("disabled")]
        public int Disabled { get; set; }
    }

    /// <summary>
    /// Holds only the count of active alerts, which is 0 when the key is absent.
    /// </summary>
    public sealed class AlertStatsDto
    {
        [JsonPropertyName("active")]
        public int Active { get; set; }
    }

    /// <summary>
    /// Agent counts per state, each 0 when not sent.
    /// </summary>
    public sealed class AgentStatsDto
    {
        [JsonPropertyName("total")]
        public int Total { get; set; }

        [JsonPropertyName("online")]
        public int Online { get; set; }

        [JsonPropertyName("stale")]
        public int Stale { get; set; }

        [JsonPropertyName("offline")]
        public int Offline { get; set; }

        /// <summary>
        /// Kept as a raw JsonElement so any JSON shape passes through without a matching type. It
        /// is null when the key is missing.
        /// </summary>
        [JsonPropertyName("thresholds")]
        public System.Text.Json.JsonElement? Thresholds { get; set; }
    }

    /// <summary>
    /// Summary and each bucket's Items share the LimitSummaryDto shape: one for the overall view
    /// and one per bucket. Summary is null when not sent.
    /// </summary>
    public sealed class LimitsOverviewDto
    {
        [JsonPropertyName("summary")]
        public LimitSummaryDto Summary { get; set; }

        [JsonPropertyName("buckets")]
        public List<LimitBucketDto> Buckets { get; set; } = new();

        /// <summary>
        /// Null counts as available; only an explicit false hides the limits.
        /// </summary>
        [JsonPropertyName("available")]
        public bool? Available { get; set; }

        /// <summary>
        /// Kept as the raw string; nothing here parses it into a time.
        /// </summary>
        [JsonPropertyName("checked_at")]
        public string? CheckedAt { get; set; }

        /// <summary>
        /// Has no initializer, so unlike Buckets this list is null when the key is absent.
        /// </summary>
        [JsonPropertyName("orgs")]
        public List<LimitOrgUsageDto>? Orgs { get; set; }
    }

    /// <summary>
    /// One quota line. Remaining is nullable, so a missing value is worked out from Used and Max.
    /// </summary>
    public sealed class LimitUsageDto
    {
        [JsonPropertyName("key")]
        public string? Key { get; set; }

        [JsonPropertyName("label")]
        public string? Label { get; set; }

        /// <summary>
        /// Plain ints, so a missing key gives 0, not null, unlike Remaining below.
        /// </summary>
        [JsonPropertyName("used")]
        public int Used { get; set; }

        [JsonPropertyName("max")]
        public int Max { get; set; }

        [JsonPropertyName("remaining")]
        public int? Remaining { get; set; }

        /// <summary>
        /// False when the key is absent.
        /// </summary>
        [JsonPropertyName("unlimited")]
        public bool Unlimited { get; set; }

        /// <summary>
        /// Both percentages arrive as whole numbers from the service rather than being worked out
        /// here. Each is 0 when not sent, so a pair of 0 and 0 may mean the keys were missing.
        /// </summary>
        [JsonPropertyName("percent_used")]
        public int PercentUsed { get; set; }

        [JsonPropertyName("percent_left")]
        public int PercentLeft { get; set; }
    }

    public sealed class LimitOrgUsageDto
    {
        /// <summary>
        /// Organisation id as a 64-bit number, 0 when the key is absent.
        /// </summary>
        [JsonPropertyName("org_id")]
        public long OrgId { get; set; }

        [JsonPropertyName("org_name")]
        public string? OrgName { get; set; }

        /// <summary>
        /// Null when the entry carries no usage block.
        /// </summary>
        [JsonPropertyName("usage")]
        public LimitOrgUsageCountsDto? Usage { get; set; }
    }

    /// <summary>
    /// Plain counts, unlike the LimitUsageDto lines of the summary; null means not reported.
    /// </summary>
    public sealed class LimitOrgUsageCountsDto
    {
        [JsonPropertyName("monitors")]
        public int? Monitors { get; set; }

        [JsonPropertyName("agents")]
        public int? Agents { get; set; }

        [JsonPropertyName("users")]
        public int? Users { get; set; }

        [JsonPropertyName("child_orgs")]
        public int? ChildOrgs { get; set; }
    }

    public sealed class LimitSummaryDto
    {
        /// <summary>
        /// Each line is null when its key is missing; no line is created by default.
        /// </summary>
        [JsonPropertyName("monitors")]
        public LimitUsageDto Monitors { get; set; }

        [JsonPropertyName("agents")]
        public LimitUsageDto Agents { get; set; }

        [JsonPropertyName("users")]
        public LimitUsageDto Users { get; set; }

        [JsonPropertyName("child_orgs")]
        public LimitUsageDto ChildOrgs { get; set; }
    }

    public sealed class LimitBucketDto
    {
        [JsonPropertyName("root_org_id")]
        public long RootOrgId { get; set; }

        [JsonPropertyName("root_org_name")]
        public string RootOrgName { get; set; }

        /// <summary>
        /// Plan label and status are kept as the strings sent, and no set of allowed values is
        /// enforced here.
        /// </summary>
        [JsonPropertyName("plan_label")]
        public string PlanLabel { get; set; }

        [JsonPropertyName("plan_status")]
        public string PlanStatus { get; set; }

        /// <summary>
        /// Whole count, 0 when not sent.
        /// </summary>
        [JsonPropertyName("organisation_count")]
        public int OrganisationCount { get; set; }

        /// <summary>
        /// Holds the same four quota lines as LimitsOverviewDto.Summary, but for this bucket.
        /// </summary>
        [JsonPropertyName("items")]
        public LimitSummaryDto Items { get; set; }
    }

    public sealed class ScopeDto
    {
        /// <summary>
        /// False when not sent.
        /// </summary>
        [JsonPropertyName("is_superadmin")]
        public bool IsSuperadmin { get; set; }

        /// <summary>
        /// Has no initializer, so it is null when the key is missing, while Organisations below
        /// starts as an empty list.
        /// </summary>
        [JsonPropertyName("organisation_ids")]
        public List<long> OrganisationIds { get; set; }

        [JsonPropertyName("organisations")]
        public List<OrgDto> Organisations { get; set; } = new();

        /// <summary>
        /// These flags, and those in Capabilities, are null when not sent; PermissionPolicy then
        /// falls back to the role.
        /// </summary>
        [JsonPropertyName("can_use_admin_scope_controls")]
        public bool? CanUseAdminScopeControls { get; set; }

        [JsonPropertyName("can_use_owner_scope_filter")]
        public bool? CanUseOwnerScopeFilter { get; set; }

        [JsonPropertyName("can_use_organisation_scope_filter")]
        public bool? CanUseOrganisationScopeFilter { get; set; }

        [JsonPropertyName("capabilities")]
        public ScopeCapabilitiesDto? Capabilities { get; set; }
    }

    /// <summary>
    /// Grouped under the capabilities key, parallel to the three can_use_ flags on ScopeDto. The
    /// whole object is null when that key is absent.
    /// </summary>
    public sealed class ScopeCapabilitiesDto
    {
        [JsonPropertyName("admin_scope_controls")]
        public bool? AdminScopeControls { get; set; }

        [JsonPropertyName("owner_scope_filter")]
        public bool? OwnerScopeFilter { get; set; }

        [JsonPropertyName("organisation_scope_filter")]
        public bool? OrganisationScopeFilter { get; set; }
    }

    /// <summary>
    /// Answer of the overview call. A refused or failed call has Ok false and a Message or Error.
    /// </summary>
    public sealed class CompanionOverviewDto
    {
        /// <summary>
        /// False when the key is absent, so an answer without ok reads as failed.
        /// </summary>
        [JsonPropertyName("ok")]
        public bool Ok { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }

        /// <summary>
        /// User, Scope, Stats and Limits are each null when their keys are absent. Check Ok and
        /// each part before use.
        /// </summary>
        [JsonPropertyName("user")]
        public UserDto? User { get; set; }

        [JsonPropertyName("scope")]
        public ScopeDto? Scope { get; set; }

        [JsonPropertyName("stats")]
        public CompanionStatsDto? Stats { get; set; }

        [JsonPropertyName("limits")]
        public LimitsOverviewDto? Limits { get; set; }
    }

    /// <summary>
    /// Answer of sign-in and of every action: Ok, and the service's message to show.
    /// </summary>
    public sealed class ApiResultDto
    {
        [JsonPropertyName("ok")]
        public bool Ok { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }

        /// <summary>
        /// Null unless the answer includes a token.
        /// </summary>
        [JsonPropertyName("token")]
        public string? Token { get; set; }

        [JsonPropertyName("user")]
        public UserDto? User { get; set; }
    }

    /// <summary>
    /// Events starts empty. Cursor is kept as an opaque string and is null when not sent.
    /// </summary>
    public sealed class FeedDto
    {
        [JsonPropertyName("events")]
        public List<AlertEventDto> Events { get; set; } = new();

        [JsonPropertyName("cursor")]
        public string? Cursor { get; set; }
    }

    /// <summary>
    /// The text fields are all nullable and null when absent. CreatedAt stays a string, and WebUrl
    /// is not checked here.
    /// </summary>
    public sealed class TeamMessageDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("subject")]
        public string? Subject { get; set; }

        [JsonPropertyName("body")]
        public string? Body { get; set; }

        [JsonPropertyName("sender_name")]
        public string? SenderName { get; set; }

        [JsonPropertyName("created_at")]
        public string? CreatedAt { get; set; }

        [JsonPropertyName("web_url")]
        public string? WebUrl { get; set; }
    }

    /// <summary>
    /// Versions arrive as strings and nothing here compares them. The two bools carry the service's
    /// own verdict and default to false when missing, so an answer without them reads as no update.
    /// </summary>
    public sealed class AppUpdateDto
    {
        [JsonPropertyName("platform")]
        public string Platform { get; set; }

        [JsonPropertyName("app_name")]
        public string AppName { get; set; }

        [JsonPropertyName("current_version")]
        public string CurrentVersion { get; set; }

        [JsonPropertyName("latest_version")]
        public string LatestVersion { get; set; }

        [JsonPropertyName("minimum_supported_version")]
        public string MinimumSupportedVersion { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("channel")]
        public string Channel { get; set; }

        [JsonPropertyName("is_update_available")]
        public bool IsUpdateAvailable { get; set; }

        [JsonPropertyName("is_update_required")]
        public bool IsUpdateRequired { get; set; }

        /// <summary>
        /// Three download links are kept side by side; this type does not choose between them.
        /// </summary>
        [JsonPropertyName("download_url")]
        public string DownloadUrl { get; set; }

        [JsonPropertyName("installer_url")]
        public string InstallerUrl { get; set; }

        [JsonPropertyName("portable_zip_url")]
        public string PortableZipUrl { get; set; }

        [JsonPropertyName("release_notes_url")]
        public string ReleaseNotesUrl { get; set; }

        /// <summary>
        /// Release notes and the required message are free text, passed through as sent.
        /// </summary>
        [JsonPropertyName("release_notes")]
        public string ReleaseNotes { get; set; }

        [JsonPropertyName("required_message")]
        public string RequiredMessage { get; set; }

        [JsonPropertyName("checked_at")]
        public string CheckedAt { get; set; }
    }

    /// <summary>
    /// Three plain strings, each null when its key is missing.
    /// </summary>
    public sealed class ThemeDto
    {
        [JsonPropertyName("logo_url")]
        public string LogoUrl { get; set; }

        [JsonPropertyName("app_name")]
        public string AppName { get; set; }

        [JsonPropertyName("base_url")]
        public string BaseUrl { get; set; }
    }

    /// <summary>
    /// Carries many alert facts at top level alongside nested incident, state, organisation,
    /// monitor, rule, result and note objects, so the same fact can arrive in two places.
    /// </summary>
    public sealed class AlertEventDto
    {
        /// <summary>
        /// EventId and IncidentId are non-nullable longs, so a missing key reads as 0 rather than
        /// null.
        /// </summary>
        [JsonPropertyName("event_id")]
        public long EventId { get; set; }

        [JsonPropertyName("unique_key")]
        public string UniqueKey { get; set; }

        [JsonPropertyName("notification_key")]
        public string NotificationKey { get; set; }

        [JsonPropertyName("incident_id")]
        public long IncidentId { get; set; }

        [JsonPropertyName("event_type")]
        public string EventType { get; set; }

        [JsonPropertyName("event_kind")]
        public string EventKind { get; set; }

        /// <summary>
        /// These flags default to false when absent.
        /// </summary>
        [JsonPropertyName("is_trigger")]
        public bool IsTrigger { get; set; }

        [JsonPropertyName("is_recovery")]
        public bool IsRecovery { get; set; }

        [JsonPropertyName("is_delivery_error")]
        public bool IsDeliveryError { get; set; }

        [JsonPropertyName("should_notify")]
        public bool ShouldNotify { get; set; }

        [JsonPropertyName("severity")]
        public string Severity { get; set; }

        [JsonPropertyName("summary")]
        public string Summary { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        /// <summary>
        /// Times are kept as the strings sent; nothing here parses or orders them.
        /// </summary>
        [JsonPropertyName("event_time")]
        public string EventTime { get; set; }

        [JsonPropertyName("created_at")]
        public string CreatedAt { get; set; }

        [JsonPropertyName("action")]
        public string Action { get; set; }

        /// <summary>
        /// From here the C# names differ from the JSON keys, for example user_name binds to
        /// ActionUserName. Search by JSON key must go through the attribute strings.
        /// </summary>
        [JsonPropertyName("user_name")]
        public string ActionUserName { get; set; }

        [JsonPropertyName("user_email")]
        public string ActionUserEmail { get; set; }

        [JsonPropertyName("actor_name")]
        public string ActionActorName { get; set; }

        [JsonPropertyName("actor_email")]
        public string ActionActorEmail { get; set; }

        [JsonPropertyName("actor_org_name")]
        public string ActionActorOrgName { get; set; }

        [JsonPropertyName("user_org_name")]
        public string ActionUserOrgName { get; set; }

        [JsonPropertyName("incident")]
        public IncidentDto Incident { get; set; }

        [JsonPropertyName("state")]
        public AlertStateDto State { get; set; }

        [JsonPropertyName("organisation")]
        public OrgDto Organisation { get; set; }

        [JsonPropertyName("monitor")]
        public MonitorDto Monitor { get; set; }

        /// <summary>
        /// These ids are nullable longs, so an unsent id is null, unlike EventId.
        /// </summary>
        [JsonPropertyName("owner_user_id")]
        public long? OwnerUserId { get; set; }

        [JsonPropertyName("monitor_user_id")]
        public long? MonitorUserId { get; set; }

        [JsonPropertyName("user_id")]
        public long? UserId { get; set; }

        [JsonPropertyName("owner_name")]
        public string OwnerName { get; set; }

        [JsonPropertyName("owner_email")]
        public string OwnerEmail { get; set; }

        [JsonPropertyName("monitor_owner_name")]
        public string MonitorOwnerName { get; set; }

        [JsonPropertyName("monitor_owner_email")]
        public string MonitorOwnerEmail { get; set; }

        [JsonPropertyName("monitor_owner_user_id")]
        public long? MonitorOwnerUserId { get; set; }

        [JsonPropertyName("rule")]
        public RuleDto Rule { get; set; }

        [JsonPropertyName("latest_result")]
        public LatestResultDto LatestResult { get; set; }

        [JsonPropertyName("latest_note")]
        public LatestNoteDto LatestNote { get; set; }

        [JsonPropertyName("absolute_web_url")]
        public string AbsoluteWebUrl { get; set; }

        [JsonPropertyName("detail_url")]
        public string DetailUrl { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("opened_at")]
        public string OpenedAt { get; set; }

        [JsonPropertyName("closed_at")]
        public string ClosedAt { get; set; }

        [JsonPropertyName("silenced_until")]
        public string SilencedUntil { get; set; }

        [JsonPropertyName("silenced_reason")]
        public string SilencedReason { get; set; }

        /// <summary>
        /// This reads the top-level trigger_count; IncidentDto.TriggerCount reads the key of the
        /// same name under incident.
        /// </summary>
        [JsonPropertyName("trigger_count")]
        public int TriggerCount { get; set; }

        /// <summary>
        /// The properties ending in Top read top-level keys whose names also appear one level down
        /// on IncidentDto and AlertStateDto. Both copies are kept, and this type does not reconcile
        /// them.
        /// </summary>
        [JsonPropertyName("is_silenced")]
        public bool IsSilencedTop { get; set; }

        [JsonPropertyName("is_acknowledged")]
        public bool IsAcknowledgedTop { get; set; }

        [JsonPropertyName("acknowledged_at")]
        public string AcknowledgedAtTop { get; set; }

        [JsonPropertyName("acknowledged_by_name")]
        public string AcknowledgedByNameTop { get; set; }

        [JsonPropertyName("acknowledged_by_email")]
        public string AcknowledgedByEmailTop { get; set; }

        [JsonPropertyName("acknowledged_note")]
        public string AcknowledgedNoteTop { get; set; }

        [JsonPropertyName("silenced_at")]
        public string SilencedAtTop { get; set; }

        [JsonPropertyName("silenced_by_name")]
        public string SilencedByNameTop { get; set; }

        [JsonPropertyName("silenced_by_email")]
        public string SilencedByEmailTop { get; set; }

        [JsonPropertyName("snoozed_at")]
        public string SnoozedAtTop { get; set; }

        [JsonPropertyName("snoozed_by_name")]
        public string SnoozedByNameTop { get; set; }

        [JsonPropertyName("snoozed_by_email")]
        public string SnoozedByEmailTop { get; set; }
    }

    /// <summary>
    /// IsClosed and IsSilenced default to false when not sent. Times and names stay strings.
    /// </summary>
    public sealed class IncidentDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("is_closed")]
        public bool IsClosed { get; set; }

        [JsonPropertyName("is_silenced")]
        public bool IsSilenced { get; set; }

        [JsonPropertyName("opened_at")]
        public string OpenedAt { get; set; }

        [JsonPropertyName("closed_at")]
        public string ClosedAt { get; set; }

        [JsonPropertyName("silenced_until")]
        public string SilencedUntil { get; set; }

        [JsonPropertyName("silenced_reason")]
        public string SilencedReason { get; set; }

        [JsonPropertyName("silenced_at")]
        public string SilencedAt { get; set; }

        [JsonPropertyName("silenced_by_name")]
        public string SilencedByName { get; set; }

        [JsonPropertyName("silenced_by_email")]
        public string SilencedByEmail { get; set; }

        [JsonPropertyName("snoozed_at")]
        public string SnoozedAt { get; set; }

        [JsonPropertyName("snoozed_by_name")]
        public string SnoozedByName { get; set; }

        [JsonPropertyName("snoozed_by_email")]
        public string SnoozedByEmail { get; set; }

        [JsonPropertyName("trigger_count")]
        public int TriggerCount { get; set; }
    }

    /// <summary>
    /// CanControl, CanNote and IsAcknowledged default to false when absent.
    /// </summary>
    public sealed class AlertStateDto
    {
        [JsonPropertyName("is_acknowledged")]
        public bool IsAcknowledged { get; set; }

        [JsonPropertyName("acknowledged_at")]
        public string AcknowledgedAt { get; set; }

        [JsonPropertyName("acknowledged_by_name")]
        public string AcknowledgedByName { get; set; }

        [JsonPropertyName("acknowledged_by_email")]
        public string AcknowledgedByEmail { get; set; }

        [JsonPropertyName("acknowledged_note")]
        public string AcknowledgedNote { get; set; }

        [JsonPropertyName("cleared_at")]
        public string ClearedAt { get; set; }

        [JsonPropertyName("cleared_by_name")]
        public string ClearedByName { get; set; }

        [JsonPropertyName("cleared_by_email")]
        public string ClearedByEmail { get; set; }

        [JsonPropertyName("can_control")]
        public bool CanControl { get; set; }

        [JsonPropertyName("can_note")]
        public bool CanNote { get; set; }

        /// <summary>
        /// Action names are kept as plain strings, and the list starts empty when the key is
        /// missing.
        /// </summary>
        [JsonPropertyName("available_actions")]
        public List<string> AvailableActions { get; set; } = new();
    }

    public sealed class LatestNoteDto
    {
        [JsonPropertyName("note")]
        public string Note { get; set; }

        [JsonPropertyName("created_at")]
        public string CreatedAt { get; set; }

        [JsonPropertyName("user_name")]
        public string UserName { get; set; }

        [JsonPropertyName("user_email")]
        public string UserEmail { get; set; }

        [JsonPropertyName("actor_name")]
        public string ActorName { get; set; }

        [JsonPropertyName("actor_email")]
        public string ActorEmail { get; set; }

        [JsonPropertyName("org_name")]
        public string OrgName { get; set; }

        [JsonPropertyName("actor_org_name")]
        public string ActorOrgName { get; set; }

        [JsonPropertyName("user_org_name")]
        public string UserOrgName { get; set; }

        /// <summary>
        /// Computed on each read and has no setter, so deserialization never fills it. It builds a
        /// label from the note's name, email and organisation fields.
        /// </summary>
        public string ActorDisplay
        {
            get
            {
                // The name prefers UserName over ActorName and is trimmed. Blank or whitespace
                // values count as missing, which gives an empty string.
                var name = !string.IsNullOrWhiteSpace(UserName) ? UserName.Trim() : (!string.IsNullOrWhiteSpace(ActorName) ? ActorName.Trim() : "");
                // The email uses the same user-first order.
                var email = !string.IsNullOrWhiteSpace(UserEmail) ? UserEmail.Trim() : (!string.IsNullOrWhiteSpace(ActorEmail) ? ActorEmail.Trim() : "");
                // With no name the label falls back to the email, and with neither it becomes
                // "someone".
                var label = string.IsNullOrWhiteSpace(name) ? (string.IsNullOrWhiteSpace(email) ? "someone" : email) : name;
                // The email is appended only when it is not already the label, compared without
                // case, so an email-only label is not shown twice. For example, name Desk with
                // email E gives "Desk - E", while no name with email E gives just "E".
                if (!string.IsNullOrWhiteSpace(email) && !string.Equals(label, email, StringComparison.OrdinalIgnoreCase))
                {
                    label += " - " + email;
                }

                // The order is reversed here: ActorOrgName wins over UserOrgName. OrgName is not
                // consulted.
                var org = !string.IsNullOrWhiteSpace(ActorOrgName) ? ActorOrgName.Trim() : (!string.IsNullOrWhiteSpace(UserOrgName) ? UserOrgName.Trim() : "");
                // The organisation is added in parentheses only when present. For example, name
                // Desk with no email and UserOrgName Ops gives "Desk (Ops)", and all fields blank
                // give "someone".
                return string.IsNullOrWhiteSpace(org) ? label : (label + " (" + org + ")");
            }
        }
    }
}
