using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZendaTec
{
    /// <summary>
    /// Organisation record as read from JSON; every text field may be null when the key is absent.
    /// </summary>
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
    }

    /// <summary>
    /// Monitor record as read from JSON. Keys missing from the payload leave the initial values
    /// below.
    /// </summary>
    public sealed class MonitorDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        /// <summary>
        /// Defaults to true, so a payload without "enabled" is read as an enabled monitor rather
        /// than a disabled one.
        /// </summary>
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; } = true;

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
        /// Starts as an empty list so an absent key needs no null check. An explicit JSON null
        /// still replaces it with null.
        /// </summary>
        [JsonPropertyName("type_aliases")]
        public List<string> TypeAliases { get; set; } = new List<string>();

        [JsonPropertyName("type_label")]
        public string? TypeLabel { get; set; }

        [JsonPropertyName("monitor_family")]
        public string? MonitorFamily { get; set; }

        /// <summary>
        /// Kept as raw JSON because its shape is not fixed here. It stays null when the key is
        /// absent.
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
        /// Non-nullable, so an absent key reads as 0 and cannot be told apart from a real zero.
        /// </summary>
        [JsonPropertyName("frequency_seconds")]
        public int FrequencySeconds { get; set; }

        /// <summary>
        /// Timestamps are kept as the strings received and are not parsed here.
        /// </summary>
        [JsonPropertyName("last_status_change")]
        public string? LastStatusChange { get; set; }

        [JsonPropertyName("last_run_at")]
        public string? LastRunAt { get; set; }

        [JsonPropertyName("next_run_at")]
        public string? NextRunAt { get; set; }

        [JsonPropertyName("consecutive_failures")]
        public int ConsecutiveFailures { get; set; }

        [JsonPropertyName("backoff_seconds")]
        public int BackoffSeconds { get; set; }

        [JsonPropertyName("last_error")]
        public string? LastError { get; set; }

        [JsonPropertyName("code")]
        public string? Code { get; set; }

        /// <summary>
        /// Nullable, unlike the counts above, so "not reported" stays distinct from zero.
        /// </summary>
        [JsonPropertyName("alert_rule_count")]
        public int? AlertRuleCount { get; set; }

        [JsonPropertyName("active_alert_rule_count")]
        public int? ActiveAlertRuleCount { get; set; }

        [JsonPropertyName("has_alert_rule")]
        public bool? HasAlertRule { get; set; }

        [JsonPropertyName("has_active_alert_rule")]
        public bool? HasActiveAlertRule { get; set; }

        /// <summary>
        /// Single result object, while RecentResults below holds a list of the same type.
        /// </summary>
        [JsonPropertyName("latest_result")]
        public LatestResultDto? LatestResult { get; set; }

        [JsonPropertyName("recent_results")]
        public List<LatestResultDto> RecentResults { get; set; } = new List<LatestResultDto>();

        [JsonPropertyName("event_log")]
        public List<MonitorEventLogEntryDto> EventLog { get; set; } = new List<MonitorEventLogEntryDto>();

        [JsonPropertyName("links")]
        public LinksDto? Links { get; set; }
    }

    /// <summary>
    /// Agent record as read from JSON. The flat network fields repeat those in Network, and each
    /// set may be filled independently.
    /// </summary>
    public sealed class AgentDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("org_id")]
        public long? OrgId { get; set; }

        [JsonPropertyName("organisation_name")]
        public string? OrganisationName { get; set; }

        [JsonPropertyName("user_id")]
        public long? UserId { get; set; }

        [JsonPropertyName("owner_name")]
        public string? OwnerName { get; set; }

        [JsonPropertyName("owner_email")]
        public string? OwnerEmail { get; set; }

        [JsonPropertyName("agent_token_id")]
        public long? AgentTokenId { get; set; }

        [JsonPropertyName("hostname")]
        public string? Hostname { get; set; }

        [JsonPropertyName("os")]
        public string? Os { get; set; }

        [JsonPropertyName("arch")]
        public string? Arch { get; set; }

        [JsonPropertyName("version")]
        public string? Version { get; set; }

        /// <summary>
        /// Several address fields are read separately and none is derived from another here.
        /// </summary>
        [JsonPropertyName("ip_address")]
        public string? IpAddress { get; set; }

        [JsonPropertyName("last_ip")]
        public string? LastIp { get; set; }

        [JsonPropertyName("remote_ip")]
        public string? RemoteIp { get; set; }

        [JsonPropertyName("public_ip")]
        public string? PublicIp { get; set; }

        [JsonPropertyName("client_ip")]
        public string? ClientIp { get; set; }

        [JsonPropertyName("private_ip")]
        public string? PrivateIp { get; set; }

        [JsonPropertyName("primary_ipv4")]
        public string? PrimaryIpv4 { get; set; }

        [JsonPropertyName("seen_from_internet")]
        public string? SeenFromInternet { get; set; }

        [JsonPropertyName("first_ip")]
        public string? FirstIp { get; set; }

        [JsonPropertyName("first_cidr")]
        public string? FirstCidr { get; set; }

        [JsonPropertyName("first_gateway")]
        public string? FirstGateway { get; set; }

        [JsonPropertyName("first_interface")]
        public string? FirstInterface { get; set; }

        [JsonPropertyName("first_mac_address")]
        public string? FirstMacAddress { get; set; }

        [JsonPropertyName("interface_count")]
        public int? InterfaceCount { get; set; }

        [JsonPropertyName("network_observed_at")]
        public string? NetworkObservedAt { get; set; }

        [JsonPropertyName("network")]
        public AgentNetworkDto? Network { get; set; }

        [JsonPropertyName("last_seen_at")]
        public string? LastSeenAt { get; set; }

        [JsonPropertyName("created_at")]
        public string? CreatedAt { get; set; }

        [JsonPropertyName("state")]
        public string? State { get; set; }

        /// <summary>
        /// Nullable, so an agent with no reported sighting stays null instead of 0.
        /// </summary>
        [JsonPropertyName("seconds_since_seen")]
        public int? SecondsSinceSeen { get; set; }

        /// <summary>
        /// These counts read as 0 when their keys are absent.
        /// </summary>
        [JsonPropertyName("monitor_count")]
        public int MonitorCount { get; set; }

        [JsonPropertyName("critical_monitor_count")]
        public int CriticalMonitorCount { get; set; }

        [JsonPropertyName("warning_monitor_count")]
        public int WarningMonitorCount { get; set; }

        [JsonPropertyName("links")]
        public LinksDto? Links { get; set; }
    }

    /// <summary>
    /// Nested network block of an agent, holding the same fields as the flat ones on AgentDto.
    /// </summary>
    public sealed class AgentNetworkDto
    {
        [JsonPropertyName("primary_ipv4")]
        public string? PrimaryIpv4 { get; set; }

        [JsonPropertyName("seen_from_internet")]
        public string? SeenFromInternet { get; set; }

        [JsonPropertyName("first_ip")]
        public string? FirstIp { get; set; }

        [JsonPropertyName("first_cidr")]
        public string? FirstCidr { get; set; }

        [JsonPropertyName("first_gateway")]
        public string? FirstGateway { get; set; }

        [JsonPropertyName("first_interface")]
        public string? FirstInterface { get; set; }

        [JsonPropertyName("first_mac_address")]
        public string? FirstMacAddress { get; set; }

        [JsonPropertyName("interface_count")]
        public int? InterfaceCount { get; set; }

        [JsonPropertyName("observed_at")]
        public string? ObservedAt { get; set; }
    }

    /// <summary>
    /// Either path or full URL may be present. WebLinkHelper.BuildUrl accepts either one as its
    /// candidate.
    /// </summary>
    public sealed class LinksDto
    {
        [JsonPropertyName("web_path")]
        public string? WebPath { get; set; }

        [JsonPropertyName("web_url")]
        public string? WebUrl { get; set; }
    }

    /// <summary>
    /// Alert rule record; only id, name and level are read.
    /// </summary>
    public sealed class RuleDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("level")]
        public string? Level { get; set; }
    }
}
