/*
 * Turns a scope's organisations into display rows, each with a name and a relationship label.
 * Entries with a non-positive id are dropped, and for duplicate ids only the first entry is kept.
 * Blank names fall back to a numbered label. Main organisations are listed before child
 * organisations, then rows are sorted by name, and each child is described by the names of its
 * visible parents.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZendaTec;

public sealed class ConnectionOrganisationRow
{
    public string Name { get; init; } = "";
    public string Relationship { get; init; } = "";

    public static List<ConnectionOrganisationRow> Build(ScopeDto? scope)
    {
        var orgs = (scope?.Organisations ?? new List<OrgDto>())
            .Where(o => o.Id > 0)
            .GroupBy(o => o.Id)
            .Select(g => g.First())
            .ToList();
        var names = orgs.ToDictionary(o => o.Id, o =>
            string.IsNullOrWhiteSpace(o.Name) ? L.F("Runtime_OrganisationNumber", o.Id) : o.Name.Trim());

        return orgs
            .OrderBy(o => o.IsChildOrganisation == true ? 1 : 0)
            .ThenBy(o => names[o.Id])
            .Select(o =>
            {
                // Parent ids that point at the organisation itself or at organisations outside the
                // scope are ignored. A child whose parents are all excluded therefore gets the
                // plain child label.
                var parents = (o.VisibleParentIds ?? new List<long>())
                    .Where(id => id != o.Id && names.ContainsKey(id))
                    .Distinct()
                    .Select(id => names[id])
                    .ToList();
                // IsChildOrganisation is tri-state. False means main, true means child, and null
                // means the hierarchy is unavailable.
                var relation = o.IsChildOrganisation == false
                    ? L.T("Connection_MainOrg")
                    : o.IsChildOrganisation == true
                        ? parents.Count > 0
                            ? L.F("Connection_ChildOf", string.Join(", ", parents))
                            : L.T("Connection_ChildOrg")
                        : L.T("Connection_HierarchyUnavailable");
                return new ConnectionOrganisationRow { Name = names[o.Id], Relationship = relation };
            })
            .ToList();
    }
}
