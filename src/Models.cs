/*
 * Declares the JSON shapes exchanged with the dashboard service, mapped by System.Text.Json
 * through each JsonPropertyName attribute: organisations, monitors with their check results and
 * event log, and the signed-in user. Nullable members let a missing value differ from a zero or
 * false value. Initialised lists and defaults give a usable value when a key is missing. Raw JSON
 * sections stay as JsonElement, so they are kept without a fixed shape.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZendaTec
{
    public sealed class OrgDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("slug")]
        public string? Slug { get; set; }

        [JsonPropertyName("timezone")]
        public string? Timezone { get; set; }

        [JsonPropertyName("locale")]
        public string? Locale { get; set; }

        /// <summary>
        /// Null when the service does not say where the organisation sits in the hierarchy.
        /// </summary>
        [JsonPropertyName("is_child_organisation")]
        public bool? IsChildOrganisation { get; set; }

        /// <summary>
        /// Stays null when the key is missing, unlike the monitor lists, which start empty.
        /// </summary>
        [JsonPropertyName("visible_parent_ids")]
        public List<long>? VisibleParentIds { get; set; }
    }

    public sealed class MonitorDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        /// <summary>
        /// Starts true, so a monitor whose JSON omits enabled deserializes as enabled; only an
        /// explicit false turns it off.
        /// </summary>
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Nullable so that a monitor with no organisation id differs from one with id 0.
        /// </summary>
        [JsonPropertyName("org_id")]
        public long? OrgId { get; set; }

        [JsonPropertyName("organisation_name")]
        public string? OrganisationName { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("type")]
        public string? Type { get; set; }

        [JsonPropertyName("canonical_type")]
        public string? CanonicalType { get; set; }

        /// <summary>
        /// Initialised empty, so a missing key leaves an empty list rather than null.
        /// </summary>
        [JsonPropertyName("type_aliases")]
        public List<string> TypeAliases { get; set; } = new List<string>();

        [JsonPropertyName("type_label")]
        public string? TypeLabel { get; set; }

        [JsonPropertyName("monitor_family")]
        public string? MonitorFamily { get; set; }

        /// <summary>
        /// Kept as an unparsed JsonElement; it is null when the key is absent, so HasValue must be
        /// checked before reading it.
        /// </summary>
        [JsonPropertyName("type_capabilities")]
        public JsonElement? TypeCapabilities { get; set; }

        [JsonPropertyName("config")]
        public JsonElement? Config { get; set; }

        [JsonPropertyName("monitor_evidence")]
        public JsonElement? MonitorEvidence { get; set; }

        [JsonPropertyName("platform")]
        public string? Platform { get; set; }

        [JsonPropertyName("os")]
        public string? Os { get; set; }

        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("state")]
        public string? State { get; set; }

        [JsonPropertyName("target")]
        public string? Target { get; set; }

        [JsonPropertyName("user_id")]
        public long? UserId { get; set; }

        [JsonPropertyName("owner_name")]
        public string? OwnerName { get; set; }

        [JsonPropertyName("owner_email")]
        public string? OwnerEmail { get; set; }

        [JsonPropertyName("agent_id")]
        public long? AgentId { get; set; }

        /// <summary>
        /// A missing key leaves 0 here, which cannot be told apart from an explicit zero.
        /// </summary>
        [JsonPropertyName("frequency_seconds")]
        public int FrequencySeconds { get; set; }

        /// <summary>
        /// Timestamps stay as the service's text; nothing here parses them, so any string format
        /// deserializes.
        /// </summary>
        [JsonPropertyName("last_status_change")]
        public string? LastStatusChange { get; set; }

        [JsonPropertyName("last_run_at")]
        public string? LastRunAt { get; set; }

        [JsonPropertyName("next_run_at")]
        public string? NextRunAt { get; set; }

        /// <summary>
        /// Like FrequencySeconds, this defaults to 0 when the key is omitted.
        /// </summary>
        [JsonPropertyName("consecutive_failures")]
        public int ConsecutiveFailures { get; set; }

        [JsonPropertyName("backoff_seconds")]
        public int BackoffSeconds { get; set; }

        [JsonPropertyName("last_error")]
        public string? LastError { get; set; }

        [JsonPropertyName("code")]
        public string? Code { get; set; }

        /// <summary>
        /// Null means the count was not reported, as distinct from zero rules.
        /// </summary>
        [JsonPropertyName("alert_rule_count")]
        public int? AlertRuleCount { get; set; }

        [JsonPropertyName("active_alert_rule_count")]
        public int? ActiveAlertRuleCount { get; set; }

        /// <summary>
        /// Nullable for the same reason: null is unknown, while false is a reported absence.
        /// </summary>
        [JsonPropertyName("has_alert_rule")]
        public bool? HasAlertRule { get; set; }

        [JsonPropertyName("has_active_alert_rule")]
        public bool? HasActiveAlertRule { get; set; }

        [JsonPropertyName("latest_result")]
        public LatestResultDto? LatestResult { get; set; }

        /// <summary>
        /// Both lists start empty, so a monitor whose JSON lacks these keys can be enumerated
        /// without a null check.
        /// </summary>
        [JsonPropertyName("recent_results")]
        public List<LatestResultDto> RecentResults { get; set; } = new List<LatestResultDto>();

        [JsonPropertyName("event_log")]
        public List<MonitorEventLogEntryDto> EventLog { get; set; } = new List<MonitorEventLogEntryDto>();

        [JsonPropertyName("links")]
        public LinksDto? Links { get; set; }
    }

    /// <summary>
    /// The signed-in user as the service reports it.
    /// </summary>
    public sealed class UserDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("role")]
        public string? Role { get; set; }

        /// <summary>
        /// Not nullable, so an omitted key reads as false.
        /// </summary>
        [JsonPropertyName("is_superadmin")]
        public bool IsSuperadmin { get; set; }

        [JsonPropertyName("organisation_name")]
        public string? OrganisationName { get; set; }
    }

    /// <summary>
    /// One check result. Id is nullable so a result without an id stays distinct from id 0.
    /// </summary>
    public sealed class LatestResultDto
    {
        [JsonPropertyName("id")]
        public long? Id { get; set; }

        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("ran_at")]
        public string? RanAt { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }

        [JsonPropertyName("output")]
        public string? Output { get; set; }
    }

    /// <summary>
    /// Declares no members, so each event log entry deserializes as an empty object and its JSON
    /// properties are dropped.
    /// </summary>
    public sealed class MonitorEventLogEntryDto
    {
    }

    /// <summary>
    /// Also has no members, so it maps no JSON properties.
    /// </summary>
    public sealed class AgentTelemetryDto
    {
    }
}
