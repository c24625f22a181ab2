/*
 * Drives the alert detail pane, the monitor detail panel and the two filtered lists. A selection
 * leads to LoadDetailForSelectedAsync, which fetches the incident and hands it to ShowAlertDetail;
 * that method fills the cards from AlertDetailText and enables the actions that PermissionPolicy
 * allows. The action buttons go through RunAlertActionAsync, which sends the action, shows the
 * outcome and then refreshes through RefreshOverviewNowAsync. Async answers are checked against a
 * request counter and against the _sessionCts captured at their start, and stale ones are dropped.
 * InitialiseDetailControls must run first, because it installs the view filters and fills the
 * option boxes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZendaTec;

/// <summary>
/// The alert detail and its actions, the monitor detail panel, the alert and activity filters and
/// the tray notice click. The texts and rules live in AlertDetailText.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Accent colours for the action status card: in progress, accepted and failed.
    /// </summary>
    private const string ProgressColour = "#0D6EFD";
    private const string SuccessColour = "#198754";
    private const string FailureColour = "#DC3545";

    /// <summary>
    /// Value becomes the item Tag that the filters read, and Key is the label key. The order is the
    /// item order in the box.
    /// </summary>
    private static readonly (string Value, string Key)[] AlertFilterOptions =
        [("all", "Detail_FilterAll"), ("critical", "Model_StatusCritical"), ("warning", "Model_StatusWarning"), ("mine", "Detail_FilterMine")];

    private static readonly (string Value, string Key)[] ActivityFilterOptions =
        [("all", "Detail_FilterAll"), ("trigger", "Detail_FilterTriggers"), ("recovery", "Detail_FilterRecoveries"), ("action", "Detail_FilterTeamActions")];

    /// <summary>
    /// A null window means no time limit.
    /// </summary>
    private static readonly (TimeSpan? Window, string Key)[] HistoryFilterOptions =
        [(null, "Detail_HistoryAll"), (TimeSpan.FromHours(1), "Detail_HistoryHour"), (TimeSpan.FromHours(24), "Common_Last24Hours"), (TimeSpan.FromDays(7), "Detail_HistoryWeek")];

    /// <summary>
    /// Index 1, which is 30 minutes, is the initial selection and the fallback in
    /// SelectedSnoozeMinutes.
    /// </summary>
    private static readonly int[] SnoozeMinuteOptions = [15, 30, 60, 120, 240];

    /// <summary>
    /// Each counter is bumped for every new request, and an answer is shown only if its counter
    /// still matches.
    /// </summary>
    private int _detailRequestId;
    private int _monitorDetailRequestId;
    // The newly selected incident whose detail is loading, 0 when none.
    private long _loadingIncidentId;

    /// <summary>
    /// The detail last fetched for the selected incident, so the copied summary has its note and
    /// target.
    /// </summary>
    private AlertEventView? _shownDetail;

    /// <summary>
    /// LabelDetailOptions runs first, so the items exist before the indexes are set below.
    /// </summary>
    private void InitialiseDetailControls()
    {
        LabelDetailOptions();
        // The box's tag is read at every Refresh, so changing a box and refreshing the view is
        // enough to re-filter. With no selection, the filter falls back to "all".
        CollectionViewSource.GetDefaultView(_activeAlerts).Filter = item => item is AlertEventView alert
            && AlertMatchesScope(alert)
            && AlertDetailText.MatchesAlertFilter(alert, SelectedTag(ActiveAlertFilterBox) as string ?? "all");
        // DateTimeOffset.Now is taken at each evaluation, so a refresh also drops events that have
        // aged out of the window.
        CollectionViewSource.GetDefaultView(_feed).Filter = item => item is AlertEventView feedEvent
            && AlertMatchesScope(feedEvent)
            && AlertDetailText.MatchesActivityFilter(feedEvent, SelectedTag(ActivityFilterBox) as string ?? "all",
                SelectedTag(EventHistoryFilterBox) as TimeSpan?, DateTimeOffset.Now);
        // Selects 30 minutes.
        SnoozeMinutesBox.SelectedIndex = 1;
        ActiveAlertFilterBox.SelectedIndex = 0;
        ActivityFilterBox.SelectedIndex = 0;
        EventHistoryFilterBox.SelectedIndex = 0;
        MonitorDetailPanel.Visibility = Visibility.Collapsed;
        // Starts with the hint card and no detail shown.
        ShowDetailHint();
    }

    /// <summary>
    /// Refreshes both filtered views and their status and empty-state texts. A language change
    /// calls this too, so it also relabels the option boxes.
    /// </summary>
    private void ApplyAlertAndActivityFilters()
    {
        LabelDetailOptions();
        var alertView = CollectionViewSource.GetDefaultView(_activeAlerts);
        alertView.Refresh();
        // For example, 10 alerts in scope with 3 critical under the critical filter give the
        // subset text with 3 and 10.
        var alertsShown = alertView.Cast<object>().Count();
        var alertsTotal = _activeAlerts.Count(AlertMatchesScope);
        var mine = IsMineOnlyScopeView();
        ActiveFilterStatusText.Text = alertsShown == alertsTotal
            ? L.F(mine ? "Runtime_ShowingAllMyActive" : "Runtime_ShowingAllActive", alertsTotal)
            : L.F(mine ? "Runtime_ShowingMyActiveSubset" : "Runtime_ShowingActiveSubset", alertsShown, alertsTotal);
        ActiveEmptyPanel.Visibility = alertsShown == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Tells "nothing is active" apart from "the filter hides everything".
        ActiveEmptyTitleText.Text = L.T(alertsTotal == 0 ? "Detail_NoActiveAlerts" : "Detail_NoAlertsMatchFilter");
        ActiveEmptyDetailText.Text = L.T(alertsTotal == 0 ? "Runtime_NoActiveIncidentsDetail" : "Detail_TryAnotherFilter");
        // Refilling the list drops its selection; the selected incident's new row takes it back.
        if (ActiveAlertsList.SelectedItem is null && _selectedEvent is { } selected
            && _activeAlerts.FirstOrDefault(alert => alert.IncidentId == selected.IncidentId) is { } row)
        {
            ActiveAlertsList.SelectedItem = row;
        }

        // The feed follows the same pattern, with the mine-scope wording taken from the same flag.
        var feedView = CollectionViewSource.GetDefaultView(_feed);
        feedView.Refresh();
        var eventsShown = feedView.Cast<object>().Count();
        var eventsTotal = _feed.Count(AlertMatchesScope);
        ActivityFilterStatusText.Text = eventsShown == eventsTotal
            ? L.F(mine ? "Runtime_ShowingAllMyActivity" : "Runtime_ShowingAllActivity", eventsTotal)
            : L.F(mine ? "Runtime_ShowingMyActivitySubset" : "Runtime_ShowingActivitySubset", eventsShown, eventsTotal);
        ActivityEmptyPanel.Visibility = eventsShown == 0 ? Visibility.Visible : Visibility.Collapsed;
        ActivityEmptyTitleText.Text = L.T("Runtime_NoActivityInView");
        ActivityEmptyDetailText.Text = L.T(eventsTotal == 0 ? "Runtime_NoActivityDetail" : "Detail_TryAnotherFilter");
    }

    /// <summary>
    /// A selection becomes the selected alert; null reloads the selected alert, or shows the hint
    /// card when there is none. An answer is dropped when another load or session has started.
    /// </summary>
    private async Task LoadDetailForSelectedAsync(AlertEventView? selection)
    {
        // A null selection means a reload of the current alert, and so is never a new incident.
        var newIncident = selection is not null && selection.IncidentId != _selectedEvent?.IncidentId;
        if (selection is not null)
        {
            _selectedEvent = selection;
        }

        // A reload while the newly selected alert loads would drop that answer, and its status.
        if (!newIncident && _selectedEvent is not null && _selectedEvent.IncidentId == _loadingIncidentId)
        {
            return;
        }

        // Bumped before the hint check, so even the hint path makes older in-flight loads stale.
        var request = ++_detailRequestId;
        var sessionAtStart = _sessionCts;
        if (_selectedEvent is not { } selected)
        {
            ShowDetailHint();
            return;
        }

        // The previous alert's note, detail and status are cleared at once, so none of them shows
        // under the new selection.
        if (newIncident)
        {
            _loadingIncidentId = selected.IncidentId;
            _shownDetail = null;
            NoteBox.Text = "";
            // The previous alert's actions must not act on this one before the policy has judged it.
            AckButton.IsEnabled = SnoozeButton.IsEnabled = SnoozeMinutesBox.IsEnabled = CloseButton.IsEnabled = false;
            ShowActionStatus(L.T("Action_LoadingLive"), ProgressColour);
        }

        // Only a cancellation of the captured session is dropped silently. Other cancellations,
        // such as the client's 30-second timeout, reach the general handler and show as a failure.
        try
        {
            var detail = new AlertEventView(await _api.AlertAsync(selected.IncidentId, sessionAtStart?.Token ?? CancellationToken.None), _signedInUserId);
            // Drops the answer when a newer load began or the session changed while it was
            // awaited.
            if (request != _detailRequestId || !ReferenceEquals(sessionAtStart, _sessionCts))
            {
                return;
            }

            ShowAlertDetail(detail);
            // Only a new incident clears the loading status, so a reload keeps any action outcome
            // on screen.
            if (newIncident)
            {
                ShowActionStatus(null, ProgressColour);
            }
        }
        catch (OperationCanceledException) when (sessionAtStart?.IsCancellationRequested == true)
        {
        }
        catch (Exception ex)
        {
            // A stale failure is ignored for the same reasons as a stale answer.
            if (request != _detailRequestId || !ReferenceEquals(sessionAtStart, _sessionCts))
            {
                return;
            }

            // The cards are hidden, but the title and subtitle still show the list row so the user
            // sees which alert failed.
            _shownDetail = null;
            ShowDetailCards(false);
            SelectAlertHintCard.Visibility = Visibility.Collapsed;
            DetailTitle.Text = selected.Summary;
            DetailSubtitle.Text = AlertDetailText.Subtitle(selected);
            ShowActionStatus(L.F("Runtime_LiveStateLoadFailed", ex.Message), FailureColour);
            Log("Alert detail failed: " + ex.Message);
        }
        finally
        {
            // Only the latest request clears the loading marker, so an older request finishing
            // cannot unblock reloads early.
            if (request == _detailRequestId)
            {
                _loadingIncidentId = 0;
            }
        }
    }

    private void ShowAlertDetail(AlertEventView detail)
    {
        var source = detail.Source;
        // Stored so the copied summary can use the fetched note and target.
        _shownDetail = detail;
        SelectAlertHintCard.Visibility = Visibility.Collapsed;
        ShowDetailCards(true);
        SelectedAlertMonitorTypeIcon.TypeName = WebLinkHelper.FirstNonEmpty(source.Monitor?.CanonicalType, source.Monitor?.Type);
        DetailTitle.Text = detail.Summary;
        DetailSubtitle.Text = AlertDetailText.Subtitle(detail);

        // The accent and the icon follow the severity and the open, closed, acknowledged and
        // snoozed state of the fetched detail.
        SelectedAlertBriefAccent.Background = BrushFromHex(detail.SeverityColour);
        AlertBriefIconImage.Kind = AlertDetailText.IconKind(detail);
        CurrentAlertStatusText.Text = AlertDetailText.CurrentStatus(detail);
        StateSummaryText.Text = AlertDetailText.StateSummary(detail);
        // Chips returns six entries in a fixed order, and the indexes here must match it.
        var chips = AlertDetailText.Chips(detail);
        IncidentBriefChipText.Text = chips[0];
        MonitorBriefChipText.Text = chips[1];
        OwnerBriefChipText.Text = chips[2];
        AckBriefChipText.Text = chips[3];
        SnoozeBriefChipText.Text = chips[4];
        PermissionBriefChipText.Text = chips[5];
        SelectedAlertTimingText.Text = AlertDetailText.Timing(detail);

        var note = source.LatestNote;
        // The latest team action card is hidden when the note is missing or blank.
        LatestTeamActionCard.Visibility = string.IsNullOrWhiteSpace(note?.Note) ? Visibility.Collapsed : Visibility.Visible;
        LatestTeamActionTitleText.Text = note is null ? "" : L.F("Model_TeamNoteBy", note.ActorDisplay);
        LatestTeamActionMetaText.Text = TimeDisplay.FormatTimestamp(note?.CreatedAt, "");
        LatestTeamActionNoteText.Text = note?.Note?.Trim() ?? "";

        DetailBox.Text = AlertDetailText.Technical(detail, _webAppBaseUrl);
        MonitorEvidenceBox.Text = AlertDetailText.Evidence(source.Monitor);
        CheckOutputBox.Text = AlertDetailText.CheckOutput(source);

        // Runs after ShowDetailCards(true) enabled everything, so each button ends up enabled only
        // when the policy allows it.
        AckButton.IsEnabled = PermissionPolicy.Action(source.State, "acknowledge");
        SnoozeButton.IsEnabled = SnoozeMinutesBox.IsEnabled = PermissionPolicy.Action(source.State, "snooze");
        CloseButton.IsEnabled = PermissionPolicy.Action(source.State, "close");
        CopySummaryButton.IsEnabled = true;
        NoteBox.IsEnabled = PermissionPolicy.Action(source.State, "note");
        // Needs both the note permission and some text in the box.
        NoteButton.IsEnabled = NoteBox.IsEnabled && !string.IsNullOrWhiteSpace(NoteBox.Text);
        NoteHelpText.Text = L.T(NoteBox.IsEnabled ? "Detail_NoteHelp" : "Detail_NoteNotAllowed");
    }

    /// <summary>
    /// Clears the stored detail so that copying falls back to the selected row.
    /// </summary>
    private void ShowDetailHint()
    {
        _shownDetail = null;
        ShowDetailCards(false);
        SelectAlertHintCard.Visibility = Visibility.Visible;
        SelectedAlertMonitorTypeIcon.TypeName = null;
        DetailTitle.Text = "";
        DetailSubtitle.Text = "";
        ShowActionStatus(null, ProgressColour);
    }

    /// <summary>
    /// Shows or hides everything in the detail stack below the title panel and hint card (the
    /// brief, status, timing, team action, note and button rows, and the expanders), and sets the
    /// action buttons.
    /// </summary>
    private void ShowDetailCards(bool visible)
    {
        // Casts the hint card's parent to Panel and toggles every sibling except the title panel
        // and the hint card.
        foreach (UIElement child in ((Panel)SelectAlertHintCard.Parent).Children)
        {
            if (child != SelectedAlertTitlePanel && child != SelectAlertHintCard)
            {
                child.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // Enabling everything here is narrowed by permission in ShowAlertDetail, which must run
        // afterwards.
        AckButton.IsEnabled = SnoozeButton.IsEnabled = SnoozeMinutesBox.IsEnabled = CloseButton.IsEnabled = visible;
        NoteBox.IsEnabled = NoteButton.IsEnabled = CopySummaryButton.IsEnabled = visible;
        // The status card stays visible only while it has text.
        ActionStatusCard.Visibility = string.IsNullOrEmpty(ActionStatusText.Text) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Null text hides the action status card.
    /// </summary>
    private void ShowActionStatus(string? text, string colour)
    {
        // Null becomes an empty string, and it also hides the card.
        ActionStatusText.Text = text ?? "";
        ActionStatusAccent.Background = BrushFromHex(colour);
        ActionStatusCard.Visibility = text is null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Serves ActiveAlertsList and FeedList. A feed event selects its incident (the active row when
    /// there is one) and shows the Alerts tab. A cleared selection changes nothing.
    /// </summary>
    private async void FeedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A feed click is forwarded to the incident rather than loading the event itself.
        if (sender == FeedList)
        {
            if (FeedList.SelectedItem is AlertEventView feedEvent)
            {
                // Cleared, so that a click on the same event opens it again.
                FeedList.SelectedItem = null;
                // Runs after the selection is cleared, so the feed keeps no selection.
                await SelectIncidentAsync(feedEvent);
            }

            return;
        }

        // A cleared selection in the active list is ignored.
        if (ActiveAlertsList.SelectedItem is not AlertEventView row)
        {
            return;
        }

        // The same incident reselected (a rebuilt row, or SelectIncidentAsync) needs no new load.
        if (row.IncidentId == _selectedEvent?.IncidentId)
        {
            // Keeps the newer row object so that later actions and the copied summary use it.
            _selectedEvent = row;
            return;
        }

        await LoadDetailForSelectedAsync(row);
    }

    private async Task SelectIncidentAsync(AlertEventView item)
    {
        // Matches the active row by incident id, and an id of 0 skips the lookup.
        var row = item.IncidentId > 0 ? _activeAlerts.FirstOrDefault(alert => alert.IncidentId == item.IncidentId) : null;
        // Index 1 is the Alerts tab.
        MainTabs.SelectedIndex = 1;
        // Started before setting the list selection. The load sets _selectedEvent before its first
        // await, so the SelectionChanged raised by the next line sees the same incident and starts
        // no second load.
        var load = LoadDetailForSelectedAsync(row ?? item);
        // A null row clears the list selection when the incident is not active.
        ActiveAlertsList.SelectedItem = row;
        if (row is not null)
        {
            ActiveAlertsList.ScrollIntoView(row);
        }

        await load;
    }

    /// <summary>
    /// Also re-checks the permission of the stored detail, so text typed with no detail loaded or
    /// without the note permission never enables the button.
    /// </summary>
    private void NoteBox_TextChanged(object sender, TextChangedEventArgs e)
        => NoteButton.IsEnabled = _shownDetail is not null && PermissionPolicy.Action(_shownDetail.Source.State, "note") && !string.IsNullOrWhiteSpace(NoteBox.Text);

    private async void NoteButton_Click(object sender, RoutedEventArgs e)
    {
        // Trimmed, so a note of only spaces counts as empty.
        var note = NoteBox.Text.Trim();
        if (note.Length == 0)
        {
            NoteHelpText.Text = L.T("Action_TypeNoteFirst");
            return;
        }

        // The box is cleared only when the service accepted the note, so a refused note can be
        // sent again.
        if (await RunAlertActionAsync(L.T("Action_SavingSharedNote"), (id, ct) => _api.NoteAsync(id, note, ct), L.T("Action_SharedNoteAdded")))
        {
            NoteBox.Text = "";
        }
    }

    private async void AckButton_Click(object sender, RoutedEventArgs e)
    {
        // A modal dialog, and the acknowledgement is sent only when it returns true, with its
        // Message as the note.
        var dialog = new AcknowledgementWindow(this);
        if (dialog.ShowDialog() == true)
        {
            await RunAlertActionAsync(L.F("Action_SendingRequest", _selectedEvent?.IncidentId), (id, ct) => _api.AcknowledgeAsync(id, dialog.Message, ct), L.T("Action_Acknowledged"));
        }
    }

    /// <summary>
    /// Falls back to 30 minutes when nothing is selected.
    /// </summary>
    private int SelectedSnoozeMinutes => SelectedTag(SnoozeMinutesBox) as int? ?? SnoozeMinuteOptions[1];

    /// <summary>
    /// Keeps the button text in step with the chosen minutes.
    /// </summary>
    private void SnoozeMinutesBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        => SnoozeButton.Content = L.F("Runtime_SnoozeForMinutes", SelectedSnoozeMinutes);

    private async void SnoozeButton_Click(object sender, RoutedEventArgs e)
    {
        // Read before the await, so the minutes sent are those shown when the button was clicked.
        var minutes = SelectedSnoozeMinutes;
        await RunAlertActionAsync(L.F("Action_SendingSnooze", minutes), (id, ct) => _api.SnoozeAsync(id, minutes, ct), L.T("Action_Snoozed"));
    }

    /// <summary>
    /// Passes the API method directly, since it already takes the incident id and the token.
    /// </summary>
    private async void CloseButton_Click(object sender, RoutedEventArgs e)
        => await RunAlertActionAsync(L.F("Action_SendingRequest", _selectedEvent?.IncidentId), _api.CloseAsync, L.T("Action_Closed"));

    /// <summary>
    /// Sends one action for the selected incident, shows progress and then the outcome (a refused
    /// action shows the service's message), and reloads the lists and the detail. True when the
    /// service accepted it.
    /// </summary>
    private async Task<bool> RunAlertActionAsync(string progress, Func<long, CancellationToken, Task<ApiResultDto>> send, string done)
    {
        // With nothing selected, nothing is sent and false is returned.
        if (_selectedEvent is not { } selected)
        {
            return false;
        }

        ShowActionStatus(progress, ProgressColour);
        bool ok;
        string outcome;
        try
        {
            // Uses the session token, so ending the session cancels the call.
            var result = await send(selected.IncidentId, _sessionCts?.Token ?? CancellationToken.None);
            ok = result.Ok;
            // A refusal without a message shows the unknown-error text.
            outcome = ok ? done : L.F("Action_Failed", L.D(WebLinkHelper.FirstNonEmpty(result.Message, L.T("Common_UnknownError"))));
        }
        catch (OperationCanceledException) when (_sessionCts?.IsCancellationRequested != false)
        {
            // Reached when the session was cancelled or there is none; no status is shown and
            // false is returned.
            return false;
        }
        catch (Exception ex)
        {
            ok = false;
            // Network and parsing errors are shown as a failure and logged.
            outcome = L.F("Action_Failed", ex.Message);
            Log("Alert action failed: " + ex.Message);
        }

        // Another alert selected meanwhile keeps its own status.
        if (_selectedEvent?.IncidentId == selected.IncidentId)
        {
            // The outcome is shown only if the same incident is still selected.
            ShowActionStatus(outcome, ok ? SuccessColour : FailureColour);
        }

        // Runs after both success and failure, so the lists show the service's current state
        // either way.
        await RefreshOverviewNowAsync();
        return ok;
    }

    private void CopySummaryButton_Click(object sender, RoutedEventArgs e)
    {
        // The fetched detail is used only when it belongs to the current selection; otherwise the
        // list row is copied, which may lack the note and the target.
        var alert = _shownDetail is not null && _shownDetail.IncidentId == _selectedEvent?.IncidentId ? _shownDetail : _selectedEvent;
        if (alert is null)
        {
            ShowActionStatus(L.T("Action_SelectAlertFirstCopy"), FailureColour);
            return;
        }

        try
        {
            // Clipboard.SetText can throw when the clipboard cannot be opened, and that case is
            // reported in the status card.
            Clipboard.SetText(AlertDetailText.CopiedSummary(alert));
            ShowActionStatus(L.T("Action_AlertSummaryCopied"), SuccessColour);
        }
        catch (Exception ex)
        {
            ShowActionStatus(L.F("Action_CopyFailedStatus", ex.Message), FailureColour);
        }
    }

    /// <summary>
    /// All three filter boxes share one handler, which recounts both lists.
    /// </summary>
    private void ActiveAlertFilterBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ApplyAlertAndActivityFilters();

    private void ActivityFilterBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ApplyAlertAndActivityFilters();

    private void EventHistoryFilterBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ApplyAlertAndActivityFilters();

    /// <summary>
    /// Fetches the selected monitor and shows it in the detail panel. Ignored while a rebuild
    /// restores the selection; a cleared selection leaves the panel as it is; an answer that comes
    /// after another selection, a close or a new session is dropped.
    /// </summary>
    private async void MonitorsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A cleared selection leaves the panel as it is, and so does a selection restored during a
        // rebuild.
        if (_preservingMonitorDetailSelection || MonitorsList.SelectedItem is not MonitorRowView row)
        {
            return;
        }

        // The counter and the session are captured before the await, and the answer is checked
        // against both afterwards.
        var request = ++_monitorDetailRequestId;
        var sessionAtStart = _sessionCts;
        // The panel opens at once with a loading text, which the answer or the error then
        // replaces.
        MonitorDetailPanel.Visibility = Visibility.Visible;
        MonitorDetailTitleText.Text = L.F("Runtime_MonitorLoadingTitle", row.Name);
        MonitorDetailText.Text = L.T("Monitor_LoadingDetails");
        try
        {
            var monitor = await _api.MonitorAsync(row.Source.Id, sessionAtStart?.Token ?? CancellationToken.None);
            if (request != _monitorDetailRequestId || !ReferenceEquals(sessionAtStart, _sessionCts))
            {
                return;
            }

            // A new row is built from the fetched monitor but keeps the old row's active alert and
            // agent.
            var fresh = new MonitorRowView(monitor, _signedInUserId, _webAppBaseUrl, 0, row.ActiveAlert, row.Agent);
            MonitorDetailTitleText.Text = L.F("Runtime_MonitorDetailTitle", fresh.Name);
            MonitorDetailText.Text = AlertDetailText.MonitorDetail(fresh);
        }
        catch (OperationCanceledException) when (sessionAtStart?.IsCancellationRequested == true)
        {
        }
        catch (Exception ex)
        {
            // A stale failure is dropped in the same way as a stale answer.
            if (request != _monitorDetailRequestId || !ReferenceEquals(sessionAtStart, _sessionCts))
            {
                return;
            }

            MonitorDetailTitleText.Text = L.F("Runtime_MonitorUnavailableTitle", row.Name);
            MonitorDetailText.Text = L.F("Runtime_LoadMonitorDetailsFailed", ex.Message);
        }
    }

    private void CloseMonitorDetailButton_Click(object sender, RoutedEventArgs e)
    {
        // Makes any in-flight answer stale, so it cannot reopen or refill the panel.
        _monitorDetailRequestId++;
        MonitorDetailPanel.Visibility = Visibility.Collapsed;
        // The SelectionChanged this raises returns early, because nothing is selected.
        MonitorsList.SelectedItem = null;
    }

    /// <summary>
    /// Brings the window up with the notified incident selected, when it is still active.
    /// </summary>
    private async void TrayIcon_BalloonTipClicked(object? sender, EventArgs e)
    {
        // The window is shown, restored from minimised and brought to the front before anything is
        // selected.
        Show();
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        Activate();
        // Selects nothing when the notified incident is no longer in the active list.
        if (_activeAlerts.FirstOrDefault(alert => alert.IncidentId == _lastNotificationIncidentId) is { } row)
        {
            await SelectIncidentAsync(row);
        }
    }

    /// <summary>
    /// Fills the option boxes on first use and relabels them in the current language after.
    /// </summary>
    private void LabelDetailOptions()
    {
        // Called both at start-up and after a language change.
        LabelOptions(ActiveAlertFilterBox, AlertFilterOptions.Select(option => ((object?)option.Value, L.T(option.Key))));
        LabelOptions(ActivityFilterBox, ActivityFilterOptions.Select(option => ((object?)option.Value, L.T(option.Key))));
        LabelOptions(EventHistoryFilterBox, HistoryFilterOptions.Select(option => ((object?)option.Window, L.T(option.Key))));
        LabelOptions(SnoozeMinutesBox, SnoozeMinuteOptions.Select(minutes => ((object?)minutes, L.F("Tpl_Minutes", minutes))));
        // Refreshed here as well, because the button text depends on the language.
        SnoozeButton.Content = L.F("Runtime_SnoozeForMinutes", SelectedSnoozeMinutes);
    }

    /// <summary>
    /// The first call adds items with their tags, and later calls only replace each Content by
    /// position. This keeps the tags and the selection, but it assumes the options keep their count
    /// and order.
    /// </summary>
    private static void LabelOptions(ComboBox box, IEnumerable<(object? Value, string Label)> options)
    {
        var index = 0;
        foreach (var (value, label) in options)
        {
            if (index < box.Items.Count)
            {
                ((ComboBoxItem)box.Items[index]).Content = label;
            }
            else
            {
                box.Items.Add(new ComboBoxItem { Tag = value, Content = label });
            }

            index++;
        }
    }

    /// <summary>
    /// Null when nothing is selected, and the callers then use their fallbacks.
    /// </summary>
    private static object? SelectedTag(ComboBox box) => (box.SelectedItem as ComboBoxItem)?.Tag;
}
