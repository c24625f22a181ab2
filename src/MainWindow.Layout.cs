/*
 * Builds the whole main window in code rather than markup, plus two small option records whose
 * ToString returns their Label for display. InitializeComponent creates a root grid with a fixed
 * sidebar column and a stretching main column, then calls BuildSidebar and BuildMainArea, which in
 * turn call one Build method per header strip, card row and tab. Each Build method creates
 * controls, stores the ones other code must reach in the internal fields, and attaches event
 * handlers as it goes. Static helpers such as Stack, Row, Wrap, Card, Chip and NewButton keep
 * margins, padding and borders consistent. Every field stays null until InitializeComponent has
 * run, so anything reading these controls needs it to have been called first.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Timers;
using Forms = System.Windows.Forms;
using System.Windows.Threading;

namespace ZendaTec;

/// <summary>
/// Pairs a Value string with the Label shown to the user; as a record it gets value equality, so
/// two options with the same Value and Label compare equal.
/// </summary>
public sealed record NotificationSoundOption(string Value, string Label)
{
    /// <summary>
    /// A ComboBox with no item template displays each item through ToString, so this override makes
    /// the list and the selected box show Label instead of the record's generated text listing both
    /// properties.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>
/// Same shape as NotificationSoundOption: Value travels with the item, while Label is what a list
/// shows through the ToString override below.
/// </summary>
public sealed record QuietHourOption(string Value, string Label)
{
    /// <summary>
    /// Without this override, a ComboBox holding these records would show the compiler-generated
    /// record text rather than just the Label.
    /// </summary>
    public override string ToString() => Label;
}

public partial class MainWindow : Window
{
    /// <summary>
    /// The internal fields below hold the controls built by the Build methods in this file; they
    /// are assigned during InitializeComponent and stay null before it runs, so refresh and event
    /// code must not touch them earlier.
    /// </summary>
    internal Image LogoImage;
    internal Expander ConnectionExpander;
    internal Border StatusCard;
    internal TextBlock ConnectionText;
    internal TextBlock ConnectionUserText;
    internal TextBlock ConnectionEmailText;
    internal TextBlock ConnectionOrgText;
    internal TextBlock ConnectionRoleText;
    internal TextBlock LastSyncText;
    internal TextBlock ViewerTimezoneText;
    internal Border ScopeBanner;
    internal TextBlock RoleScopeText;
    internal TextBlock UpdateStatusText;
    internal Button UpdateDownloadButton;
    internal TextBlock CursorText;
    internal Border LoginPanel;
    internal TextBox EmailBox;
    internal PasswordBox PasswordBox;
    internal Button LoginButton;
    internal Border SessionPanel;
    internal Expander LanguageExpander;
    internal ComboBox LanguageBox;
    internal Button SaveLanguageButton;
    internal TextBlock LanguageStatusText;
    internal Expander NotificationsExpander;
    internal CheckBox NotifyCheck;
    internal CheckBox SoundCheck;
    internal CheckBox StartWithWindowsCheck;
    internal TextBlock StartupStatusText;
    internal TextBox CustomSoundPathBox;
    internal CheckBox QuietHoursCheck;
    internal Grid QuietHoursPanel;
    internal ComboBox QuietStartBox;
    internal ComboBox QuietEndBox;
    internal ComboBox QuietCriticalBox;
    internal TextBlock NotificationPolicyText;
    internal CheckBox StartMinimizedCheck;
    internal TextBlock AppTitleText;
    internal TextBlock SummaryText;
    internal WrapPanel HeaderStatusStripPanel;
    internal Border OperationsScopeStrip;
    internal TextBlock OperationsScopeStripText;
    internal TextBlock HeaderTimeZoneText;
    internal TextBlock HeaderRefreshText;
    internal TextBlock HeaderNextRefreshText;
    internal StackPanel HeaderControlsPanel;
    internal CheckBox CompactModeCheck;
    internal Button HomeSummaryToggleButton;
    internal WrapPanel HomeSummaryCardsPanel;
    internal Border RecentActivityCard;
    internal TextBlock FeedCountText;
    internal Border ActiveIncidentsCard;
    internal TextBlock ActiveCountText;
    internal Border MonitorHealthCard;
    internal TextBlock MonitorCountText;
    internal Border AgentsCard;
    internal TextBlock AgentCountText;
    internal Border CurrentScopeCard;
    internal Border CurrentScopeAccent;
    internal Border CurrentScopeIconBadge;
    internal TextBlock HeaderScopeLabelText;
    internal TextBlock HeaderScopeText;
    internal TextBlock HeaderScopeDetailText;
    internal Border CurrentAccessCard;
    internal TextBlock HeaderAccessText;
    internal TextBlock HeaderAccessDetailText;
    internal Border UnprotectedProblemCard;
    internal Border UnprotectedProblemAccent;
    internal Border UnprotectedProblemIconBadge;
    internal TextBlock UnprotectedProblemCountText;
    internal TextBlock UnprotectedProblemDetailText;
    internal Border TeamMessageBanner;
    internal TextBlock TeamMessageSubjectText;
    internal TextBlock TeamMessageMetaText;
    internal TextBlock TeamMessageBodyText;
    internal Button TeamMessageOpenButton;
    internal Button TeamMessageReadButton;
    internal TabControl MainTabs;
    internal Border ActiveAlertsHeaderPanel;
    internal TextBlock RadarStatusText;
    internal TextBlock OverviewPageScopeRibbonText;
    internal TextBlock OverviewPageAccessRibbonText;
    internal TextBlock OverviewScopeTitleText;
    internal TextBlock OverviewScopeDetailText;
    internal TextBlock AutoRefreshText;
    internal TextBlock OverviewRadarAlertsText;
    internal TextBlock OverviewRadarMonitorsText;
    internal TextBlock OverviewRadarAgentsText;
    internal ComboBox ScopeViewFilterBox;
    internal TextBlock ScopeViewFilterHintText;
    internal TextBlock ProblemMonitorsTitleText;
    internal TextBlock ProblemMonitorsSubtitleText;
    internal Border ProblemMonitorsEmptyPanel;
    internal ItemsControl ProblemMonitorsList;
    internal Border AgentRadarEmptyPanel;
    internal TextBlock AgentRadarEmptyText;
    internal ItemsControl AgentRadarList;
    internal Grid AlertsSplitGrid;
    internal ColumnDefinition AlertsListColumn;
    internal ColumnDefinition AlertsDetailColumn;
    internal TextBlock ActivePanelCountText;
    internal Button ActiveAlertsHeaderToggleButton;
    internal TextBlock ActiveAlertsIntroText;
    internal WrapPanel ActiveAlertsScopePanel;
    internal TextBlock AlertsPageScopeRibbonText;
    internal StackPanel ActiveAlertsFilterPanel;
    internal ComboBox ActiveAlertFilterBox;
    internal TextBlock ActiveFilterStatusText;
    internal Border ActiveEmptyPanel;
    internal TextBlock ActiveEmptyTitleText;
    internal TextBlock ActiveEmptyDetailText;
    internal TextBlock ActiveEmptyScopeText;
    internal ListView ActiveAlertsList;
    internal Border SelectedAlertTitlePanel;
    /// <summary>
    /// Created in BuildAlertsTab with a right margin and top alignment so it sits beside the alert
    /// title text.
    /// </summary>
    internal MonitorTypeIcon SelectedAlertMonitorTypeIcon;
    internal TextBlock DetailTitle;
    internal TextBlock DetailSubtitle;
    internal Border SelectAlertHintCard;
    internal Border SelectedAlertBriefAccent;
    internal Border AlertBriefIconBadge;
    /// <summary>
    /// Placed inside AlertBriefIconBadge, so the badge's 28 by 28 circle frames it.
    /// </summary>
    internal AppIcon AlertBriefIconImage;
    internal TextBlock CurrentAlertStatusText;
    internal TextBlock StateSummaryText;
    internal Border IncidentBriefChip;
    internal TextBlock IncidentBriefChipText;
    internal Border MonitorBriefChip;
    internal TextBlock MonitorBriefChipText;
    internal Border OwnerBriefChip;
    internal TextBlock OwnerBriefChipText;
    internal Border AckBriefChip;
    internal TextBlock AckBriefChipText;
    internal Border SnoozeBriefChip;
    internal TextBlock SnoozeBriefChipText;
    internal Border PermissionBriefChip;
    internal TextBlock PermissionBriefChipText;
    internal Border ActionStatusCard;
    internal Border ActionStatusAccent;
    internal TextBlock ActionStatusText;
    internal TextBlock SelectedAlertTimingText;
    internal Border LatestTeamActionCard;
    internal Border LatestTeamActionAccent;
    internal TextBlock LatestTeamActionTitleText;
    internal TextBlock LatestTeamActionMetaText;
    internal TextBlock LatestTeamActionNoteText;
    internal TextBox NoteBox;
    internal Button NoteButton;
    internal Border NoteHelpCard;
    internal TextBlock NoteHelpText;
    internal Button AckButton;
    internal Button CopySummaryButton;
    internal ComboBox SnoozeMinutesBox;
    internal Button SnoozeButton;
    internal Button CloseButton;
    internal Expander TechnicalAlertDetailsExpander;
    internal TextBlock DetailBox;
    internal Expander MonitorEvidenceExpander;
    internal TextBlock MonitorEvidenceIntroText;
    internal TextBlock MonitorEvidenceBox;
    internal Expander CheckOutputExpander;
    internal TextBlock CheckOutputIntroText;
    internal TextBlock CheckOutputBox;
    internal TextBlock MonitorsListStatusText;
    internal TextBlock MonitorsPageScopeRibbonText;
    internal TextBlock MonitorsPageAccessRibbonText;
    internal Border MonitorOwnerFilterPanel;
    internal TextBlock MonitorOwnerFilterHintText;
    internal Button ClearMonitorOwnerFilterButton;
    internal ComboBox MonitorOwnerFilterBox;
    internal Border MonitorsEmptyPanel;
    internal TextBlock MonitorsEmptyTitleText;
    internal TextBlock MonitorsEmptyDetailText;
    internal TextBlock MonitorsEmptyScopeText;
    internal ListView MonitorsList;
    internal Border MonitorDetailPanel;
    internal TextBlock MonitorDetailTitleText;
    internal Button CloseMonitorDetailButton;
    internal TextBlock MonitorDetailText;
    internal TextBlock AgentsListStatusText;
    internal TextBlock AgentsPageScopeRibbonText;
    internal TextBlock AgentsPageAccessRibbonText;
    internal Border AgentOwnerFilterPanel;
    internal TextBlock AgentOwnerFilterHintText;
    internal Button ClearAgentOwnerFilterButton;
    internal ComboBox AgentOwnerFilterBox;
    internal Border AgentsEmptyPanel;
    internal TextBlock AgentsEmptyTitleText;
    internal TextBlock AgentsEmptyDetailText;
    internal TextBlock AgentsEmptyScopeText;
    internal ListView AgentsList;
    internal ComboBox ActivityFilterBox;
    internal TextBlock ActivityFilterStatusText;
    internal ComboBox EventHistoryFilterBox;
    internal Border ActivityEmptyPanel;
    internal TextBlock ActivityEmptyTitleText;
    internal TextBlock ActivityEmptyDetailText;
    internal TextBlock ActivityEmptyScopeText;
    internal ListView FeedList;
    internal TextBlock DashboardPageScopeRibbonText;
    internal TextBlock DashboardPageAccessRibbonText;
    internal TextBlock DashboardUserText;
    internal TextBlock DashboardRoleText;
    internal TextBlock DashboardOrgText;
    internal TextBlock DashboardTimezoneText;
    internal TextBlock DashboardScopeRoleText;
    internal TextBlock DashboardScopeReachText;
    internal TextBlock DashboardScopeOrganisationsText;
    internal TextBlock DashboardScopeActionsText;
    internal TextBlock DashboardScopeFooterText;
    internal Button DashboardSummaryToggleButton;
    internal UniformGrid DashboardMetricCardsPanel;
    internal TextBlock DashboardActiveIncidentsText;
    internal TextBlock DashboardMonitorsText;
    internal TextBlock DashboardMonitorsSubText;
    internal TextBlock DashboardAgentsText;
    internal TextBlock DashboardAgentsSubText;
    internal Border DashboardOrgHealthDrilldownPanel;
    internal TextBlock DashboardOrgHealthScopeText;
    internal TextBlock DashboardOrgMonitorSplitText;
    internal TextBlock DashboardOrgAgentSplitText;
    internal TextBlock DashboardOrgAlertSplitText;
    internal Canvas DashboardMonitorDonutCanvas;
    internal TextBlock DashboardMonitorDonutTotalText;
    internal TextBlock DashboardMonitorDonutCaptionText;
    internal TextBlock DashboardHealthSummaryText;
    internal TextBlock DashboardMonitorOkRowText;
    internal ProgressBar DashboardMonitorOkProgress;
    internal TextBlock DashboardMonitorWarnRowText;
    internal ProgressBar DashboardMonitorWarnProgress;
    internal TextBlock DashboardMonitorCritRowText;
    internal ProgressBar DashboardMonitorCritProgress;
    internal TextBlock DashboardMonitorUnknownRowText;
    internal ProgressBar DashboardMonitorUnknownProgress;
    internal TextBlock DashboardMonitorDisabledRowText;
    internal ProgressBar DashboardMonitorDisabledProgress;
    internal Canvas DashboardAgentDonutCanvas;
    internal TextBlock DashboardAgentDonutTotalText;
    internal TextBlock DashboardAgentDonutCaptionText;
    internal TextBlock DashboardAgentSummaryText;
    internal TextBlock DashboardAgentOnlineRowText;
    internal ProgressBar DashboardAgentOnlineProgress;
    internal TextBlock DashboardAgentStaleRowText;
    internal ProgressBar DashboardAgentStaleProgress;
    internal TextBlock DashboardAgentOfflineRowText;
    internal ProgressBar DashboardAgentOfflineProgress;
    internal TextBlock LimitsGraphTitle;
    internal TextBlock LimitsGraphSubtitle;
    internal TextBlock LimitMonitorsText;
    internal ProgressBar LimitMonitorsProgress;
    internal TextBlock LimitMonitorsLeftText;
    internal TextBlock LimitAgentsText;
    internal ProgressBar LimitAgentsProgress;
    internal TextBlock LimitAgentsLeftText;
    internal TextBlock LimitUsersText;
    internal ProgressBar LimitUsersProgress;
    internal TextBlock LimitUsersLeftText;
    internal TextBlock LimitChildOrgsText;
    internal ProgressBar LimitChildOrgsProgress;
    internal TextBlock LimitChildOrgsLeftText;
    internal Border LimitUsageBreakdownPanel;
    internal TextBlock LimitUsageBreakdownTitleText;
    internal TextBlock LimitUsageBreakdownScopeText;
    internal TextBlock LimitUsageBreakdownSummaryText;
    internal ItemsControl LimitUsageBreakdownRowsList;
    internal TextBlock LimitUsageBreakdownEmptyText;
    internal Border OrgAdminWebLinksPanel;
    internal TextBlock AboutVersionValueText;
    internal Border ScopeToast;
    internal TextBlock ScopeToastText;
    /// <summary>
    /// Set to the same root grid that becomes the window Content, giving other code a typed handle
    /// on the full visual tree.
    /// </summary>
    internal FrameworkElement AccessibleContent;
    /// <summary>
    /// Holds the stack of the four limit rows (text, bar, remaining text each) built in
    /// BuildDashboardTab; it is typed as UIElement, so only UIElement members are reachable through
    /// it.
    /// </summary>
    internal UIElement QuotaSummaryBars;

    /// <summary>
    /// Assembles the window by hand. The Closing and PreviewKeyDown handlers are attached first, so
    /// key previews and close requests route to them as soon as the window shows. The root grid has
    /// no row definitions, so every child shares its single row; the sidebar sits in a 300-pixel
    /// column and the main area takes the rest through a star column.
    /// </summary>
    private void InitializeComponent()
    {
        Closing += Window_Closing;
        PreviewKeyDown += Window_PreviewKeyDown;

        var root = new Grid();
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        root.Children.Add(Place(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(12),
            Content = BuildSidebar()
        }, 0, 0));
        root.Children.Add(Place(BuildMainArea(), 0, 1));

        ScopeToastText = NewText();
        ScopeToast = new Border
        {
            Child = ScopeToastText,
            Padding = new Thickness(12, 8, 12, 8),
            CornerRadius = new CornerRadius(6),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, 24),
            Visibility = Visibility.Collapsed
        };
        Grid.SetColumnSpan(ScopeToast, 2);
        root.Children.Add(ScopeToast);

        AccessibleContent = root;
        Content = root;
    }

    /// <summary>
    /// Builds the sidebar as three expanders under the logo. Controls are created and stored in
    /// fields before Stack places them, because each helper only attaches existing elements.
    /// Connection starts expanded while Language and Notifications keep the Expander default of
    /// collapsed.
    /// </summary>
    private UIElement BuildSidebar()
    {
        // The Image gets no Source here, so it takes up layout space only once something assigns
        // one; height is fixed at 48 with the width following the picture.
        LogoImage = new Image { Height = 48, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 12) };

        ConnectionText = NewText();
        ConnectionUserText = NewText();
        ConnectionEmailText = NewText();
        ConnectionOrgText = NewText();
        ConnectionRoleText = NewText();
        LastSyncText = NewText();
        ViewerTimezoneText = NewText();
        // Seven text lines inside one bordered card, in the order they appear from top to bottom;
        // all start empty and are filled by status updates.
        StatusCard = Card(Stack(ConnectionText, ConnectionUserText, ConnectionEmailText, ConnectionOrgText, ConnectionRoleText, LastSyncText, ViewerTimezoneText));

        RoleScopeText = NewText();
        ScopeBanner = Card(RoleScopeText);

        UpdateStatusText = NewText();
        // NewButton both creates the button and attaches the click handler, so the handler is live
        // from this line on.
        UpdateDownloadButton = NewButton("Download update", UpdateDownloadButton_Click);
        CursorText = NewText();

        EmailBox = new TextBox { Margin = new Thickness(0, 2, 0, 6) };
        PasswordBox = new PasswordBox { Margin = new Thickness(0, 2, 0, 6) };
        LoginButton = NewButton("Sign in", LoginButton_Click);
        // The captions are plain TextBlocks rather than Label controls, so they carry no access
        // key and are not linked to the box under them.
        LoginPanel = Card(Stack(Caption("Email"), EmailBox, Caption("Password"), PasswordBox, LoginButton));

        // These three buttons are not kept in fields, so other code can change them only by
        // walking SessionPanel's children; showing or hiding the whole panel is done through
        // SessionPanel itself.
        SessionPanel = Card(Stack(
            NewButton("Refresh", RefreshButton_Click),
            NewButton("Open Talvoza", OpenTalvozaButton_Click),
            NewButton("Sign out", LogoutButton_Click)));

        // Holds the status card, scope banner, update text and button, cursor text, login panel
        // and session panel in a single vertical stack, in that order.
        ConnectionExpander = new Expander
        {
            Header = "Connection",
            IsExpanded = true,
            Content = Stack(StatusCard, ScopeBanner, UpdateStatusText, UpdateDownloadButton, CursorText, LoginPanel, SessionPanel)
        };
        // Expanding and collapsing both route to one handler, so that handler runs on every state
        // change of this expander.
        ConnectionExpander.Expanded += SidebarExpander_Changed;
        ConnectionExpander.Collapsed += SidebarExpander_Changed;

        LanguageBox = new ComboBox { Margin = new Thickness(0, 2, 0, 6) };
        // The handler is attached before any items are added, so filling LanguageBox later and
        // setting a selection will raise SelectionChanged through it.
        LanguageBox.SelectionChanged += LanguageBox_SelectionChanged;
        // Saving is a separate button click; choosing a language in the box alone goes only to the
        // selection handler above.
        SaveLanguageButton = NewButton("Save language", SaveLanguageButton_Click);
        LanguageStatusText = NewText();

        LanguageExpander = new Expander
        {
            Header = "Language",
            Content = Stack(LanguageBox, SaveLanguageButton, LanguageStatusText)
        };
        LanguageExpander.Expanded += SidebarExpander_Changed;
        LanguageExpander.Collapsed += SidebarExpander_Changed;

        // NewCheck attaches the handler to both Checked and Unchecked, so
        // NotificationPreference_Changed runs on each toggle of the desktop, sound and quiet hours
        // checks.
        NotifyCheck = NewCheck("Desktop notifications", NotificationPreference_Changed);
        SoundCheck = NewCheck("Play sound", NotificationPreference_Changed);
        // Uses its own handler, unlike the other preference checks, with StartupStatusText just
        // below it for its result.
        StartWithWindowsCheck = NewCheck("Start with Windows", StartWithWindowsCheck_Changed);
        StartupStatusText = NewText();

        // Read-only, so the user cannot type a path; the text changes only through code, such as
        // the Browse and Clear buttons' handlers.
        CustomSoundPathBox = new TextBox { IsReadOnly = true, Margin = new Thickness(0, 2, 0, 4) };
        // Row lays the three buttons out horizontally; each gets its own click handler.
        var customSoundButtons = Row(
            NewButton("Browse", CustomSoundBrowseButton_Click),
            NewButton("Test", CustomSoundTestButton_Click),
            NewButton("Clear", CustomSoundClearButton_Click));

        QuietHoursCheck = NewCheck("Quiet hours", NotificationPreference_Changed);

        // The start and end boxes carry a right margin of 4 so the three equal columns below keep
        // a small gap between them.
        QuietStartBox = new ComboBox { Margin = new Thickness(0, 0, 4, 0) };
        // All three quiet-hour boxes share one selection handler, so any change of start, end or
        // critical choice runs NotificationPreference_SelectionChanged.
        QuietStartBox.SelectionChanged += NotificationPreference_SelectionChanged;
        QuietEndBox = new ComboBox { Margin = new Thickness(0, 0, 4, 0) };
        QuietEndBox.SelectionChanged += NotificationPreference_SelectionChanged;
        QuietCriticalBox = new ComboBox();
        QuietCriticalBox.SelectionChanged += NotificationPreference_SelectionChanged;

        // Three star columns of weight 1 split the width equally; with the 300-pixel sidebar minus
        // 24 of padding, each box gets roughly 92 pixels before margins.
        QuietHoursPanel = new Grid { Margin = new Thickness(0, 2, 0, 6) };
        for (var i = 0; i < 3; i++)
        {
            QuietHoursPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
        // Place sets the Grid row and column before the box is added, putting start, end and
        // critical in columns 0, 1 and 2 of row 0.
        QuietHoursPanel.Children.Add(Place(QuietStartBox, 0, 0));
        QuietHoursPanel.Children.Add(Place(QuietEndBox, 0, 1));
        QuietHoursPanel.Children.Add(Place(QuietCriticalBox, 0, 2));

        NotificationPolicyText = NewText();
        // Built directly rather than through NewCheck, so no Checked or Unchecked handler is
        // attached to it in this method.
        StartMinimizedCheck = new CheckBox { Content = "Start minimised", Margin = new Thickness(0, 2, 0, 2) };

        // The order in Content is the order on screen: the three checks, the startup status, the
        // custom sound block, quiet hours, the policy text and finally the start minimised check.
        NotificationsExpander = new Expander
        {
            Header = "Notifications",
            Content = Stack(
                NotifyCheck,
                SoundCheck,
                StartWithWindowsCheck,
                StartupStatusText,
                Caption("Custom sound"),
                CustomSoundPathBox,
                customSoundButtons,
                QuietHoursCheck,
                QuietHoursPanel,
                NotificationPolicyText,
                StartMinimizedCheck)
        };
        // Expanding this expander runs NotificationsExpander_Expanded, while collapsing it goes to
        // the shared SidebarExpander_Changed used by the other two expanders.
        NotificationsExpander.Expanded += NotificationsExpander_Expanded;
        NotificationsExpander.Collapsed += SidebarExpander_Changed;

        // LogoImage comes first so it sits above the expanders; the whole stack is placed in the
        // root's scrolling sidebar.
        return Stack(LogoImage, ConnectionExpander, LanguageExpander, NotificationsExpander);
    }

    /// <summary>
    /// Builds the main column as four rows: header, summary cards and team message banner size to
    /// their content, and the star row gives the tab control all remaining height.
    /// </summary>
    private UIElement BuildMainArea()
    {
        var area = new Grid { Margin = new Thickness(12) };
        for (var i = 0; i < 3; i++)
        {
            // Auto rows collapse to zero height when their content is collapsed, so hiding the
            // summary cards or banner lets the tabs grow into that space.
            area.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        area.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        area.Children.Add(Place(BuildHeader(), 0, 0));
        area.Children.Add(Place(BuildSummaryCards(), 1, 0));
        area.Children.Add(Place(BuildTeamMessageBanner(), 2, 0));

        MainTabs = new TabControl();
        // Tabs are added in this order, so their indexes run from 0 for Overview through 6 for
        // About.
        MainTabs.Items.Add(new TabItem { Header = "Overview", Content = BuildOverviewTab() });
        MainTabs.Items.Add(new TabItem { Header = "Alerts", Content = BuildAlertsTab() });
        MainTabs.Items.Add(new TabItem { Header = "Monitors", Content = BuildMonitorsTab() });
        MainTabs.Items.Add(new TabItem { Header = "Agents", Content = BuildAgentsTab() });
        MainTabs.Items.Add(new TabItem { Header = "Activity", Content = BuildActivityTab() });
        MainTabs.Items.Add(new TabItem { Header = "Dashboard", Content = BuildDashboardTab() });
        MainTabs.Items.Add(new TabItem { Header = "About", Content = BuildAboutTab() });
        // Row 3 is the only star row, so MainTabs gets bounded height and the lists inside its
        // tabs can scroll themselves.
        area.Children.Add(Place(MainTabs, 3, 0));

        return area;
    }

    /// <summary>
    /// Builds the title area: a star column on the left holding the title, summary and status
    /// strip, and an auto column on the right for compact mode and the summary toggle.
    /// </summary>
    private UIElement BuildHeader()
    {
        AppTitleText = new TextBlock { FontSize = 22, FontWeight = FontWeights.Bold };
        SummaryText = NewText();

        OperationsScopeStripText = NewText();
        OperationsScopeStrip = Chip(OperationsScopeStripText);
        HeaderTimeZoneText = NewText();
        // Right margins of 12 on the time zone and refresh texts space them out inside the wrap
        // panel; the last item needs none.
        HeaderTimeZoneText.Margin = new Thickness(0, 0, 12, 0);
        HeaderRefreshText = NewText();
        HeaderRefreshText.Margin = new Thickness(0, 0, 12, 0);
        HeaderNextRefreshText = NewText();
        // A WrapPanel lets the scope chip and three status texts flow onto a new line when the
        // header gets narrow instead of being clipped.
        HeaderStatusStripPanel = Wrap(OperationsScopeStrip, HeaderTimeZoneText, HeaderRefreshText, HeaderNextRefreshText);

        // Created through NewCheck, so CompactModeCheck_Changed runs on both check and uncheck.
        CompactModeCheck = NewCheck("Compact mode", CompactModeCheck_Changed);
        CompactModeCheck.VerticalAlignment = VerticalAlignment.Center;
        HomeSummaryToggleButton = NewButton("Summary", HomeSummaryToggleButton_Click);
        HeaderControlsPanel = Row(CompactModeCheck, HomeSummaryToggleButton);
        // Top alignment keeps the controls level with the title when the left column wraps onto
        // several lines.
        HeaderControlsPanel.VerticalAlignment = VerticalAlignment.Top;

        var header = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(Place(Stack(AppTitleText, SummaryText, HeaderStatusStripPanel), 0, 0));
        header.Children.Add(Place(HeaderControlsPanel, 0, 1));
        return header;
    }

    /// <summary>
    /// Builds seven summary cards in one wrap panel. Four of them and the unprotected problem card
    /// are ClickCards with their own click handlers; the scope and access cards are plain cards and
    /// take no clicks.
    /// </summary>
    private UIElement BuildSummaryCards()
    {
        FeedCountText = NewText();
        // ClickCard attaches the handler to MouseLeftButtonUp and sets the hand cursor.
        RecentActivityCard = ClickCard(Stack(Caption("Recent activity"), FeedCountText), RecentActivityCard_Click);

        ActiveCountText = NewText();
        ActiveIncidentsCard = ClickCard(Stack(Caption("Active incidents"), ActiveCountText), ActiveIncidentsCard_Click);

        MonitorCountText = NewText();
        MonitorHealthCard = ClickCard(Stack(Caption("Monitor health"), MonitorCountText), MonitorHealthCard_Click);

        AgentCountText = NewText();
        AgentsCard = ClickCard(Stack(Caption("Agents"), AgentCountText), AgentsCard_Click);

        CurrentScopeAccent = Accent();
        // The badge is created with no child; its content stays empty unless code sets one later.
        CurrentScopeIconBadge = IconBadge(null);
        HeaderScopeLabelText = NewText();
        HeaderScopeText = NewText();
        HeaderScopeDetailText = NewText();
        CurrentScopeCard = Card(Stack(CurrentScopeAccent, CurrentScopeIconBadge, HeaderScopeLabelText, HeaderScopeText, HeaderScopeDetailText));

        HeaderAccessText = NewText();
        HeaderAccessDetailText = NewText();
        CurrentAccessCard = Card(Stack(Caption("Access"), HeaderAccessText, HeaderAccessDetailText));

        UnprotectedProblemAccent = Accent();
        UnprotectedProblemIconBadge = IconBadge(null);
        UnprotectedProblemCountText = NewText();
        UnprotectedProblemDetailText = NewText();
        // Reuses MonitorHealthCard_Click, so clicking this card runs the same handler as the
        // monitor health card.
        UnprotectedProblemCard = ClickCard(
            Stack(UnprotectedProblemAccent, UnprotectedProblemIconBadge, UnprotectedProblemCountText, UnprotectedProblemDetailText),
            MonitorHealthCard_Click);

        HomeSummaryCardsPanel = Wrap(
            RecentActivityCard,
            ActiveIncidentsCard,
            MonitorHealthCard,
            AgentsCard,
            CurrentScopeCard,
            CurrentAccessCard,
            UnprotectedProblemCard);
        // Every card above comes from Card or ClickCard, both of which return a Border, so each
        // gets the fixed width and margin; the type check passes over anything else placed in the
        // panel.
        foreach (var child in HomeSummaryCardsPanel.Children)
        {
            if (child is Border card)
            {
                // Each card takes 190 plus 8 of right margin, 198 pixels; a main area about 900
                // wide fits four per row (792) and wraps the rest, since five would need 990.
                card.Width = 190;
                card.Margin = new Thickness(0, 0, 8, 8);
            }
        }
        return HomeSummaryCardsPanel;
    }

    /// <summary>
    /// Builds the team message banner: a bold subject line, meta and body texts, and an Open and a
    /// Mark as read button side by side.
    /// </summary>
    private UIElement BuildTeamMessageBanner()
    {
        TeamMessageSubjectText = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        TeamMessageMetaText = NewText();
        TeamMessageBodyText = NewText();
        TeamMessageOpenButton = NewButton("Open", TeamMessageOpenButton_Click);
        TeamMessageReadButton = NewButton("Mark as read", TeamMessageReadButton_Click);

        TeamMessageBanner = Card(Stack(
            TeamMessageSubjectText,
            TeamMessageMetaText,
            TeamMessageBodyText,
            Row(TeamMessageOpenButton, TeamMessageReadButton)));
        return TeamMessageBanner;
    }

    /// <summary>
    /// Builds the Overview tab inside a vertical ScrollViewer: a header card, a three-card radar
    /// row, the scope filter, the problem monitors section and the agents section.
    /// </summary>
    private UIElement BuildOverviewTab()
    {
        RadarStatusText = NewText();
        OverviewPageScopeRibbonText = NewText();
        OverviewPageAccessRibbonText = NewText();
        OverviewScopeTitleText = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        OverviewScopeDetailText = NewText();
        AutoRefreshText = NewText();
        // Stored in the ActiveAlertsHeaderPanel field even though it sits on the Overview tab; the
        // two ribbon texts are wrapped in chips inside one wrap panel.
        ActiveAlertsHeaderPanel = Card(Stack(
            RadarStatusText,
            Wrap(Chip(OverviewPageScopeRibbonText), Chip(OverviewPageAccessRibbonText)),
            OverviewScopeTitleText,
            OverviewScopeDetailText,
            AutoRefreshText));

        OverviewRadarAlertsText = NewText();
        OverviewRadarMonitorsText = NewText();
        OverviewRadarAgentsText = NewText();
        // A UniformGrid with three columns gives the alerts, monitors and agents cards equal width
        // whatever their text length.
        var radar = new UniformGrid { Columns = 3, Margin = new Thickness(0, 0, 0, 8) };
        radar.Children.Add(Card(OverviewRadarAlertsText));
        radar.Children.Add(Card(OverviewRadarMonitorsText));
        radar.Children.Add(Card(OverviewRadarAgentsText));

        ScopeViewFilterBox = new ComboBox { MinWidth = 180, Margin = new Thickness(0, 0, 8, 0) };
        // The selection handler is attached here, before the box has items, so filling it later
        // raises SelectionChanged through it.
        ScopeViewFilterBox.SelectionChanged += ScopeViewFilterBox_SelectionChanged;
        ScopeViewFilterHintText = NewText();
        ScopeViewFilterHintText.VerticalAlignment = VerticalAlignment.Center;

        ProblemMonitorsTitleText = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        ProblemMonitorsSubtitleText = NewText();
        // The empty panel shows fixed text, so only its visibility needs changing when the problem
        // list has no items.
        ProblemMonitorsEmptyPanel = Card(Caption("Nothing to show."));
        // ItemsControl has no selection, so these rows are display only; inside the outer
        // ScrollViewer it gets unlimited height and creates every item at once.
        ProblemMonitorsList = new ItemsControl();

        AgentRadarEmptyText = NewText();
        AgentRadarEmptyPanel = Card(AgentRadarEmptyText);
        AgentRadarList = new ItemsControl();

        return new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(8),
            Content = Stack(
                ActiveAlertsHeaderPanel,
                radar,
                Row(ScopeViewFilterBox, ScopeViewFilterHintText),
                ProblemMonitorsTitleText,
                ProblemMonitorsSubtitleText,
                ProblemMonitorsEmptyPanel,
                ProblemMonitorsList,
                Caption("Agents"),
                AgentRadarEmptyPanel,
                AgentRadarList)
        };
    }

    /// <summary>
    /// Builds the Alerts tab as two equal star columns: the list side on the left and a scrolling
    /// detail side on the right. The column definitions are kept in fields so their widths can be
    /// changed outside this method.
    /// </summary>
    private UIElement BuildAlertsTab()
    {
        AlertsListColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        AlertsDetailColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        AlertsSplitGrid = new Grid { Margin = new Thickness(8) };
        AlertsSplitGrid.ColumnDefinitions.Add(AlertsListColumn);
        AlertsSplitGrid.ColumnDefinitions.Add(AlertsDetailColumn);

        ActivePanelCountText = new TextBlock { FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        ActiveAlertsHeaderToggleButton = NewButton("Details", ActiveAlertsHeaderToggleButton_Click);
        ActiveAlertsIntroText = NewText();
        AlertsPageScopeRibbonText = NewText();
        // The scope chip sits inside its own wrap panel so the panel can be shown or hidden as a
        // unit.
        ActiveAlertsScopePanel = Wrap(Chip(AlertsPageScopeRibbonText));

        ActiveAlertFilterBox = new ComboBox { MinWidth = 160, Margin = new Thickness(0, 0, 8, 0) };
        ActiveAlertFilterBox.SelectionChanged += ActiveAlertFilterBox_SelectionChanged;
        ActiveFilterStatusText = NewText();
        ActiveFilterStatusText.VerticalAlignment = VerticalAlignment.Center;
        // Row places the filter box and its status text side by side; the status text is
        // vertically centred against the box.
        ActiveAlertsFilterPanel = Row(ActiveAlertFilterBox, ActiveFilterStatusText);

        ActiveEmptyTitleText = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        ActiveEmptyDetailText = NewText();
        ActiveEmptyScopeText = NewText();
        ActiveEmptyPanel = Card(Stack(ActiveEmptyTitleText, ActiveEmptyDetailText, ActiveEmptyScopeText));

        ActiveAlertsList = new ListView();
        // Uses FeedList_SelectionChanged, the same handler as the Activity tab's FeedList, so one
        // handler serves selections in both lists.
        ActiveAlertsList.SelectionChanged += FeedList_SelectionChanged;

        // HeaderAndBody puts the header stack in an auto row and the list in a star row, so the
        // ListView gets a bounded height and scrolls on its own.
        var listSide = HeaderAndBody(
            Stack(
                Row(ActivePanelCountText, ActiveAlertsHeaderToggleButton),
                ActiveAlertsIntroText,
                ActiveAlertsScopePanel,
                ActiveAlertsFilterPanel,
                ActiveEmptyPanel),
            ActiveAlertsList);
        // The right margin of 8 leaves a gap between the list and the detail column.
        listSide.Margin = new Thickness(0, 0, 8, 0);
        AlertsSplitGrid.Children.Add(Place(listSide, 0, 0));

        SelectedAlertMonitorTypeIcon = new MonitorTypeIcon { Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Top };
        DetailTitle = new TextBlock { FontSize = 16, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        DetailSubtitle = NewText();
        // Row puts the monitor type icon left of a stack holding the title and subtitle.
        SelectedAlertTitlePanel = Card(Row(SelectedAlertMonitorTypeIcon, Stack(DetailTitle, DetailSubtitle)));

        // The hint card holds fixed text; its visibility, not its content, needs to change when an
        // alert is chosen.
        SelectAlertHintCard = Card(Caption("Select an alert to see its details."));

        SelectedAlertBriefAccent = Accent();
        AlertBriefIconImage = new AppIcon();
        // IconBadge wraps the AppIcon in a 28 by 28 circle.
        AlertBriefIconBadge = IconBadge(AlertBriefIconImage);
        CurrentAlertStatusText = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        StateSummaryText = NewText();

        // Each of the six brief chips pairs a text field with the Border built around it, so code
        // can hide a chip while still updating its text.
        IncidentBriefChipText = NewText();
        IncidentBriefChip = Chip(IncidentBriefChipText);
        MonitorBriefChipText = NewText();
        MonitorBriefChip = Chip(MonitorBriefChipText);
        OwnerBriefChipText = NewText();
        OwnerBriefChip = Chip(OwnerBriefChipText);
        AckBriefChipText = NewText();
        AckBriefChip = Chip(AckBriefChipText);
        SnoozeBriefChipText = NewText();
        SnoozeBriefChip = Chip(SnoozeBriefChipText);
        PermissionBriefChipText = NewText();
        PermissionBriefChip = Chip(PermissionBriefChipText);

        // The brief card is held only in this local, so it can be reached only through the detail
        // stack; its accent, badge and texts are fields.
        var briefCard = Card(Stack(
            SelectedAlertBriefAccent,
            AlertBriefIconBadge,
            CurrentAlertStatusText,
            StateSummaryText,
            Wrap(IncidentBriefChip, MonitorBriefChip, OwnerBriefChip, AckBriefChip, SnoozeBriefChip, PermissionBriefChip)));

        ActionStatusAccent = Accent();
        ActionStatusText = NewText();
        ActionStatusCard = Card(Stack(ActionStatusAccent, ActionStatusText));

        SelectedAlertTimingText = NewText();

        LatestTeamActionAccent = Accent();
        LatestTeamActionTitleText = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        LatestTeamActionMetaText = NewText();
        LatestTeamActionNoteText = NewText();
        LatestTeamActionCard = Card(Stack(LatestTeamActionAccent, LatestTeamActionTitleText, LatestTeamActionMetaText, LatestTeamActionNoteText));

        // AcceptsReturn lets Enter add a new line in the note, and MinHeight of 60 keeps about
        // three lines visible even when empty.
        NoteBox = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 60, Margin = new Thickness(0, 4, 0, 4) };
        // The TextChanged handler runs on every keystroke and on any code change to the note text.
        NoteBox.TextChanged += NoteBox_TextChanged;
        NoteButton = NewButton("Add note", NoteButton_Click);
        NoteHelpText = NewText();
        NoteHelpCard = Card(NoteHelpText);

        AckButton = NewButton("Acknowledge", AckButton_Click);
        CopySummaryButton = NewButton("Copy summary", CopySummaryButton_Click);
        // The snooze length box has its own selection handler, separate from the Snooze button
        // click.
        SnoozeMinutesBox = new ComboBox { MinWidth = 90, Margin = new Thickness(0, 0, 6, 6) };
        SnoozeMinutesBox.SelectionChanged += SnoozeMinutesBox_SelectionChanged;
        SnoozeButton = NewButton("Snooze", SnoozeButton_Click);
        CloseButton = NewButton("Close", CloseButton_Click);

        DetailBox = NewText();
        // Each of the three expanders starts collapsed by Expander default, so the technical text,
        // monitor evidence and check output stay hidden until opened.
        TechnicalAlertDetailsExpander = new Expander { Header = "Technical details", Content = DetailBox };

        MonitorEvidenceIntroText = NewText();
        MonitorEvidenceBox = NewText();
        MonitorEvidenceExpander = new Expander { Header = "Monitor evidence", Content = Stack(MonitorEvidenceIntroText, MonitorEvidenceBox) };

        CheckOutputIntroText = NewText();
        CheckOutputBox = NewText();
        CheckOutputExpander = new Expander { Header = "Check output", Content = Stack(CheckOutputIntroText, CheckOutputBox) };

        // The whole detail column scrolls as one unit, so tall technical details push the lower
        // expanders down rather than clipping them.
        var detailSide = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = Stack(
                SelectedAlertTitlePanel,
                SelectAlertHintCard,
                briefCard,
                ActionStatusCard,
                SelectedAlertTimingText,
                LatestTeamActionCard,
                Caption("Note"),
                NoteBox,
                NoteButton,
                NoteHelpCard,
                Wrap(AckButton, CopySummaryButton, SnoozeMinutesBox, SnoozeButton, CloseButton),
                TechnicalAlertDetailsExpander,
                MonitorEvidenceExpander,
                CheckOutputExpander)
        };
        // Column 1 is the detail side, matching AlertsDetailColumn.
        AlertsSplitGrid.Children.Add(Place(detailSide, 0, 1));

        return AlertsSplitGrid;
    }

    /// <summary>
    /// Builds the Monitors tab: a header stack with status, scope and access chips, the owner
    /// filter and the empty state, above a body where the list fills the space left of a detail
    /// panel.
    /// </summary>
    private UIElement BuildMonitorsTab()
    {
        MonitorsListStatusText = NewText();
        MonitorsPageScopeRibbonText = NewText();
        MonitorsPageAccessRibbonText = NewText();

        MonitorOwnerFilterHintText = NewText();
        MonitorOwnerFilterHintText.VerticalAlignment = VerticalAlignment.Center;
        ClearMonitorOwnerFilterButton = NewButton("Clear filter", ClearMonitorOwnerFilterButton_Click);
        MonitorOwnerFilterBox = new ComboBox { MinWidth = 180 };
        MonitorOwnerFilterBox.SelectionChanged += MonitorOwnerFilterBox_SelectionChanged;
        // The owner filter card holds the hint and a Clear filter button in one row, with the
        // owner box below.
        MonitorOwnerFilterPanel = Card(Stack(Row(MonitorOwnerFilterHintText, ClearMonitorOwnerFilterButton), MonitorOwnerFilterBox));

        MonitorsEmptyTitleText = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        MonitorsEmptyDetailText = NewText();
        MonitorsEmptyScopeText = NewText();
        MonitorsEmptyPanel = Card(Stack(MonitorsEmptyTitleText, MonitorsEmptyDetailText, MonitorsEmptyScopeText));

        MonitorsList = new ListView();
        MonitorsList.SelectionChanged += MonitorsList_SelectionChanged;

        MonitorDetailTitleText = new TextBlock { FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        CloseMonitorDetailButton = NewButton("Close", CloseMonitorDetailButton_Click);
        MonitorDetailText = NewText();
        MonitorDetailPanel = Card(Stack(Row(MonitorDetailTitleText, CloseMonitorDetailButton), MonitorDetailText));
        // A fixed 320-pixel width keeps the detail panel steady while the list takes the rest of
        // the width.
        MonitorDetailPanel.Width = 320;
        MonitorDetailPanel.Margin = new Thickness(8, 0, 0, 0);

        var body = new DockPanel();
        // Docked right before the list is added, so the list, as the last child, fills the space
        // left over under DockPanel's default last-child fill; adding them in the other order
        // would make the detail panel fill instead.
        DockPanel.SetDock(MonitorDetailPanel, Dock.Right);
        body.Children.Add(MonitorDetailPanel);
        body.Children.Add(MonitorsList);

        // HeaderAndBody gives the DockPanel the star row, so the list has bounded height and
        // scrolls itself.
        var tab = HeaderAndBody(
            Stack(
                MonitorsListStatusText,
                Wrap(Chip(MonitorsPageScopeRibbonText), Chip(MonitorsPageAccessRibbonText)),
                MonitorOwnerFilterPanel,
                MonitorsEmptyPanel),
            body);
        tab.Margin = new Thickness(8);
        return tab;
    }

    /// <summary>
    /// Builds the Agents tab with the same layout as the Monitors tab, except the body is the
    /// agents list alone with no detail panel.
    /// </summary>
    private UIElement BuildAgentsTab()
    {
        AgentsListStatusText = NewText();
        AgentsPageScopeRibbonText = NewText();
        AgentsPageAccessRibbonText = NewText();

        AgentOwnerFilterHintText = NewText();
        AgentOwnerFilterHintText.VerticalAlignment = VerticalAlignment.Center;
        ClearAgentOwnerFilterButton = NewButton("Clear filter", ClearAgentOwnerFilterButton_Click);
        AgentOwnerFilterBox = new ComboBox { MinWidth = 180 };
        AgentOwnerFilterBox.SelectionChanged += AgentOwnerFilterBox_SelectionChanged;
        AgentOwnerFilterPanel = Card(Stack(Row(AgentOwnerFilterHintText, ClearAgentOwnerFilterButton), AgentOwnerFilterBox));

        AgentsEmptyTitleText = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        AgentsEmptyDetailText = NewText();
        AgentsEmptyScopeText = NewText();
        AgentsEmptyPanel = Card(Stack(AgentsEmptyTitleText, AgentsEmptyDetailText, AgentsEmptyScopeText));

        // No SelectionChanged handler is attached to AgentsList here, unlike MonitorsList and the
        // alert lists.
        AgentsList = new ListView();

        var tab = HeaderAndBody(
            Stack(
                AgentsListStatusText,
                Wrap(Chip(AgentsPageScopeRibbonText), Chip(AgentsPageAccessRibbonText)),
                AgentOwnerFilterPanel,
                AgentsEmptyPanel),
            AgentsList);
        tab.Margin = new Thickness(8);
        return tab;
    }

    /// <summary>
    /// Builds the Activity tab: a row with the activity filter, its status text and the event
    /// history filter, then the empty state, above the feed list.
    /// </summary>
    private UIElement BuildActivityTab()
    {
        ActivityFilterBox = new ComboBox { MinWidth = 160, Margin = new Thickness(0, 0, 8, 0) };
        ActivityFilterBox.SelectionChanged += ActivityFilterBox_SelectionChanged;
        ActivityFilterStatusText = NewText();
        ActivityFilterStatusText.VerticalAlignment = VerticalAlignment.Center;
        // The right margin separates the status text from the event history box that follows in
        // the same row.
        ActivityFilterStatusText.Margin = new Thickness(0, 0, 8, 0);
        EventHistoryFilterBox = new ComboBox { MinWidth = 160 };
        EventHistoryFilterBox.SelectionChanged += EventHistoryFilterBox_SelectionChanged;

        ActivityEmptyTitleText = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        ActivityEmptyDetailText = NewText();
        ActivityEmptyScopeText = NewText();
        ActivityEmptyPanel = Card(Stack(ActivityEmptyTitleText, ActivityEmptyDetailText, ActivityEmptyScopeText));

        FeedList = new ListView();
        // Shares FeedList_SelectionChanged with ActiveAlertsList on the Alerts tab.
        FeedList.SelectionChanged += FeedList_SelectionChanged;

        var tab = HeaderAndBody(
            Stack(Row(ActivityFilterBox, ActivityFilterStatusText, EventHistoryFilterBox), ActivityEmptyPanel),
            FeedList);
        tab.Margin = new Thickness(8);
        return tab;
    }

    /// <summary>
    /// Builds the Dashboard tab as one scrolling stack: ribbon chips, account and scope cards, the
    /// summary toggle, metric cards, organisation drilldown, monitor and agent health cards with
    /// donuts, the limits card, the usage breakdown and two rows of link buttons.
    /// </summary>
    private UIElement BuildDashboardTab()
    {
        DashboardPageScopeRibbonText = NewText();
        DashboardPageAccessRibbonText = NewText();

        DashboardUserText = NewText();
        DashboardRoleText = NewText();
        DashboardOrgText = NewText();
        DashboardTimezoneText = NewText();
        var accountCard = Card(Stack(DashboardUserText, DashboardRoleText, DashboardOrgText, DashboardTimezoneText));

        DashboardScopeRoleText = NewText();
        DashboardScopeReachText = NewText();
        DashboardScopeOrganisationsText = NewText();
        DashboardScopeActionsText = NewText();
        DashboardScopeFooterText = NewText();
        var scopeCard = Card(Stack(DashboardScopeRoleText, DashboardScopeReachText, DashboardScopeOrganisationsText, DashboardScopeActionsText, DashboardScopeFooterText));

        DashboardSummaryToggleButton = NewButton("Summary", DashboardSummaryToggleButton_Click);
        // Left alignment stops the button from stretching across the full width of the stack.
        DashboardSummaryToggleButton.HorizontalAlignment = HorizontalAlignment.Left;

        DashboardActiveIncidentsText = new TextBlock { FontSize = 20, FontWeight = FontWeights.Bold };
        DashboardMonitorsText = new TextBlock { FontSize = 20, FontWeight = FontWeights.Bold };
        DashboardMonitorsSubText = NewText();
        DashboardAgentsText = new TextBlock { FontSize = 20, FontWeight = FontWeights.Bold };
        DashboardAgentsSubText = NewText();
        // Three equal columns hold the incidents, monitors and agents metric cards.
        DashboardMetricCardsPanel = new UniformGrid { Columns = 3 };
        DashboardMetricCardsPanel.Children.Add(Card(Stack(Caption("Active incidents"), DashboardActiveIncidentsText)));
        DashboardMetricCardsPanel.Children.Add(Card(Stack(Caption("Monitors"), DashboardMonitorsText, DashboardMonitorsSubText)));
        DashboardMetricCardsPanel.Children.Add(Card(Stack(Caption("Agents"), DashboardAgentsText, DashboardAgentsSubText)));

        DashboardOrgHealthScopeText = NewText();
        DashboardOrgMonitorSplitText = NewText();
        DashboardOrgAgentSplitText = NewText();
        DashboardOrgAlertSplitText = NewText();
        DashboardOrgHealthDrilldownPanel = Card(Stack(DashboardOrgHealthScopeText, DashboardOrgMonitorSplitText, DashboardOrgAgentSplitText, DashboardOrgAlertSplitText));

        // The canvas is 120 by 120 to match the grid Donut builds around it, so shapes drawn on it
        // share the centre of the total and caption text.
        DashboardMonitorDonutCanvas = new Canvas { Width = 120, Height = 120 };
        DashboardMonitorDonutTotalText = new TextBlock { FontSize = 20, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center };
        DashboardMonitorDonutCaptionText = new TextBlock { TextAlignment = TextAlignment.Center };
        DashboardHealthSummaryText = NewText();
        DashboardMonitorOkRowText = NewText();
        // NewProgress returns a bar ranging 0 to 100, so each health row takes a percentage; for
        // example 3 warnings out of 12 monitors maps to 25.
        DashboardMonitorOkProgress = NewProgress();
        DashboardMonitorWarnRowText = NewText();
        DashboardMonitorWarnProgress = NewProgress();
        DashboardMonitorCritRowText = NewText();
        DashboardMonitorCritProgress = NewProgress();
        DashboardMonitorUnknownRowText = NewText();
        DashboardMonitorUnknownProgress = NewProgress();
        DashboardMonitorDisabledRowText = NewText();
        DashboardMonitorDisabledProgress = NewProgress();
        // SideBySide puts the donut in an auto column and the five status rows (ok, warn,
        // critical, unknown, disabled) in a star column.
        var monitorHealthCard = Card(SideBySide(
            Donut(DashboardMonitorDonutCanvas, DashboardMonitorDonutTotalText, DashboardMonitorDonutCaptionText),
            Stack(
                DashboardHealthSummaryText,
                DashboardMonitorOkRowText, DashboardMonitorOkProgress,
                DashboardMonitorWarnRowText, DashboardMonitorWarnProgress,
                DashboardMonitorCritRowText, DashboardMonitorCritProgress,
                DashboardMonitorUnknownRowText, DashboardMonitorUnknownProgress,
                DashboardMonitorDisabledRowText, DashboardMonitorDisabledProgress)));

        DashboardAgentDonutCanvas = new Canvas { Width = 120, Height = 120 };
        DashboardAgentDonutTotalText = new TextBlock { FontSize = 20, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center };
        DashboardAgentDonutCaptionText = new TextBlock { TextAlignment = TextAlignment.Center };
        DashboardAgentSummaryText = NewText();
        DashboardAgentOnlineRowText = NewText();
        DashboardAgentOnlineProgress = NewProgress();
        DashboardAgentStaleRowText = NewText();
        DashboardAgentStaleProgress = NewProgress();
        DashboardAgentOfflineRowText = NewText();
        DashboardAgentOfflineProgress = NewProgress();
        // Same layout as the monitor health card, with three rows: online, stale and offline.
        var agentHealthCard = Card(SideBySide(
            Donut(DashboardAgentDonutCanvas, DashboardAgentDonutTotalText, DashboardAgentDonutCaptionText),
            Stack(
                DashboardAgentSummaryText,
                DashboardAgentOnlineRowText, DashboardAgentOnlineProgress,
                DashboardAgentStaleRowText, DashboardAgentStaleProgress,
                DashboardAgentOfflineRowText, DashboardAgentOfflineProgress)));

        LimitsGraphTitle = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        LimitsGraphSubtitle = NewText();
        LimitMonitorsText = NewText();
        LimitMonitorsProgress = NewProgress();
        LimitMonitorsLeftText = NewText();
        LimitAgentsText = NewText();
        LimitAgentsProgress = NewProgress();
        LimitAgentsLeftText = NewText();
        LimitUsersText = NewText();
        LimitUsersProgress = NewProgress();
        LimitUsersLeftText = NewText();
        LimitChildOrgsText = NewText();
        LimitChildOrgsProgress = NewProgress();
        LimitChildOrgsLeftText = NewText();
        // Each of the four limits gives a text line, a 0 to 100 bar and a remaining-count line, in
        // the order monitors, agents, users, child organisations.
        QuotaSummaryBars = Stack(
            LimitMonitorsText, LimitMonitorsProgress, LimitMonitorsLeftText,
            LimitAgentsText, LimitAgentsProgress, LimitAgentsLeftText,
            LimitUsersText, LimitUsersProgress, LimitUsersLeftText,
            LimitChildOrgsText, LimitChildOrgsProgress, LimitChildOrgsLeftText);
        // The limits card wraps title, subtitle and the quota stack; the stack is also kept in
        // QuotaSummaryBars so it can be reached on its own.
        var limitsCard = Card(Stack(
            LimitsGraphTitle,
            LimitsGraphSubtitle,
            QuotaSummaryBars));

        LimitUsageBreakdownTitleText = new TextBlock { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        LimitUsageBreakdownScopeText = NewText();
        LimitUsageBreakdownSummaryText = NewText();
        // The breakdown rows list and its empty text sit in the same stack, so showing one and
        // hiding the other happens by changing their visibility.
        LimitUsageBreakdownRowsList = new ItemsControl();
        LimitUsageBreakdownEmptyText = NewText();
        LimitUsageBreakdownPanel = Card(Stack(
            LimitUsageBreakdownTitleText,
            LimitUsageBreakdownScopeText,
            LimitUsageBreakdownSummaryText,
            LimitUsageBreakdownRowsList,
            LimitUsageBreakdownEmptyText));

        // These three buttons switch tabs through their handlers and are not kept in fields.
        var viewButtons = Row(
            NewButton("View alerts", ViewAlertsTabButton_Click),
            NewButton("View monitors", ViewMonitorsTabButton_Click),
            NewButton("View agents", ViewAgentsTabButton_Click));

        // The organisation link buttons live in one card stored as OrgAdminWebLinksPanel, so all
        // three can be hidden together.
        OrgAdminWebLinksPanel = Card(Row(
            NewButton("Organisation alerts", OpenOrgAlertsButton_Click),
            NewButton("Organisation agents", OpenOrgAgentsButton_Click),
            NewButton("Organisation logs", OpenOrgLogsButton_Click)));

        return new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(8),
            Content = Stack(
                Wrap(Chip(DashboardPageScopeRibbonText), Chip(DashboardPageAccessRibbonText)),
                accountCard,
                scopeCard,
                DashboardSummaryToggleButton,
                DashboardMetricCardsPanel,
                DashboardOrgHealthDrilldownPanel,
                monitorHealthCard,
                agentHealthCard,
                limitsCard,
                LimitUsageBreakdownPanel,
                viewButtons,
                OrgAdminWebLinksPanel)
        };
    }

    /// <summary>
    /// Builds the About tab: a version row and a row with two link buttons; its top-level stack has
    /// no ScrollViewer.
    /// </summary>
    private UIElement BuildAboutTab()
    {
        AboutVersionValueText = NewText();
        AboutVersionValueText.VerticalAlignment = VerticalAlignment.Center;
        var versionLabel = Caption("Version");
        // The right margin of 8 separates the Version caption from the value text in the same row.
        versionLabel.Margin = new Thickness(0, 0, 8, 0);

        return Stack(
            Row(versionLabel, AboutVersionValueText),
            Row(
                NewButton("Open Talvoza", OpenTalvozaButton_Click),
                NewButton("Willow", FooterWillowLink_Click)));
    }

    /// <summary>
    /// Sets the Grid.Row and Grid.Column attached properties and returns the same element, so it
    /// can be used inline inside Children.Add; the values only take effect once the element sits in
    /// a Grid.
    /// </summary>
    private static T Place<T>(T element, int row, int column) where T : UIElement
    {
        Grid.SetRow(element, row);
        Grid.SetColumn(element, column);
        return element;
    }

    /// <summary>
    /// Makes a two-row grid: the header sizes to its content and the body takes all remaining
    /// height, which gives lists a bounded height so they scroll themselves.
    /// </summary>
    private static Grid HeaderAndBody(UIElement header, UIElement body)
    {
        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        grid.Children.Add(Place(header, 0, 0));
        grid.Children.Add(Place(body, 1, 0));
        return grid;
    }

    /// <summary>
    /// Makes a one-row grid whose left part sizes to its content and whose right part fills the
    /// remaining width.
    /// </summary>
    private static Grid SideBySide(UIElement left, UIElement right)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.Children.Add(Place(left, 0, 0));
        grid.Children.Add(Place(right, 0, 1));
        return grid;
    }

    /// <summary>
    /// Stacks the canvas and a centred text stack in the same single cell of a 120 by 120 grid; the
    /// text is added second, so it draws above the canvas.
    /// </summary>
    private static Grid Donut(Canvas canvas, TextBlock total, TextBlock caption)
    {
        var grid = new Grid { Width = 120, Height = 120, Margin = new Thickness(0, 0, 16, 0) };
        grid.Children.Add(canvas);
        var centre = Stack(total, caption);
        centre.HorizontalAlignment = HorizontalAlignment.Center;
        centre.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(centre);
        return grid;
    }

    /// <summary>
    /// Adds the children in argument order to a new vertical StackPanel; an element can have only
    /// one logical parent, so passing one already inside another panel makes WPF throw an
    /// InvalidOperationException.
    /// </summary>
    private static StackPanel Stack(params UIElement[] children)
    {
        var panel = new StackPanel();
        foreach (var child in children)
        {
            panel.Children.Add(child);
        }
        return panel;
    }

    /// <summary>
    /// Reuses Stack, then turns it horizontal and sets a top margin of 2 and bottom margin of 6,
    /// replacing any margin the stack had.
    /// </summary>
    private static StackPanel Row(params UIElement[] children)
    {
        var panel = Stack(children);
        panel.Orientation = Orientation.Horizontal;
        panel.Margin = new Thickness(0, 2, 0, 6);
        return panel;
    }

    /// <summary>
    /// Same as Stack but with a WrapPanel, so children flow onto new lines when space runs out,
    /// with the same 2 and 6 vertical margins as Row.
    /// </summary>
    private static WrapPanel Wrap(params UIElement[] children)
    {
        var panel = new WrapPanel { Margin = new Thickness(0, 2, 0, 6) };
        foreach (var child in children)
        {
            panel.Children.Add(child);
        }
        return panel;
    }

    /// <summary>
    /// A 1-pixel light gray border with 10 of padding, corner radius 6 and 8 below; with no
    /// Background set, the padding area passes clicks through to what lies under it.
    /// </summary>
    private static Border Card(UIElement child) => new Border
    {
        Child = child,
        Padding = new Thickness(10),
        Margin = new Thickness(0, 0, 0, 8),
        CornerRadius = new CornerRadius(6),
        BorderThickness = new Thickness(1),
        BorderBrush = Brushes.LightGray
    };

    /// <summary>
    /// Hooks MouseLeftButtonUp rather than a Click event, since Border has none; clicks register
    /// where the child content or the border line is drawn.
    /// </summary>
    private static Border ClickCard(UIElement child, MouseButtonEventHandler click)
    {
        var card = Card(child);
        card.Cursor = Cursors.Hand;
        card.MouseLeftButtonUp += click;
        return card;
    }

    /// <summary>
    /// A corner radius of 10 on a short, single-line text gives the rounded pill shape used for
    /// ribbons and brief chips.
    /// </summary>
    private static Border Chip(TextBlock text) => new Border
    {
        Child = text,
        Padding = new Thickness(8, 2, 8, 2),
        Margin = new Thickness(0, 0, 6, 6),
        CornerRadius = new CornerRadius(10),
        BorderThickness = new Thickness(1),
        BorderBrush = Brushes.LightGray
    };

    /// <summary>
    /// A 3-pixel strip with no Background, so it draws nothing until code gives it a brush.
    /// </summary>
    private static Border Accent() => new Border
    {
        Height = 3,
        CornerRadius = new CornerRadius(2),
        Margin = new Thickness(0, 0, 0, 6)
    };

    /// <summary>
    /// A corner radius of 14, half of the 28-pixel side, makes the badge a circle; icon may be
    /// null, leaving the badge empty.
    /// </summary>
    private static Border IconBadge(UIElement? icon) => new Border
    {
        Child = icon,
        Width = 28,
        Height = 28,
        CornerRadius = new CornerRadius(14),
        HorizontalAlignment = HorizontalAlignment.Left,
        Margin = new Thickness(0, 0, 0, 6)
    };

    /// <summary>
    /// Every plain text in the layout comes from here, so all of them wrap rather than clip.
    /// </summary>
    private static TextBlock NewText() => new TextBlock { TextWrapping = TextWrapping.Wrap };

    /// <summary>
    /// Semibold, wrapping heading text with 4 above and 2 below.
    /// </summary>
    private static TextBlock Caption(string text) => new TextBlock
    {
        Text = text,
        FontWeight = FontWeights.SemiBold,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 4, 0, 2)
    };

    /// <summary>
    /// Creates the button and attaches the click handler, so the handler is live as soon as this
    /// returns.
    /// </summary>
    private static Button NewButton(string content, RoutedEventHandler click)
    {
        var button = new Button { Content = content, Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 0, 6, 6) };
        button.Click += click;
        return button;
    }

    /// <summary>
    /// Attaches the same handler to Checked and Unchecked, so it runs on each toggle; Indeterminate
    /// is not hooked.
    /// </summary>
    private static CheckBox NewCheck(string content, RoutedEventHandler changed)
    {
        var check = new CheckBox { Content = content, Margin = new Thickness(0, 2, 8, 2) };
        check.Checked += changed;
        check.Unchecked += changed;
        return check;
    }

    /// <summary>
    /// Bars range from 0 to 100, so callers pass percentages; a value of 40 fills 40 percent of the
    /// 8-pixel-high bar.
    /// </summary>
    private static ProgressBar NewProgress() => new ProgressBar
    {
        Height = 8,
        Minimum = 0,
        Maximum = 100,
        Margin = new Thickness(0, 2, 0, 6)
    };
}
