namespace ZendaTec;

/// <summary>
/// The window's scope and owner-filter rules, kept free of WPF so tests can reach them.
/// </summary>
public static class ScopeView
{
    /// <summary>
    /// Mine-only keeps the signed-in user's items; a chosen organisation keeps that
    /// organisation's items (an item without an organisation never matches); otherwise every item.
    /// </summary>
    public static bool Matches(bool mineOnly, long? organisationId, bool ownedBySignedInUser, long? itemOrganisationId)
        => mineOnly ? ownedBySignedInUser : organisationId is null || itemOrganisationId == organisationId;

    /// <summary>
    /// The owner's user id, else the lower-case email, else the trimmed name (blank when none is
    /// known), so one person keeps one owner-filter entry whatever the language shows.
    /// </summary>
    public static string OwnerKey(long? userId, string? name, string? email)
        => userId is long id ? $"id:{id}"
            : !string.IsNullOrWhiteSpace(email) ? "email:" + email.Trim().ToLowerInvariant()
            : "name:" + (name?.Trim() ?? "");

    /// <summary>
    /// The organisations the scope view filter offers: positive ids, the first entry of each id,
    /// ordered by name. None when the scope gives none.
    /// </summary>
    public static List<OrgDto> FilterOrganisations(ScopeDto? scope)
        => (scope?.Organisations ?? new List<OrgDto>())
            .Where(org => org.Id > 0)
            .GroupBy(org => org.Id)
            .Select(group => group.First())
            .OrderBy(org => org.Name?.Trim() ?? "", StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(org => org.Id)
            .ToList();

    /// <summary>
    /// The resource key of the role's label: superadmin, organisation admin, organisation owner or
    /// plain user, in the roles PermissionPolicy knows.
    /// </summary>
    public static string RoleKey(UserDto? user, ScopeDto? scope)
        => PermissionPolicy.IsSuper(user, scope) ? "Common_Superadmin"
            : PermissionPolicy.Role(user) switch
            {
                "admin" or "administrator" or "org_admin" => "Common_OrganisationAdmin",
                "owner" => "Common_OrganisationOwner",
                _ => "Common_User"
            };
}
