using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ZendaTec;

public partial class MainWindow
{
    /// <summary>
    /// True when the view shows everyone's items (everything, or one organisation) rather than only
    /// the signed-in user's.
    /// </summary>
    private bool _isOrganisationWideScope = true;
    /// <summary>
    /// "mine", "all" or "org"; only with "org" does _scopeOrganisationId take effect.
    /// </summary>
    private string _scopeViewMode = "all";
    private long? _scopeOrganisationId;
    private List<OrgDto> _scopeFilterOrganisations = new();
    private UserDto? _currentUser;
    private ScopeDto? _currentScope;
    // Owner-filter keys (ScopeView.OwnerKey); null shows every owner.
    private string? _monitorOwnerFilter;
    private string? _agentOwnerFilter;
    // Raised while code refills the scope and owner boxes, so their selection handlers do nothing.
    private bool _updatingScopeControls;

    private void InitialiseScopeControls()
    {
        HomeSummaryCardsPanel.Visibility = Visibility.Visible;
        HomeSummaryToggleButton.Content = L.T("Common_HideSummary");
        DashboardMetricCardsPanel.Visibility = Visibility.Visible;
        DashboardSummaryToggleButton.Content = L.T("Common_HideSummary");
        ActiveAlertsIntroText.Visibility = Visibility.Visible;
        ActiveAlertsScopePanel.Visibility = Visibility.Visible;
        ActiveAlertsHeaderToggleButton.Content = L.T("Common_HideHeader");
        // Starts in the signed-out state: empty texts and zero counts until data arrives.
        ClearScopeSnapshot();
    }

    /// <summary>
    /// A null argument keeps the stored value, so ApplyScopeSnapshot(null, null) renders the stored
    /// snapshot again (after a language change, for example).
    /// </summary>
    private void ApplyScopeSnapshot(UserDto? user, ScopeDto? scope)
    {
        _currentUser = user ?? _currentUser;
        _currentScope = scope ?? _currentScope;
        RenderScopeSnapshot();
    }

    private void ClearScopeSnapshot()
    {
        _currentUser = null;
        _currentScope = null;
        SetScopeView("all", null);
        _monitorOwnerFilter = null;
        _agentOwnerFilter = null;
        RenderScopeSnapshot();
        // Zero counts until the next load supplies real ones.
        UpdateScopeModeUi(0, 0, 0, 0, 0, 0);
    }

    private void RenderScopeSnapshot()
    {
        var user = _currentUser;
        var scope = _currentScope;
        var admin = PermissionPolicy.Admin(user, scope);
        var ownerFilter = PermissionPolicy.OwnerFilter(user, scope);
        // Without organisation filter permission the list is empty, which makes
        // FillScopeViewFilterBox drop an "org" view back to "all".
        _scopeFilterOrganisations = PermissionPolicy.OrganisationFilter(user, scope)
            ? ScopeView.FilterOrganisations(scope)
            : new List<OrgDto>();

        // Filled even when the box is hidden, so a view the user may no longer choose is
        // corrected.
        FillScopeViewFilterBox();
        ScopeViewFilterBox.Visibility = admin ? Visibility.Visible : Visibility.Collapsed;
        MonitorOwnerFilterPanel.Visibility = ownerFilter ? Visibility.Visible : Visibility.Collapsed;
        AgentOwnerFilterPanel.Visibility = ownerFilter ? Visibility.Visible : Visibility.Collapsed;
        OrgAdminWebLinksPanel.Visibility = admin ? Visibility.Visible : Visibility.Collapsed;
        if (!ownerFilter)
        {
            // A hidden filter must not keep hiding rows.
            _monitorOwnerFilter = null;
            _agentOwnerFilter = null;
        }

        // Runs before the signed-out return, so the owner filters are applied in both cases.
        ApplyInventoryScopeFilters();

        // With neither user nor scope, every scope text is blanked and the banner hidden.
        if (user is null && scope is null)
        {
            ScopeBanner.Visibility = Visibility.Collapsed;
            foreach (var text in new[]
            {
                ConnectionUserText, ConnectionEmailText, ConnectionOrgText, ConnectionRoleText, RoleScopeText,
                HeaderAccessText, HeaderAccessDetailText, DashboardUserText, DashboardRoleText, DashboardOrgText,
                DashboardScopeRoleText, DashboardScopeReachText, DashboardScopeOrganisationsText,
                DashboardScopeActionsText, DashboardScopeFooterText
            })
            {
                text.Text = "";
            }

            return;
        }

        var organisationRows = ConnectionOrganisationRow.Build(scope);
        // The user's organisation name wins over the first organisation row.
        var organisation = LocalizationService.Instance.TranslateServerOrLocal(WebLinkHelper.FirstNonEmpty(user?.OrganisationName, organisationRows.FirstOrDefault()?.Name), "Common_NoOrgReturned");
        var userText = L.F("Scope_UserLine", LocalizationService.Instance.TranslateServerOrLocal(WebLinkHelper.FirstNonEmpty(user?.Name, user?.Email), "Common_UnknownUser"));
        var orgText = L.F("Tpl_Organisation", organisation);
        var role = ScopeRoleLabel();
        var roleText = L.F("Runtime_RoleLine", role);
        // Super access is checked before admin, so a super user never sees the admin line.
        var reach = PermissionPolicy.IsSuper(user, scope) ? L.T("Common_SuperAccess")
            : admin ? L.F("Scope_AdminAccessIn", organisation)
            : L.F("Runtime_PersonalAccessIn", organisation);

        ConnectionUserText.Text = userText;
        ConnectionEmailText.Text = L.F("Scope_EmailLine", string.IsNullOrWhiteSpace(user?.Email) ? L.T("Session_EmailNotReturned") : user.Email.Trim());
        ConnectionOrgText.Text = orgText;
        ConnectionRoleText.Text = roleText;
        RoleScopeText.Text = reach;
        ScopeBanner.Visibility = Visibility.Visible;
        HeaderAccessText.Text = role;
        HeaderAccessDetailText.Text = reach;

        DashboardUserText.Text = userText;
        DashboardRoleText.Text = roleText;
        DashboardOrgText.Text = orgText;
        DashboardScopeRoleText.Text = roleText;
        DashboardScopeReachText.Text = L.F("Runtime_ScopeLine", reach);
        DashboardScopeOrganisationsText.Text = L.F("Runtime_OrganisationsLine", organisationRows.Count == 0
            ? L.T("Common_NoOrgReturned")
            : string.Join("; ", organisationRows.Select(row => $"{row.Name} ({row.Relationship})")));
        DashboardScopeActionsText.Text = L.F("Runtime_IncidentControlsLine", L.T(admin ? "Scope_ControlsAll" : "Scope_ControlsOwn"));
        DashboardScopeFooterText.Text = L.T("Runtime_MonitorManagementWeb");
    }

    /// <summary>
    /// Fills the view box (my items, everything, then one entry per organisation) and selects the
    /// current view. A chosen organisation that is no longer offered falls back to everything.
    /// </summary>
    private void FillScopeViewFilterBox()
    {
        // A stored organisation that is no longer in the filter list falls back to everything.
        if (_scopeViewMode == "org" && _scopeFilterOrganisations.All(org => org.Id != _scopeOrganisationId))
        {
            SetScopeView("all", null);
        }

        // The previous flag is restored rather than cleared, so a call made inside another guarded
        // update keeps that guard.
        var wasUpdating = _updatingScopeControls;
        _updatingScopeControls = true;
        try
        {
            // The items are rebuilt only when the options or their texts changed, so a poll does not
            // close an open list.
            var entries = new List<(object Tag, string Text)> { ("mine", L.T("Scope_ViewMine")), ("all", L.T("Scope_ViewAll")) };
            // Organisations are tagged with their long id and the fixed views with a string; the
            // selection handler tells them apart by type.
            entries.AddRange(_scopeFilterOrganisations.Select(org => ((object)org.Id, L.F("Tpl_Organisation", OrganisationName(org)))));
            // Tuples compare their object tags with Equals, so boxed ids match by value and not by
            // reference.
            if (!ScopeViewFilterBox.Items.Cast<ComboBoxItem>().Select(item => (item.Tag, item.Content as string ?? "")).SequenceEqual(entries))
            {
                ScopeViewFilterBox.Items.Clear();
                foreach (var entry in entries)
                {
                    ScopeViewFilterBox.Items.Add(new ComboBoxItem { Content = entry.Text, Tag = entry.Tag });
                }
            }

            ScopeViewFilterBox.SelectedItem = ScopeViewFilterBox.Items.Cast<ComboBoxItem>().FirstOrDefault(item =>
                item.Tag is long id ? _scopeViewMode == "org" && id == _scopeOrganisationId : Equals(item.Tag, _scopeViewMode));
        }
        finally
        {
            _updatingScopeControls = wasUpdating;
        }
    }

    private void SetScopeView(string mode, long? organisationId)
    {
        _scopeViewMode = mode;
        _scopeOrganisationId = organisationId;
        // Only "mine" narrows to the user's own items.
        _isOrganisationWideScope = mode != "mine";
    }

    private async void ScopeViewFilterBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_updatingScopeControls || ScopeViewFilterBox.SelectedItem is not ComboBoxItem item)
        {
            return;
        }

        if (item.Tag is long organisationId)
        {
            SetScopeView("org", organisationId);
        }
        else
        {
            // A tag that is not a string falls back to "all".
            SetScopeView(item.Tag as string ?? "all", null);
        }

        // Incidents that the old view left out are not new.
        ResetSoundBaselines();
        // Without a session there is nothing to reload.
        if (_sessionCts is not null)
        {
            await RefreshOverviewNowAsync();
        }
    }

    /// <summary>
    /// A stale id left over from an earlier "org" view is ignored in the other modes.
    /// </summary>
    private long? SelectedScopeOrganisationId() => _scopeViewMode == "org" ? _scopeOrganisationId : null;

    private bool IsMineOnlyScopeView() => _scopeViewMode == "mine";

    private bool AlertMatchesScope(AlertEventView alert)
        => ScopeView.Matches(IsMineOnlyScopeView(), SelectedScopeOrganisationId(), alert.IsOwnedBySignedInUser,
            alert.Source.Organisation?.Id ?? alert.Source.Monitor?.OrgId);

    private List<MonitorRowView> CurrentMonitorRows()
        => _monitors.Where(row => ScopeView.Matches(IsMineOnlyScopeView(), SelectedScopeOrganisationId(), row.IsOwnedBySignedInUser, row.Source.OrgId)).ToList();

    private IEnumerable<AgentRowView> CurrentAgentRows()
        => _agents.Where(row => ScopeView.Matches(IsMineOnlyScopeView(), SelectedScopeOrganisationId(), row.IsOwnedBySignedInUser, row.Source.OrgId)).ToList();

    /// <summary>
    /// Applies the owner filters to the monitor and agent lists, refills both owner boxes from the
    /// owners present (an owner who is gone falls back to all owners) and sets the status, hint
    /// and empty-state texts; UpdateScopeModeUi sets the scope lines.
    /// </summary>
    private void ApplyInventoryScopeFilters()
    {
        var monitors = ApplyOwnerFilter(_monitors, row => ScopeView.OwnerKey(row.Source.UserId, row.Source.OwnerName, row.Source.OwnerEmail),
            row => row.OwnerText, MonitorOwnerFilterBox, _monitorOwnerFilter);
        // Becomes null when the chosen owner no longer has rows.
        _monitorOwnerFilter = monitors.Key;
        // Shown against the full count, e.g. 3 of 10.
        MonitorsListStatusText.Text = L.F("Tpl_ShowingMonitors", monitors.Shown, _monitors.Count);
        MonitorOwnerFilterHintText.Text = monitors.Key is null ? L.T("Scope_OwnerFilterHint") : L.F("Runtime_ShowingMonitorsForOwner", monitors.Owner);
        ClearMonitorOwnerFilterButton.IsEnabled = monitors.Key is not null;
        MonitorsEmptyPanel.Visibility = monitors.Shown == 0 ? Visibility.Visible : Visibility.Collapsed;
        MonitorsEmptyTitleText.Text = L.T("Dyn_098");
        MonitorsEmptyDetailText.Text = L.T("Scope_MonitorsEmptyDetail");

        var agents = ApplyOwnerFilter(_agents, row => ScopeView.OwnerKey(row.Source.UserId, row.Source.OwnerName, row.Source.OwnerEmail),
            row => row.OwnerText, AgentOwnerFilterBox, _agentOwnerFilter);
        _agentOwnerFilter = agents.Key;
        AgentsListStatusText.Text = L.F("Tpl_ShowingAgents", agents.Shown, _agents.Count);
        AgentOwnerFilterHintText.Text = agents.Key is null ? L.T("Scope_OwnerFilterHint") : L.F("Runtime_ShowingAgentsForOwner", agents.Owner);
        ClearAgentOwnerFilterButton.IsEnabled = agents.Key is not null;
        AgentsEmptyPanel.Visibility = agents.Shown == 0 ? Visibility.Visible : Visibility.Collapsed;
        AgentsEmptyTitleText.Text = L.T("Dyn_099");
        AgentsEmptyDetailText.Text = L.T("Scope_AgentsEmptyDetail");
    }

    /// <summary>
    /// Returns the owner key still selected (null for all owners), its shown name and how many rows
    /// pass the filter.
    /// </summary>
    private (string? Key, string Owner, int Shown) ApplyOwnerFilter<T>(IReadOnlyList<T> rows, Func<T, string> ownerKey, Func<T, string> ownerText,
        ComboBox box, string? selected)
    {
        // One entry per owner key, named from the first row of the group and sorted by that name,
        // ignoring case.
        var owners = rows
            .GroupBy(ownerKey)
            .Select(group => (Key: group.Key, Text: ownerText(group.First())))
            .OrderBy(owner => owner.Text, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        // When no owner has the key, the default tuple has a null Key, so the filter resets to all
        // owners.
        var chosen = owners.FirstOrDefault(owner => owner.Key == selected);
        if (chosen.Key is null)
        {
            selected = null;
        }

        var wasUpdating = _updatingScopeControls;
        _updatingScopeControls = true;
        try
        {
            // The items are rebuilt only when the owners or their texts changed, so a poll does not
            // close an open list.
            var entries = owners.Select(owner => (Key: (string?)owner.Key, owner.Text)).Prepend((null, L.T("Scope_AllOwners"))).ToList();
            if (!box.Items.Cast<ComboBoxItem>().Select(item => (Key: item.Tag as string, Text: item.Content as string ?? "")).SequenceEqual(entries))
            {
                box.Items.Clear();
                foreach (var entry in entries)
                {
                    box.Items.Add(new ComboBoxItem { Content = entry.Text, Tag = entry.Key });
                }
            }

            // First always finds an item: the null "All owners" entry or the owner found above.
            box.SelectedItem = box.Items.Cast<ComboBoxItem>().First(item => Equals(item.Tag, selected));
        }
        finally
        {
            _updatingScopeControls = wasUpdating;
        }

        // The filter is set on the list's default view, which is shared by every control bound to
        // that list; null shows every row.
        CollectionViewSource.GetDefaultView(rows).Filter = selected is null ? null : item => item is T row && ownerKey(row) == selected;
        // E.g. 10 rows with 3 belonging to the chosen owner returns 3; with no owner it returns
        // 10.
        return (selected, chosen.Text ?? "", selected is null ? rows.Count : rows.Count(row => ownerKey(row) == selected));
    }

    private void MonitorOwnerFilterBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_updatingScopeControls || MonitorOwnerFilterBox.SelectedItem is not ComboBoxItem item)
        {
            return;
        }

        // The "All owners" entry has a null tag, which clears the filter.
        _monitorOwnerFilter = item.Tag as string;
        ApplyInventoryScopeFilters();
    }

    private void AgentOwnerFilterBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_updatingScopeControls || AgentOwnerFilterBox.SelectedItem is not ComboBoxItem item)
        {
            return;
        }

        _agentOwnerFilter = item.Tag as string;
        ApplyInventoryScopeFilters();
    }

    private void ClearMonitorOwnerFilterButton_Click(object sender, RoutedEventArgs e)
    {
        _monitorOwnerFilter = null;
        ApplyInventoryScopeFilters();
    }

    private void ClearAgentOwnerFilterButton_Click(object sender, RoutedEventArgs e)
    {
        _agentOwnerFilter = null;
        ApplyInventoryScopeFilters();
    }

    /// <summary>
    /// Sets the scope and access ribbons and the scope texts of every page. In the mine-only view
    /// the detail counts are the user's own; otherwise the whole lists and the active count.
    /// </summary>
    private void UpdateScopeModeUi(int monitorListCount, int myMonitorListCount, int agentListCount, int myAgentListCount, int activeCount, int myAlertListCount)
    {
        var view = ScopeViewName();
        var scopeText = L.F("Tpl_Scope", view);
        var accessText = L.F("Tpl_Access", ScopeRoleLabel());
        foreach (var text in new[]
        {
            OverviewPageScopeRibbonText, AlertsPageScopeRibbonText, MonitorsPageScopeRibbonText, AgentsPageScopeRibbonText,
            DashboardPageScopeRibbonText, OperationsScopeStripText, ActiveEmptyScopeText, MonitorsEmptyScopeText,
            AgentsEmptyScopeText, ActivityEmptyScopeText, DashboardOrgHealthScopeText
        })
        {
            text.Text = scopeText;
        }

        foreach (var text in new[] { OverviewPageAccessRibbonText, MonitorsPageAccessRibbonText, AgentsPageAccessRibbonText, DashboardPageAccessRibbonText })
        {
            text.Text = accessText;
        }

        var mine = IsMineOnlyScopeView();
        var admin = PermissionPolicy.Admin(_currentUser, _currentScope);
        // The mine-only view counts only the user's items; other views count whole lists, and
        // active alerts for alerts.
        var (monitors, agents, alerts) = mine
            ? (myMonitorListCount, myAgentListCount, myAlertListCount)
            : (monitorListCount, agentListCount, activeCount);
        var detail = mine ? L.F("Runtime_ScopeDetailMine", monitors, agents, alerts)
            : SelectedScopeOrganisationId() is not null ? L.F("Runtime_ScopeDetailOrganisation", monitors, agents, alerts, view)
            : admin ? L.F("Runtime_ScopeDetailAllOrganisations", monitors, agents, alerts)
            : L.F("Runtime_ScopeDetailAccount", monitors, agents, alerts);

        HeaderScopeLabelText.Text = L.T("Scope_CurrentView");
        HeaderScopeText.Text = view;
        HeaderScopeDetailText.Text = detail;
        OverviewScopeTitleText.Text = view;
        OverviewScopeDetailText.Text = detail;
        ScopeViewFilterHintText.Text = admin ? L.T("Runtime_ChangeScopeHint") : L.T("Scope_ViewSetByAccess");
        ActiveAlertsIntroText.Text = mine ? L.T("Scope_AlertsIntroMine")
            : SelectedScopeOrganisationId() is not null ? L.F("Scope_AlertsIntroOrganisation", view)
            : L.T("Scope_AlertsIntroAll");

        // The mine/others split says nothing new in the mine-only view.
        DashboardOrgHealthDrilldownPanel.Visibility = mine ? Visibility.Collapsed : Visibility.Visible;
        // Max keeps the others' count from going below zero, e.g. 5 in total with 7 own gives 0.
        DashboardOrgMonitorSplitText.Text = L.F("Scope_MonitorSplit", monitorListCount, myMonitorListCount, Math.Max(0, monitorListCount - myMonitorListCount));
        DashboardOrgAgentSplitText.Text = L.F("Scope_AgentSplit", agentListCount, myAgentListCount, Math.Max(0, agentListCount - myAgentListCount));
        DashboardOrgAlertSplitText.Text = L.F("Scope_AlertSplit", activeCount, myAlertListCount, Math.Max(0, activeCount - myAlertListCount));
    }

    private string ScopeViewName() => _scopeViewMode switch
    {
        "mine" => L.T("Scope_ViewMine"),
        "org" => _scopeFilterOrganisations.FirstOrDefault(org => org.Id == _scopeOrganisationId) is { } org
            ? OrganisationName(org)
            : L.F("Runtime_OrganisationNumber", _scopeOrganisationId ?? 0),
        _ => L.T("Scope_ViewAll")
    };

    private string ScopeRoleLabel() => _currentUser is null && _currentScope is null
        ? L.T("Common_NotAvailable")
        : L.T(ScopeView.RoleKey(_currentUser, _currentScope));

    private static string OrganisationName(OrgDto org)
        => string.IsNullOrWhiteSpace(org.Name) ? L.F("Runtime_OrganisationNumber", org.Id) : org.Name.Trim();

    // Tab order as built in BuildMainArea: Overview 0, Alerts 1, Monitors 2, Agents 3, Activity 4.
    private void RecentActivityCard_Click(object sender, MouseButtonEventArgs e) => MainTabs.SelectedIndex = 4;

    private void ActiveIncidentsCard_Click(object sender, MouseButtonEventArgs e) => MainTabs.SelectedIndex = 1;

    private void MonitorHealthCard_Click(object sender, MouseButtonEventArgs e) => MainTabs.SelectedIndex = 2;

    private void AgentsCard_Click(object sender, MouseButtonEventArgs e) => MainTabs.SelectedIndex = 3;

    private void ViewAlertsTabButton_Click(object sender, RoutedEventArgs e) => MainTabs.SelectedIndex = 1;

    private void ViewMonitorsTabButton_Click(object sender, RoutedEventArgs e) => MainTabs.SelectedIndex = 2;

    private void ViewAgentsTabButton_Click(object sender, RoutedEventArgs e) => MainTabs.SelectedIndex = 3;

    private void HomeSummaryToggleButton_Click(object sender, RoutedEventArgs e)
        => HomeSummaryToggleButton.Content = L.T(TogglePanels(HomeSummaryCardsPanel) ? "Common_HideSummary" : "Common_ShowSummary");

    private void DashboardSummaryToggleButton_Click(object sender, RoutedEventArgs e)
        => DashboardSummaryToggleButton.Content = L.T(TogglePanels(DashboardMetricCardsPanel) ? "Common_HideSummary" : "Common_ShowSummary");

    private void ActiveAlertsHeaderToggleButton_Click(object sender, RoutedEventArgs e)
        => ActiveAlertsHeaderToggleButton.Content = L.T(TogglePanels(ActiveAlertsIntroText, ActiveAlertsScopePanel) ? "Common_HideHeader" : "Common_ShowHeader");

    /// <summary>
    /// Shows the panels when the first is hidden, else hides them; returns whether they now show.
    /// </summary>
    private static bool TogglePanels(params UIElement[] panels)
    {
        // The first panel decides; panels that differ all end up shown or all hidden. At least one
        // panel must be passed.
        var show = panels[0].Visibility != Visibility.Visible;
        foreach (var panel in panels)
        {
            panel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        return show;
    }

    /// <summary>
    /// Opening one sidebar group closes the other two. Events bubbling up from an expander inside a
    /// group are ignored.
    /// </summary>
    private void SidebarExpander_Changed(object sender, RoutedEventArgs e)
    {
        // Only the group that was opened itself counts, not an expander nested in it that raised
        // the event.
        if (sender is not Expander { IsExpanded: true } opened || !ReferenceEquals(e.OriginalSource, opened))
        {
            return;
        }

        foreach (var other in new[] { ConnectionExpander, LanguageExpander, NotificationsExpander })
        {
            if (!ReferenceEquals(other, opened))
            {
                other.IsExpanded = false;
            }
        }
    }
}
