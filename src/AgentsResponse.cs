/*
 * Data-transfer types that System.Text.Json fills from snake_case JSON, with each property bound
 * to its field by JsonPropertyName. An agent record holds flat network fields, a nested network
 * object, links, telemetry entries, raw interface maps and attached monitors. A nullable property
 * stays null when its field is absent or null. A non-nullable int, long or bool keeps 0 or false
 * when its field is absent, but a JSON null for it makes deserialization throw.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZendaTec;

public sealed class AgentDto
{
    /// <summary>
    /// Non-nullable, so an agent object without an id deserializes with Id 0 rather than failing.
    /// </summary>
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

    /// <summary>
    /// Typed as a string, so the JSON value must be a string or null; a number or boolean here
    /// fails deserialization under default options.
    /// </summary>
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

    /// <summary>
    /// Timestamps such as this, LastSeenAt and CreatedAt are kept as raw strings; nothing here
    /// parses or validates their format.
    /// </summary>
    [JsonPropertyName("network_observed_at")]
    public string? NetworkObservedAt { get; set; }

    /// <summary>
    /// Carries the same network values as the flat fields above, except that its timestamp is named
    /// observed_at; both copies may arrive and nothing here reconciles them.
    /// </summary>
    [JsonPropertyName("network")]
    public AgentNetworkDto? Network { get; set; }

    [JsonPropertyName("last_seen_at")]
    public string? LastSeenAt { get; set; }

    [JsonPropertyName("created_at")]
    public string? CreatedAt { get; set; }

    [JsonPropertyName("state")]
    public string? State { get; set; }

    [JsonPropertyName("seconds_since_seen")]
    public int? SecondsSinceSeen { get; set; }

    /// <summary>
    /// These three counts are non-nullable, so an absent field reads as 0 and cannot be told apart
    /// from a real zero.
    /// </summary>
    [JsonPropertyName("monitor_count")]
    public int MonitorCount { get; set; }

    [JsonPropertyName("critical_monitor_count")]
    public int CriticalMonitorCount { get; set; }

    [JsonPropertyName("warning_monitor_count")]
    public int WarningMonitorCount { get; set; }

    /// <summary>
    /// Plain flags that default to false when absent; nothing in these types trims or checks the
    /// Telemetry or AttachedMonitors lists against them.
    /// </summary>
    [JsonPropertyName("telemetry_truncated")]
    public bool TelemetryTruncated { get; set; }

    [JsonPropertyName("attached_monitors_truncated")]
    public bool AttachedMonitorsTruncated { get; set; }

    [JsonPropertyName("token_revoked")]
    public bool TokenRevoked { get; set; }

    [JsonPropertyName("latest_version")]
    public string? LatestVersion { get; set; }

    [JsonPropertyName("links")]
    public LinksDto? Links { get; set; }

    [JsonPropertyName("telemetry")]
    public List<AgentTelemetryDto>? Telemetry { get; set; }

    /// <summary>
    /// Each interface arrives as a free-form object whose values must all be strings or null; a
    /// nested object or number inside one entry fails the whole deserialization.
    /// </summary>
    [JsonPropertyName("interfaces")]
    public List<Dictionary<string, string?>>? Interfaces { get; set; }

    [JsonPropertyName("attached_monitors")]
    public List<MonitorDto>? AttachedMonitors { get; set; }
}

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
/// Both link forms are optional strings; WebUrl may hold a full address and WebPath a relative one,
/// and either may be null.
/// </summary>
public sealed class LinksDto
{
    [JsonPropertyName("web_path")]
    public string? WebPath { get; set; }

    [JsonPropertyName("web_url")]
    public string? WebUrl { get; set; }
}

/// <summary>
/// Minimal rule reference; Level is free text, not an enum, so any string the service sends is
/// accepted.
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
