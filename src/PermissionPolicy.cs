/*
 * Derives permission flags from an optional user and scope, preferring explicit flags in the scope
 * and falling back to role-name checks; both filter flags also require admin.
 */
using System;
using System.Linq;

namespace ZendaTec;

public static class PermissionPolicy
{
    public static string Role(UserDto? user) => (user?.Role ?? "user").Trim().ToLowerInvariant();
    public static bool IsSuper(UserDto? user, ScopeDto? scope) => user?.IsSuperadmin == true || scope?.IsSuperadmin == true || Role(user) is "superadmin" or "super_admin";
    /// <summary>
    /// The direct scope flag wins, then the capabilities flag, even when false; only if both are
    /// null do superadmin status or role names decide.
    /// </summary>
    public static bool Admin(UserDto? user, ScopeDto? scope) => scope?.CanUseAdminScopeControls ?? scope?.Capabilities?.AdminScopeControls ?? (IsSuper(user, scope) || Role(user) is "admin" or "administrator" or "owner" or "org_admin");
    public static bool OwnerFilter(UserDto? user, ScopeDto? scope) => Admin(user, scope) && (scope?.CanUseOwnerScopeFilter ?? scope?.Capabilities?.OwnerScopeFilter ?? true);
    public static bool OrganisationFilter(UserDto? user, ScopeDto? scope) => Admin(user, scope) && (scope?.CanUseOrganisationScopeFilter ?? scope?.Capabilities?.OrganisationScopeFilter ?? true);
    /// <summary>
    /// Needs note or control permission matching the action, plus the action listed
    /// case-insensitively; a null list gives false.
    /// </summary>
    public static bool Action(AlertStateDto? state, string action) => state != null && (action == "note" ? state.CanNote : state.CanControl) && state.AvailableActions?.Any(item => string.Equals(item, action, StringComparison.OrdinalIgnoreCase)) == true;
}
