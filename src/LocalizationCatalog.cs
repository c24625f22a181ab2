/*
 * Turns a piece of already-translated text back into the resource key that produced it. Keys names
 * every string the map covers. When the type is initialised, BuildReverse asks the resource
 * manager for each key in each of the four cultures and records every non-blank text against its
 * key in one frozen, ordinal-compared dictionary held in Reverse. TryGetKey then answers lookups
 * against that map. All state is static and readonly and is filled once, so the order in which the
 * fields are declared decides whether the build can see its inputs. TemplateKeys sits alongside
 * and takes no part in building the map.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace ZendaTec;

/// <summary>
/// A static class whose state lives entirely in static readonly field initialisers. With no
/// explicit static constructor, the runtime may run those initialisers at or before the first
/// access to a static field. If BuildReverse throws during that step, the type initialiser fails
/// and every later use of the class throws TypeInitializationException. That includes reading Keys
/// or TemplateKeys, not only calling TryGetKey, so a resource problem shows up wherever the class
/// is first touched.
/// </summary>
public static class LocalizationCatalog
{
    /// <summary>
    /// Looks the text up in Reverse with an exact ordinal match, so case, accents and surrounding
    /// whitespace must all agree. A value with one trailing space will not match the stored text.
    /// Text in any of the four cultures resolves to the same key: the de-DE wording of a key
    /// returns that key just as its en-GB wording does. On a miss the method returns false and key
    /// is left null even though it is declared non-nullable, because the null-forgiving operator
    /// only silences the compiler. Callers must test the return value before using key.
    /// </summary>
    public static bool TryGetKey(string value, out string key) => Reverse.TryGetValue(value, out key!);

    /// <summary>
    /// Builds the text-to-key map once, during type initialisation. In the result, each value is a
    /// name from Keys, and each dictionary key is a non-blank string returned by the resource
    /// manager for one of the cultures. The map holds at most Keys.Length times Cultures.Length
    /// entries, and fewer whenever texts repeat across cultures or across keys. It reads Keys,
    /// Cultures and ResourceManager, so those fields must already be assigned when this runs.
    /// </summary>
    private static FrozenDictionary<string, string> BuildReverse()
    {
        // A mutable scratch dictionary, used only while collecting entries and discarded once the
        // frozen copy exists. The ordinal comparer makes duplicate detection here use the same
        // exact, case-sensitive rule that lookups use later. Because of that, which key wins a
        // clash is decided under the same comparison a caller's lookup will apply.
        var reverse = new Dictionary<string, string>(StringComparer.Ordinal);
        // Keys is the outer loop, so its order settles clashes. If an earlier key and a later key
        // both yield the text "X" in any culture, the earlier key is added first and the later
        // TryAdd does nothing. TryGetKey("X") then returns the earlier key. Reordering Keys can
        // therefore change which key a shared text resolves to.
        foreach (var key in Keys)
        {
            // The order of Cultures has no effect on the result. Every culture of one key is
            // processed before the next key starts, and a repeat of the same text for the same key
            // maps to that same key anyway. Only the key order above decides between different
            // keys that share a text.
            foreach (var culture in Cultures)
            {
                // The ResourceManager's usual fallback applies here. When a culture has no entry
                // for the key, the lookup walks to parent and neutral resources, so the fallback
                // text comes back. That text is normally already in the map from an earlier
                // culture, and TryAdd leaves it unchanged. When the key exists in no resource set
                // at all, the call returns null.
                var value = ResourceManager.GetString(key, culture);
                // Null, empty and whitespace-only results are skipped, so a missing or blank
                // translation never becomes a text that maps back to a key. TryAdd is used instead
                // of Add because repeated texts are expected across cultures and keys. Add would
                // throw ArgumentException on the first duplicate and abort the whole type
                // initialisation, while TryAdd keeps the first entry and moves on.
                if (!string.IsNullOrWhiteSpace(value)) reverse.TryAdd(value, key);
            }
        }
        // Copies the collected entries into an immutable, read-optimised dictionary, again with
        // the ordinal comparer so lookups stay exact and case-sensitive. The extra freezing cost
        // is paid once at initialisation. After that, concurrent TryGetKey calls share the one
        // immutable map and need no locking. The scratch dictionary goes out of scope here and is
        // never exposed.
        return reverse.ToFrozenDictionary(StringComparer.Ordinal);
    }

    /// <summary>
    /// The set of key names the reverse map covers, and its order matters: where two keys share a
    /// text, the earlier one in this list wins. A key left out of the list can never be returned by
    /// TryGetKey, even if the resources contain it. A listed key with no resource text is silently
    /// skipped. The field is readonly but the array is not, so callers could reassign elements.
    /// Reverse has already been built from the contents at initialisation and will not change.
    /// </summary>
    public static readonly string[] Keys =
    {
        "Xaml_001", "Xaml_002", "Xaml_003", "Xaml_004", "Xaml_005", "Xaml_006", "Xaml_007", "Xaml_008", "Xaml_009", "Xaml_010",
        "Xaml_011", "Xaml_012", "Xaml_013", "Xaml_014", "Xaml_015", "Xaml_016", "Xaml_017", "Xaml_018", "Xaml_019", "Xaml_020",
        "Xaml_021", "Xaml_022", "Xaml_023", "Xaml_024", "Xaml_025", "Xaml_026", "Xaml_027", "Xaml_028", "Xaml_029", "Xaml_030",
        "Xaml_031", "Xaml_032", "Xaml_033", "Xaml_034", "Xaml_035", "Xaml_036", "Xaml_037", "Xaml_038", "Xaml_039", "Xaml_040",
        "Xaml_041", "Xaml_042", "Xaml_043", "Xaml_044", "Xaml_045", "Xaml_046", "Xaml_047", "Xaml_048", "Xaml_049", "Xaml_050",
        "Xaml_051", "Xaml_052", "Xaml_053", "Xaml_054", "Xaml_055", "Xaml_056", "Xaml_057", "Xaml_058", "Xaml_059", "Xaml_060",
        "Xaml_061", "Xaml_062", "Xaml_063", "Xaml_064", "Xaml_065", "Xaml_066", "Xaml_067", "Xaml_068", "Xaml_069", "Xaml_070",
        "Xaml_071", "Xaml_072", "Xaml_073", "Xaml_074", "Xaml_075", "Xaml_076", "Xaml_077", "Xaml_078", "Xaml_079", "Xaml_080",
        "Xaml_081", "Xaml_082", "Xaml_083", "Xaml_084", "Xaml_085", "Xaml_086", "Xaml_087", "Xaml_088", "Xaml_089", "Xaml_090",
        "Xaml_091", "Xaml_092", "Xaml_093", "Xaml_094", "Xaml_095", "Xaml_096", "Xaml_097", "Xaml_098", "Xaml_099", "Xaml_100",
        "Xaml_101", "Xaml_102", "Xaml_103", "Xaml_104", "Xaml_105", "Xaml_106", "Xaml_107", "Xaml_108", "Xaml_109", "Xaml_110",
        "Xaml_111", "Xaml_112", "Xaml_113", "Xaml_114", "Xaml_115", "Xaml_116", "Xaml_117", "Xaml_118", "Xaml_119", "Xaml_120",
        "Xaml_121", "Xaml_122", "Xaml_123", "Xaml_124", "Xaml_125", "Xaml_126", "Xaml_127", "Xaml_128", "Xaml_129", "Xaml_130",
        "Xaml_131", "Xaml_132", "Xaml_133", "Xaml_134", "Xaml_135", "Xaml_136", "Xaml_137", "Xaml_138", "Xaml_139", "Xaml_140",
        "Xaml_141", "Xaml_142", "Xaml_143", "Xaml_144", "Xaml_145", "Xaml_146", "Xaml_147", "Xaml_148", "Xaml_149", "Xaml_150",
        "Xaml_151", "Xaml_152", "Xaml_153", "Xaml_154", "Xaml_155", "Xaml_156", "Xaml_157", "Xaml_158", "Xaml_159", "Xaml_160",
        "Xaml_161", "Xaml_162", "Xaml_163", "Xaml_164", "Xaml_165", "Xaml_166", "Xaml_167", "Xaml_168", "Xaml_169", "Xaml_170",
        "Xaml_171", "Xaml_172", "Xaml_173", "Xaml_174", "Xaml_175", "Xaml_176", "Xaml_177", "Xaml_178", "Xaml_179", "Xaml_180",
        "Xaml_181", "Xaml_182", "Xaml_183", "Xaml_184", "Xaml_185", "Xaml_186", "Xaml_187", "Xaml_188", "Xaml_189", "Xaml_190",
        "Xaml_191", "Xaml_192", "Xaml_193", "Xaml_194", "Xaml_195", "Xaml_196", "Xaml_197", "Xaml_198", "Xaml_199", "Xaml_200",
        "Xaml_201", "Xaml_202", "Xaml_203", "Xaml_204", "Xaml_205", "Xaml_206", "Xaml_207", "Xaml_208", "Xaml_209", "Xaml_210",
        "Xaml_211", "Xaml_212", "Xaml_213", "Xaml_214", "Xaml_215", "Xaml_216", "Xaml_217", "Xaml_218", "Xaml_219", "Xaml_220",
        "Xaml_221", "Xaml_222", "Xaml_223", "Xaml_224", "Xaml_225", "Xaml_226", "Xaml_227", "Xaml_228", "Xaml_229", "Xaml_230",
        "Xaml_231", "Xaml_232", "Xaml_233", "Xaml_234", "Xaml_235", "Xaml_236", "Xaml_237", "Xaml_238", "Xaml_239", "Xaml_240",
        "Xaml_241", "Xaml_242", "Xaml_243", "Xaml_244", "Xaml_245", "Xaml_246", "Xaml_247", "Xaml_248", "Xaml_249", "Xaml_250",
        "Xaml_251", "Xaml_252", "Xaml_253", "Xaml_254", "Xaml_255", "Xaml_256", "Xaml_257", "Xaml_258", "Xaml_259", "Xaml_260",
        "Xaml_261", "Xaml_262", "Xaml_263", "Xaml_264", "Xaml_265", "Xaml_266", "Xaml_267", "Xaml_268", "Xaml_269", "Xaml_270",
        "Xaml_271", "Xaml_272", "Xaml_273", "Xaml_274", "Xaml_275", "Xaml_276", "Xaml_277", "Xaml_278", "Xaml_279", "Xaml_280",
        "Xaml_281", "Xaml_282", "Xaml_283", "Xaml_284", "Xaml_285", "Xaml_286", "Xaml_287", "Xaml_288", "Xaml_289", "Xaml_290",
        "Xaml_291", "Xaml_292", "Xaml_293", "Xaml_294", "Xaml_295", "Xaml_296", "Xaml_297", "Xaml_298", "Xaml_299", "Xaml_300",
        "Xaml_301", "Xaml_302", "Xaml_303", "Xaml_304", "Xaml_305", "Xaml_306", "Xaml_307", "Xaml_308", "Xaml_309", "Xaml_310",
        "Xaml_311", "Xaml_312", "Xaml_313", "Xaml_314", "Xaml_315", "Xaml_316", "Xaml_317", "Xaml_318", "Xaml_319", "Xaml_320",
        "Xaml_321", "Xaml_322", "Xaml_323", "Xaml_324", "Xaml_325",
        "App_AlreadyRunning_Message", "App_AlreadyRunning_Title", "App_StartupError_Message", "App_StartupError_Title", "App_RuntimeError_Message",
        "Tray_OpenApp", "Tray_OpenWeb", "Tray_About", "Tray_Exit", "Tray_StillWatching",
        "Language_Header", "Language_Description", "Language_Save", "Language_ProfileSource", "Language_Loading", "Language_Saved", "Language_SaveFailed", "Language_ProfileUnavailable",
        "Language_English", "Language_French", "Language_Spanish", "Language_German",
        "Common_UnknownError", "Common_UnknownUser", "Common_NotReported", "Common_NotAvailable", "Common_Connected", "Common_Loading", "Common_Saving", "Common_Yes", "Common_No",
        "Session_EmailPasswordRequired", "Session_SigningIn", "Session_SignInFailed", "Session_RestoreFailed", "Session_SavedSessionCouldNotBeUsed", "Session_StartupRefreshFailed",
        "Session_RestoredSummary", "Session_SignedInSummary", "Session_RestoredGuidance", "Session_SignedInGuidance", "Session_ConnectedPoll", "Session_EmailNotReturned",
        "Update_Checking", "Update_LatestVersion", "Update_NoNotes", "Update_NoLongerSupported", "Update_RequiredStatus", "Update_AvailableStatus", "Update_NoDownload", "Update_RequiredTitle",
        "Feed_Error", "LastSync_Failed", "LastSync_FeedOk", "LastSync_ActiveHistory", "NextRefresh_About", "NextRefresh_Paused",
        "Inventory_CouldNotLoadMonitors", "Inventory_CouldNotLoadAgents", "Monitor_CouldNotLoadDetails", "Monitor_LoadingDetails", "Monitor_DetailMissing",
        "Team_MarkedRead", "Team_CouldNotMarkRead", "Team_ImportantMessage", "Team_NewMessage",
        "Action_LoadingLive", "Action_LiveLoaded", "Action_DetailUnavailable", "Action_NoDetail", "Action_AcknowledgementRemoved", "Action_NotificationsResumed", "Action_SharedNoteAdded",
        "Action_AlertSummaryCopied", "Action_Failed", "Action_Completed",
        "Notification_AlertRecovered", "Notification_Alert", "Notification_CriticalAlert", "Notification_WarningAlert", "Notification_CriticalMonitor", "Notification_WarningMonitor",
        "Notification_NewActiveIncident", "Notification_CriticalEscalation", "Notification_NewProblemMonitor", "Notification_MonitorCriticalEscalation", "Notification_ProblemChanged",
        "Common_ShowSummary", "Common_HideSummary", "Common_ShowHeader", "Common_HideHeader", "Common_SelectedOwner", "Common_Last24Hours", "Common_User", "Common_Superadmin",
        "Common_OrganisationAdmin", "Common_OrganisationOwner", "Common_SuperAccess", "Common_NoOrgReturned",
        "Startup_On", "Startup_OffManual", "Update_RequiredDialog", "Update_DownloadLatest",
        "Dialog_CloseTitle", "Dialog_CloseStillFailing", "Dialog_CloseHealthy", "Dialog_ActionRejected", "Dialog_SharedNoteSaved_Message", "Dialog_SharedNoteSaved_Title", "Dialog_CopyFailed",
        "Dialog_StartupSettingFailed", "Dialog_AboutTitle", "Dialog_AboutMessage",
        "FileDialog_ChooseSound", "FileDialog_SoundFilter",
        "Action_TypeNoteFirst", "Action_NoteAlreadySaved", "Action_SavingSharedNote", "Action_SelectAlertFirstCopy", "Action_CopyFailedStatus", "Action_SignedOutRevoked",
        "Dyn_005", "Dyn_014", "Dyn_016", "Dyn_017", "Dyn_018", "Dyn_019", "Dyn_020", "Dyn_021", "Dyn_022", "Dyn_023",
        "Dyn_024", "Dyn_025", "Dyn_026", "Dyn_027", "Dyn_028", "Dyn_029", "Dyn_030", "Dyn_031",
        "Dyn_038", "Dyn_039", "Dyn_040", "Dyn_041", "Dyn_042", "Dyn_043", "Dyn_044", "Dyn_045", "Dyn_046", "Dyn_047",
        "Dyn_048", "Dyn_049", "Dyn_050", "Dyn_051", "Dyn_052", "Dyn_053", "Dyn_054", "Dyn_055", "Dyn_056", "Dyn_057",
        "Dyn_058", "Dyn_059", "Dyn_060", "Dyn_061", "Dyn_062", "Dyn_063", "Dyn_064", "Dyn_065", "Dyn_066",
        "Dyn_068", "Dyn_069", "Dyn_070", "Dyn_071", "Dyn_072", "Dyn_073", "Dyn_074", "Dyn_075", "Dyn_076", "Dyn_077", "Dyn_078",
        "Dyn_088", "Dyn_089", "Dyn_090", "Dyn_091", "Dyn_092", "Dyn_093", "Dyn_094", "Dyn_095", "Dyn_096", "Dyn_097",
        "Dyn_098", "Dyn_099", "Dyn_100", "Dyn_101", "Dyn_102", "Dyn_103", "Dyn_104", "Dyn_105", "Dyn_106", "Dyn_107",
        "Dyn_108", "Dyn_109", "Dyn_110", "Dyn_111", "Dyn_112", "Dyn_113", "Dyn_114", "Dyn_115", "Dyn_116", "Dyn_117",
        "Dyn_118", "Dyn_119", "Dyn_120", "Dyn_121", "Dyn_122", "Dyn_123", "Dyn_124", "Dyn_125", "Dyn_126", "Dyn_127",
        "Dyn_128", "Dyn_129", "Dyn_130", "Dyn_131", "Dyn_132", "Dyn_133", "Dyn_134", "Dyn_135", "Dyn_136", "Dyn_137",
        "Dyn_140", "Dyn_141", "Dyn_142", "Dyn_143", "Dyn_144", "Dyn_145", "Dyn_146", "Dyn_147",
        "Dyn_150", "Dyn_151", "Dyn_157", "Dyn_160", "Dyn_161", "Dyn_162",
        "Dyn_166", "Dyn_167", "Dyn_168", "Dyn_169", "Dyn_170", "Dyn_171", "Dyn_172", "Dyn_173", "Dyn_174", "Dyn_175",
        "Dyn_176", "Dyn_177", "Dyn_178", "Dyn_179", "Dyn_180", "Dyn_181", "Dyn_182", "Dyn_183", "Dyn_184", "Dyn_185",
        "Dyn_186", "Dyn_187", "Dyn_188", "Dyn_189", "Dyn_190", "Dyn_191", "Dyn_192", "Dyn_193", "Dyn_194", "Dyn_195",
        "Dyn_197", "Dyn_200",
        "Dyn_208", "Dyn_209", "Dyn_210", "Dyn_211", "Dyn_212", "Dyn_213", "Dyn_214", "Dyn_215",
        "Dyn_218", "Dyn_219", "Dyn_220", "Dyn_221", "Dyn_222", "Dyn_223", "Dyn_224", "Dyn_225", "Dyn_226", "Dyn_227",
        "Dyn_228", "Dyn_229", "Dyn_230", "Dyn_231", "Dyn_232", "Dyn_233", "Dyn_234", "Dyn_235", "Dyn_236", "Dyn_237",
        "Dyn_238", "Dyn_239", "Dyn_240", "Dyn_241", "Dyn_242", "Dyn_243", "Dyn_244", "Dyn_245", "Dyn_246", "Dyn_247",
        "Dyn_248", "Dyn_249", "Dyn_250", "Dyn_251", "Dyn_252", "Dyn_253", "Dyn_254", "Dyn_255", "Dyn_256", "Dyn_257",
        "Dyn_258", "Dyn_259", "Dyn_260", "Dyn_261", "Dyn_262", "Dyn_263", "Dyn_264", "Dyn_265", "Dyn_266", "Dyn_267",
        "Dyn_268", "Dyn_269", "Dyn_270", "Dyn_271", "Dyn_272", "Dyn_273", "Dyn_274", "Dyn_275", "Dyn_276", "Dyn_277",
        "Dyn_278", "Dyn_279", "Dyn_280", "Dyn_281", "Dyn_282", "Dyn_283", "Dyn_284", "Dyn_285", "Dyn_286", "Dyn_287",
        "Dyn_288", "Dyn_289", "Dyn_290", "Dyn_291", "Dyn_292", "Dyn_293", "Dyn_294", "Dyn_295", "Dyn_296", "Dyn_297",
        "Dyn_298", "Dyn_299", "Dyn_300", "Dyn_301", "Dyn_302", "Dyn_303", "Dyn_304", "Dyn_305", "Dyn_306", "Dyn_307",
        "Dyn_308", "Dyn_309", "Dyn_310", "Dyn_311", "Dyn_312", "Dyn_313", "Dyn_314", "Dyn_315", "Dyn_316", "Dyn_317",
        "Dyn_318", "Dyn_319", "Dyn_320", "Dyn_321", "Dyn_322", "Dyn_323", "Dyn_324", "Dyn_325", "Dyn_326", "Dyn_327",
        "Dyn_328", "Dyn_329", "Dyn_330", "Dyn_331", "Dyn_332", "Dyn_333", "Dyn_334", "Dyn_335", "Dyn_336", "Dyn_337",
        "Dyn_338", "Dyn_339", "Dyn_340", "Dyn_341", "Dyn_342", "Dyn_343", "Dyn_344", "Dyn_345", "Dyn_346", "Dyn_347",
        "Dyn_348", "Dyn_349", "Dyn_350", "Dyn_351", "Dyn_352", "Dyn_353", "Dyn_354", "Dyn_355", "Dyn_356", "Dyn_357",
        "Dyn_358", "Dyn_359", "Dyn_360", "Dyn_361", "Dyn_362", "Dyn_363", "Dyn_364", "Dyn_365", "Dyn_366", "Dyn_367",
        "Dyn_368", "Dyn_369", "Dyn_370", "Dyn_371", "Dyn_372", "Dyn_373", "Dyn_374", "Dyn_375", "Dyn_376", "Dyn_377",
        "Dyn_378", "Dyn_379", "Dyn_380", "Dyn_381",
        "Tpl_CountActiveIncidents", "Tpl_CountVisibleMonitors", "Tpl_CountVisibleAgents", "Tpl_CountMonitors", "Tpl_CountAgents", "Tpl_ShowingMonitors", "Tpl_ShowingAgents", "Tpl_Filter",
        "Tpl_IncidentsActive", "Tpl_AlertsActive", "Tpl_MonitorsVisible", "Tpl_AgentsVisible", "Tpl_History", "Tpl_Timezone", "Tpl_Organisation", "Tpl_Scope", "Tpl_Access", "Tpl_Owner",
        "Tpl_Status", "Tpl_Source", "Tpl_Target", "Tpl_Interface", "Tpl_Receive", "Tpl_Transmit", "Tpl_State", "Tpl_Device", "Tpl_Note", "Tpl_InitialAlert", "Tpl_LastRun",
        "Tpl_TimesShownIn", "Tpl_Error", "Tpl_SnoozedUntil", "Tpl_ActionBy", "Tpl_RecentResult",
        "Update_DownloadUpdate", "Sound_DefaultTooltip", "Notification_Policy", "Notification_QuietRange", "Notification_MonitorBody",
        "Action_CloseNoteFailing", "Action_CloseNoteHealthy", "Action_CloseCurrentIncident", "Action_SaveSharedNote", "Action_SharedNoteReloading", "Action_AcceptedReloading",
        "Action_SharedNoteDetail", "Action_ConfirmedDetail", "Action_IncidentClosedStillFailing", "Action_CopiedIncident", "Action_SendingRequest", "Action_SendingSnooze",
        "Team_Message", "Team_Important", "Team_YourTeam", "Team_MetaOne", "Team_MetaMany", "Team_OpenToRead", "Team_UnreadMessage", "Team_OpenMarkRead", "Team_UnreadCount",
        "ApiNote_Acknowledged", "ApiNote_Unacknowledged", "ApiNote_NotificationsResumed", "ApiNote_NotificationsSnoozed",
        "Extra_NoDetailLoaded", "Extra_CurrentLevel", "Extra_Summary", "Extra_Source", "Extra_LinuxInterfaceDown", "Extra_Interface", "Extra_Receive", "Extra_Transmit", "Extra_State",
        "Extra_WindowsUpdateScanFailedStem", "Extra_Battery", "Extra_Cycles", "Extra_Condition", "Extra_Power", "Extra_Charging", "Extra_RunningOnBattery", "Extra_Event", "Extra_Evidence",
        "Extra_WindowsUpdate", "Extra_Counted", "Extra_Security", "Extra_CanIgnore", "Extra_CanUnignore", "Extra_Categories", "Extra_Information", "Extra_RefreshState",
        "Extra_LaterThanEstimate", "Extra_Monitor", "Extra_OverviewUnavailable", "Extra_TimeZone", "Extra_LoadMonitorDetailsFailed", "Extra_LoadMonitorsFailed", "Extra_LoadAgentsFailed",
        "Extra_Incident", "Extra_OpenedFromNotification", "Extra_OpenedNotificationLive", "Extra_StoredOnAlert", "Extra_On", "Extra_SharedNote", "Extra_Until", "Extra_Channel",
        "Extra_MonitorType", "Extra_TimesShownIn", "Extra_AlertSelected", "Extra_IncidentClosedAttention", "Extra_Snoozing", "Extra_Error",
        "Tpl_SignInFailed", "Tpl_ConnectedRefresh", "Tpl_FeedError", "Tpl_Minutes", "Tpl_MinutesShort", "Session_WaitingForFirstSync",
        "WindowsUpdates_PendingOne", "WindowsUpdates_PendingMany", "WindowsUpdates_IgnoredOne", "WindowsUpdates_IgnoredMany", "WindowsUpdates_InstallOne", "WindowsUpdates_InstallMany",
        "WindowsUpdates_RestartOne", "WindowsUpdates_RestartMany", "WindowsUpdates_ImportantOne", "WindowsUpdates_ImportantMany", "WindowsUpdates_SecurityOne", "WindowsUpdates_SecurityMany",
        "Common_Unknown", "Common_Disabled", "Common_Online", "Common_Stale", "Common_Offline", "Common_Users", "Common_UsersLower", "Common_ChildOrganisations",
        "Common_ChildOrganisationsLower", "Common_Account",
        "Runtime_AndMore", "Runtime_RoleLine", "Runtime_ScopeLine", "Runtime_OrganisationsLine", "Runtime_IncidentControlsLine", "Runtime_MonitorManagementWeb",
        "Runtime_ScopeDetailAccount", "Runtime_ScopeDetailMine", "Runtime_ScopeDetailOrganisation", "Runtime_ScopeDetailAllOrganisations", "Runtime_PersonalAccessIn",
        "Runtime_AlertFilterSuffix", "Runtime_NoActiveIncidentsDetail", "Runtime_ChangeScopeHint", "Runtime_ScopeOwner", "Runtime_OwnedBySignedInSuffix", "Runtime_InScopeSuffix",
        "Runtime_AllOrganisationScopeSuffix", "Runtime_VisibleAccountSuffix", "Runtime_ShowingMonitorsForOwner", "Runtime_ShowingAgentsForOwner", "Runtime_ShowingAllMyActive",
        "Runtime_ShowingAllActive", "Runtime_ShowingMyActiveSubset", "Runtime_ShowingActiveSubset", "Runtime_ShowingAllMyActivity", "Runtime_ShowingAllActivity",
        "Runtime_ShowingMyActivitySubset", "Runtime_ShowingActivitySubset", "Runtime_NoActivityInView", "Runtime_NoActivityDetail", "Runtime_NextRefreshAbout",
        "Runtime_NextRefreshPaused", "Runtime_AutoRefreshStatus", "Runtime_AutoRefreshPausedStatus", "Runtime_MonitorSingular", "Runtime_MonitorsPlural", "Runtime_AgentSingular",
        "Runtime_AgentsPlural", "Runtime_Unacknowledge", "Runtime_Acknowledge", "Runtime_Snooze", "Runtime_CopySummary", "Runtime_RadarSummary", "Runtime_VersionValue",
        "Runtime_NoRuleProblems", "Runtime_NoRuleProblemCounts", "Runtime_NoRuleProblemTooltip", "Runtime_MonitorHealthSummary", "Runtime_MonitorHealthSummaryWithDisabled",
        "Runtime_AgentHealthSummary", "Runtime_HealthRowNone", "Runtime_HealthRowValue", "Runtime_AccountLimitsTitle", "Runtime_AccountLimitsSubtitle", "Runtime_UsageForScope",
        "Runtime_OrganisationNumber", "Runtime_Total", "Runtime_TotalMineOther", "Runtime_LimitCompactUnlimited", "Runtime_LimitCompactFinite", "Runtime_LimitUnavailable",
        "Runtime_LimitUsedUnlimited", "Runtime_LimitUsedFinite", "Runtime_LimitRemaining", "Runtime_FilteredToOrganisation", "Runtime_MonitorLoadingTitle",
        "Runtime_MonitorUnavailableTitle", "Runtime_MonitorDetailTitle", "Runtime_LoadMonitorDetailsFailed", "Runtime_MonitorCount", "Runtime_MonitorCountWithDisabled",
        "Runtime_AgentCount", "Runtime_CountActive", "Runtime_CountVisible", "Runtime_NeedAttention", "Runtime_AllVisibleMonitorsOk", "Runtime_OneMonitorNotOk",
        "Runtime_ManyMonitorsNotOk", "Runtime_AllVisibleAgentsOnline", "Runtime_OneAgentNeedsAttention", "Runtime_ManyAgentsNeedAttention",
        "Model_StatusOk", "Model_InAlertStateUpper", "Model_InAlertStateLower", "Model_AlertPill", "Model_IncidentPill", "Model_CurrentCheckHeadline", "Model_Monitor",
        "Model_Organisation", "Model_Rule", "Model_OrganisationUnknown", "Model_RuleUnknown", "Model_UnknownOwner", "Model_UnknownUser", "Model_AuthorisedUser", "Model_NameNumber",
        "Model_HyphenMonitorNumber", "Model_HyphenMonitorNumberLower", "Model_OrgRuleLine", "Model_OwnerWithValue", "Model_DayOne", "Model_DaysMany", "Model_HourOne",
        "Model_HoursMany", "Model_MinuteOne", "Model_MinutesMany", "Model_AcknowledgedBy", "Model_AcknowledgedByAt", "Model_SnoozedBy", "Model_AtTime", "Model_ForDuration",
        "Model_UntilTime", "Model_NoteBy", "Model_NoteByAt", "Model_AlertWithValue", "Model_IncidentWithValue", "Model_InitialAlertAt", "Model_LastRunAt", "Model_TriggersOne",
        "Model_TriggersMany", "Model_ActivityRecovery", "Model_ActivityAcknowledged", "Model_ActivitySnooze", "Model_ActivityResumed", "Model_ActivityAlert", "Model_Activity",
        "Model_MonitorWithValue", "Model_IdWithValue", "Model_RuleWithValue", "Model_IncidentNumber", "Model_TitleRecovered", "Model_TitleAcknowledged",
        "Model_TitleAcknowledgementRemoved", "Model_TitleTeamNote", "Model_TitleSnoozed", "Model_TitleResumed", "Model_TitleNeedsAttention", "Model_TitleActivity",
        "Model_AcknowledgedBySentence", "Model_AcknowledgedByAtSentence", "Model_AcknowledgementRemovedBy", "Model_AcknowledgementRemovedByAt", "Model_SnoozedBySentence",
        "Model_SnoozedByAtSentence", "Model_SnoozedByAtUntilSentence", "Model_NotificationsResumedBy", "Model_NotificationsResumedByAt", "Model_TeamNoteText", "Model_TeamNoteBy",
        "Model_TeamNoteByAt", "Model_InitialAlertCommand", "Model_LastRunCommand", "Model_TriggerOne", "Model_TriggerMany", "Model_OwnerCommand", "Model_CurrentCheckPart",
        "Model_TargetPart", "Model_RulePart", "Model_CauseFallback", "Model_CausePrefix", "Model_CauseLabel", "Model_LatestSharedNoteBy", "Model_LatestSharedNoteByAt",
        "Model_AlertSeverityIncidentLine", "Model_CurrentCheckLine", "Model_MonitorLine", "Model_OrganisationLine", "Model_RuleLine", "Model_LatestSharedNoteLine", "Model_Footer",
        "Model_MonitorNumber", "Model_MonitorOwnerWithValue", "Model_ConsecutiveFailures", "Model_OwnerColourTooltip", "Model_TargetWithValue", "Model_AgentNumber",
        "Model_IpNotReported", "Model_PlatformNotReported", "Model_ConsecutiveFailureOne", "Model_ConsecutiveFailuresMany", "Model_TokenNumber", "Model_LastSeenAt",
        "Model_CreatedAt", "Model_SeenAgo", "Model_LanIp", "Model_SeenFromInternet", "Model_MacAddress", "Model_MonitorCountOne", "Model_MonitorCountMany",
        "Model_CriticalCountOne", "Model_CriticalCountMany", "Model_WarningCountOne", "Model_WarningCountMany", "Model_InterfaceNotReported", "Model_CidrNotReported",
        "Model_GatewayNotReported", "Model_InterfaceDetails", "Model_InterfaceCountOne", "Model_InterfaceCountMany", "Model_NotReported", "Model_NetworkSample", "Model_Seconds",
        "Model_MinutesShort", "Model_HoursShort", "Model_DaysShort", "Model_StatusCritical", "Model_StatusWarning", "Model_StatusUnknown", "Model_StatusOpen", "Model_StatusClosed",
        "Model_Service", "Model_Process", "Model_AgentState",
        "Detail_AckAt", "Detail_AckBy", "Detail_AckNote", "Detail_AppControls", "Detail_AvailableActions", "Detail_Backoff", "Detail_CanControl", "Detail_CanNote", "Detail_Closed",
        "Detail_Cooldown", "Detail_CurrentStatus", "Detail_Deliveries", "Detail_Enabled", "Detail_Failures", "Detail_LastError", "Detail_LastRun", "Detail_LastTriggered",
        "Detail_LatestCheck", "Detail_Level", "Detail_Links", "Detail_Message", "Detail_MonitorFamily", "Detail_Name", "Detail_NextRun", "Detail_Opened", "Detail_ResponseMs",
        "Detail_Severity", "Detail_Slug", "Detail_SnoozeReason", "Detail_SnoozedAt", "Detail_SnoozedBy", "Detail_SnoozedUntil", "Detail_Status", "Detail_TeamActions", "Detail_Time",
        "Detail_Timeline", "Detail_Timezone", "Detail_TriggerCount",
        "Diagnostic_CheckOutput", "Diagnostic_IncidentMessage", "Diagnostic_IncidentReason", "Diagnostic_IncidentSummary", "Diagnostic_LatestCheckMessage",
        "Diagnostic_MonitorLastError", "Diagnostic_Reason",
        "Runtime_AcknowledgeTooltip", "Runtime_ActionBy", "Runtime_ActionByAt", "Runtime_ActiveAlertSummary", "Runtime_ActivityAcknowledged",
        "Runtime_ActivityAcknowledgementRemoved", "Runtime_ActivityGeneric", "Runtime_ActivityNotificationsResumed", "Runtime_ActivitySnoozed", "Runtime_ActivityTeamNote",
        "Runtime_AtValue", "Runtime_ByValue", "Runtime_ChipAck", "Runtime_ChipAckAt", "Runtime_ChipAckNone", "Runtime_ChipAckRemoved", "Runtime_ChipAckRemovedAt",
        "Runtime_ChipAckSelect", "Runtime_ChipActionsDisabled", "Runtime_ChipActionsNoteOnly", "Runtime_ChipActionsReady", "Runtime_ChipActionsServer", "Runtime_ChipIncident",
        "Runtime_ChipIncidentNone", "Runtime_ChipMonitor", "Runtime_ChipMonitorWaiting", "Runtime_ChipOwner", "Runtime_ChipOwnerSelect", "Runtime_ChipSnoozeOff",
        "Runtime_ChipSnoozeSelect", "Runtime_ClosedMonitorStill", "Runtime_ClosedReviewTimeline", "Runtime_ClosedStillNeedsAttention", "Runtime_CopiedAcknowledgedBy",
        "Runtime_CopiedAcknowledgedByAt", "Runtime_CopiedCause", "Runtime_CopiedCurrentCheck", "Runtime_CopiedIncident", "Runtime_CopiedLatestNote", "Runtime_CopiedLatestNoteBy",
        "Runtime_CopiedMonitor", "Runtime_CopiedOrganisation", "Runtime_CopiedOwner", "Runtime_CopiedRule", "Runtime_CopiedSeverity", "Runtime_CopiedSnoozedByAtUntil",
        "Runtime_CopiedSnoozedByUntil", "Runtime_CopiedSummaryTitle", "Runtime_CopiedTarget", "Runtime_CopiedType", "Runtime_DetailSubtitle", "Runtime_DeviceValue",
        "Runtime_IncidentClosedSuffix", "Runtime_IncidentNumber", "Runtime_IncidentOpenActionsSuffix", "Runtime_InitialAlertValue", "Runtime_LastRunValue",
        "Runtime_LastSyncActiveHistory", "Runtime_LastSyncActiveUnavailable", "Runtime_LastSyncFeedOk", "Runtime_LastSyncReloadingHistory", "Runtime_LiveStateGuidance",
        "Runtime_LiveStateLoadFailed", "Runtime_LiveStateLoaded", "Runtime_ManyItems", "Runtime_MonitorCritical", "Runtime_MonitorIsOk", "Runtime_MonitorWarning",
        "Runtime_NoteValue", "Runtime_OneItem", "Runtime_SecondsValue", "Runtime_SnoozeTooltip", "Runtime_SnoozedByValue", "Runtime_SnoozedUntilMinutes",
        "Runtime_SnoozedUntilValue", "Runtime_ThisIncidentClosed", "Runtime_ThisIncidentOpen", "Runtime_ThisMonitor", "Runtime_TimesShownInValue", "Runtime_UnacknowledgeTooltip",
        "Runtime_UnsnoozeTooltip", "Runtime_UntilValue",
        "Action_Acknowledged", "Action_Closed", "Action_Snoozed", "Extra_SecurityUpdate", "Runtime_IncidentClosedSummary", "Runtime_LiveStateLoadedSummary",
        "Runtime_SnoozeForMinutes", "Runtime_StartupRegistryUnavailable", "Runtime_StartupExecutableUnknown", "Runtime_StartupCommandNotSaved", "Detail_ID",
        "Evidence_Label_001", "Evidence_Label_002", "Evidence_Label_003", "Evidence_Label_004", "Evidence_Label_005", "Evidence_Label_006", "Evidence_Label_007",
        "Evidence_Label_008", "Evidence_Label_009", "Evidence_Label_010", "Evidence_Label_011", "Evidence_Label_012", "Evidence_Label_013", "Evidence_Label_014",
        "Evidence_Label_015", "Evidence_Label_016", "Evidence_Label_017", "Evidence_Label_018", "Evidence_Label_019", "Evidence_Label_020", "Evidence_Label_021",
        "Evidence_Label_022", "Evidence_Label_023", "Evidence_Label_024", "Evidence_Label_025", "Evidence_Label_026", "Evidence_Label_027", "Evidence_Label_028",
        "Evidence_Label_029", "Evidence_Label_030", "Evidence_Label_031", "Evidence_Label_032", "Evidence_Label_033", "Evidence_Label_034", "Evidence_Label_035",
        "Evidence_Label_036", "Evidence_Label_037", "Evidence_Label_038", "Evidence_Label_039", "Evidence_Label_040", "Evidence_Label_041", "Evidence_Label_042",
        "Evidence_Label_043", "Evidence_Label_044", "Evidence_Label_045", "Evidence_Label_046",
        "Monitor_LogCriticalEntryOne", "Monitor_LogCriticalEntryOther", "Monitor_LogWarningEntryOne", "Monitor_LogWarningEntryOther", "Monitor_LogMatchingEntryOne",
        "Monitor_LogMatchingEntryOther", "Monitor_LogIgnoredEntryOne", "Monitor_LogIgnoredEntryOther",
        "Model_SeverityInfo", "Model_EventTriggered", "Model_EventRecovered", "Model_EventActive", "Model_EventNote", "Model_EventAcknowledged", "Model_EventSnoozed"
    };

    /// <summary>
    /// A second list of key names, many of which also appear in Keys. Nothing in BuildReverse reads
    /// it, so adding a name here does not make its text reversible; it must also be in Keys. The
    /// array is public and mutable in the same way as Keys. Its contents have no effect on what
    /// TryGetKey returns.
    /// </summary>
    public static readonly string[] TemplateKeys =
    {
        "App_StartupError_Message", "App_RuntimeError_Message", "Language_SaveFailed", "Session_SignInFailed", "Session_SavedSessionCouldNotBeUsed", "Session_ConnectedPoll",
        "Update_RequiredStatus", "Update_AvailableStatus", "Feed_Error", "LastSync_Failed", "LastSync_FeedOk", "LastSync_ActiveHistory", "NextRefresh_About",
        "Inventory_CouldNotLoadMonitors", "Inventory_CouldNotLoadAgents", "Monitor_CouldNotLoadDetails", "Team_CouldNotMarkRead", "Action_Failed", "Action_Completed",
        "Update_RequiredDialog", "Dialog_CloseStillFailing", "Dialog_ActionRejected", "Dialog_SharedNoteSaved_Message", "Dialog_CopyFailed", "Dialog_StartupSettingFailed",
        "Dialog_AboutMessage", "Action_CopyFailedStatus",
        "Tpl_CountActiveIncidents", "Tpl_CountVisibleMonitors", "Tpl_CountVisibleAgents", "Tpl_CountMonitors", "Tpl_CountAgents", "Tpl_ShowingMonitors", "Tpl_ShowingAgents", "Tpl_Filter",
        "Tpl_IncidentsActive", "Tpl_AlertsActive", "Tpl_MonitorsVisible", "Tpl_AgentsVisible", "Tpl_History", "Tpl_Timezone", "Tpl_Organisation", "Tpl_Scope", "Tpl_Access", "Tpl_Owner",
        "Tpl_Status", "Tpl_Source", "Tpl_Target", "Tpl_Interface", "Tpl_Receive", "Tpl_Transmit", "Tpl_State", "Tpl_Device", "Tpl_Note", "Tpl_InitialAlert", "Tpl_LastRun",
        "Tpl_TimesShownIn", "Tpl_Error", "Tpl_SnoozedUntil", "Tpl_ActionBy", "Tpl_RecentResult",
        "Notification_Policy", "Notification_QuietRange", "Notification_MonitorBody",
        "Action_CloseNoteFailing", "Action_SharedNoteReloading", "Action_AcceptedReloading", "Action_SharedNoteDetail", "Action_ConfirmedDetail", "Action_IncidentClosedStillFailing",
        "Action_CopiedIncident", "Action_SendingRequest", "Action_SendingSnooze",
        "Team_MetaOne", "Team_MetaMany", "Team_UnreadCount",
        "Tpl_SignInFailed", "Tpl_ConnectedRefresh", "Tpl_FeedError", "Tpl_Minutes", "Tpl_MinutesShort",
        "WindowsUpdates_PendingMany", "WindowsUpdates_IgnoredMany", "WindowsUpdates_InstallMany", "WindowsUpdates_RestartMany", "WindowsUpdates_ImportantMany", "WindowsUpdates_SecurityMany",
        "Runtime_AndMore", "Runtime_RoleLine", "Runtime_ScopeLine", "Runtime_OrganisationsLine", "Runtime_IncidentControlsLine", "Runtime_ScopeDetailAccount",
        "Runtime_ScopeDetailMine", "Runtime_ScopeDetailOrganisation", "Runtime_ScopeDetailAllOrganisations", "Runtime_PersonalAccessIn", "Runtime_AlertFilterSuffix",
        "Runtime_ScopeOwner", "Runtime_InScopeSuffix", "Runtime_ShowingMonitorsForOwner", "Runtime_ShowingAgentsForOwner", "Runtime_ShowingAllMyActive",
        "Runtime_ShowingAllActive", "Runtime_ShowingMyActiveSubset", "Runtime_ShowingActiveSubset", "Runtime_ShowingAllMyActivity", "Runtime_ShowingAllActivity",
        "Runtime_ShowingMyActivitySubset", "Runtime_ShowingActivitySubset", "Runtime_NextRefreshAbout", "Runtime_AutoRefreshStatus", "Runtime_AutoRefreshPausedStatus",
        "Runtime_RadarSummary", "Runtime_VersionValue", "Runtime_NoRuleProblems", "Runtime_NoRuleProblemCounts", "Runtime_NoRuleProblemTooltip",
        "Runtime_MonitorHealthSummary", "Runtime_MonitorHealthSummaryWithDisabled", "Runtime_AgentHealthSummary", "Runtime_HealthRowNone", "Runtime_HealthRowValue",
        "Runtime_AccountLimitsTitle", "Runtime_AccountLimitsSubtitle", "Runtime_UsageForScope", "Runtime_OrganisationNumber", "Runtime_Total", "Runtime_TotalMineOther",
        "Runtime_LimitCompactUnlimited", "Runtime_LimitCompactFinite", "Runtime_LimitUnavailable", "Runtime_LimitUsedUnlimited", "Runtime_LimitUsedFinite",
        "Runtime_LimitRemaining", "Runtime_FilteredToOrganisation", "Runtime_MonitorLoadingTitle", "Runtime_MonitorUnavailableTitle", "Runtime_MonitorDetailTitle",
        "Runtime_LoadMonitorDetailsFailed", "Runtime_MonitorCount", "Runtime_MonitorCountWithDisabled", "Runtime_AgentCount", "Runtime_CountActive", "Runtime_CountVisible",
        "Runtime_NeedAttention", "Runtime_AllVisibleMonitorsOk", "Runtime_OneMonitorNotOk", "Runtime_ManyMonitorsNotOk", "Runtime_AllVisibleAgentsOnline",
        "Runtime_OneAgentNeedsAttention", "Runtime_ManyAgentsNeedAttention",
        "Model_AlertPill", "Model_IncidentPill", "Model_CurrentCheckHeadline", "Model_NameNumber", "Model_HyphenMonitorNumber", "Model_HyphenMonitorNumberLower",
        "Model_OrgRuleLine", "Model_OwnerWithValue", "Model_DayOne", "Model_DaysMany", "Model_HourOne", "Model_HoursMany", "Model_MinuteOne", "Model_MinutesMany",
        "Model_AcknowledgedBy", "Model_AcknowledgedByAt", "Model_SnoozedBy", "Model_AtTime", "Model_ForDuration", "Model_UntilTime", "Model_NoteBy", "Model_NoteByAt",
        "Model_AlertWithValue", "Model_IncidentWithValue", "Model_InitialAlertAt", "Model_LastRunAt", "Model_TriggersOne", "Model_TriggersMany", "Model_MonitorWithValue",
        "Model_IdWithValue", "Model_RuleWithValue", "Model_IncidentNumber", "Model_TitleRecovered", "Model_TitleAcknowledged", "Model_TitleAcknowledgementRemoved",
        "Model_TitleTeamNote", "Model_TitleSnoozed", "Model_TitleResumed", "Model_TitleNeedsAttention", "Model_TitleActivity", "Model_AcknowledgedBySentence",
        "Model_AcknowledgedByAtSentence", "Model_AcknowledgementRemovedBy", "Model_AcknowledgementRemovedByAt", "Model_SnoozedBySentence", "Model_SnoozedByAtSentence",
        "Model_SnoozedByAtUntilSentence", "Model_NotificationsResumedBy", "Model_NotificationsResumedByAt", "Model_TeamNoteText", "Model_TeamNoteBy", "Model_TeamNoteByAt",
        "Model_InitialAlertCommand", "Model_LastRunCommand", "Model_TriggerOne", "Model_TriggerMany", "Model_OwnerCommand", "Model_CurrentCheckPart", "Model_TargetPart",
        "Model_RulePart", "Model_CauseFallback", "Model_CausePrefix", "Model_LatestSharedNoteBy", "Model_LatestSharedNoteByAt", "Model_AlertSeverityIncidentLine",
        "Model_CurrentCheckLine", "Model_MonitorLine", "Model_OrganisationLine", "Model_RuleLine", "Model_LatestSharedNoteLine", "Model_Footer", "Model_MonitorNumber",
        "Model_MonitorOwnerWithValue", "Model_ConsecutiveFailures", "Model_OwnerColourTooltip", "Model_TargetWithValue", "Model_AgentNumber", "Model_ConsecutiveFailureOne",
        "Model_ConsecutiveFailuresMany", "Model_TokenNumber", "Model_LastSeenAt", "Model_CreatedAt", "Model_SeenAgo", "Model_LanIp", "Model_SeenFromInternet", "Model_MacAddress",
        "Model_MonitorCountOne", "Model_MonitorCountMany", "Model_CriticalCountOne", "Model_CriticalCountMany", "Model_WarningCountOne", "Model_WarningCountMany",
        "Model_InterfaceDetails", "Model_InterfaceCountOne", "Model_InterfaceCountMany", "Model_NetworkSample", "Model_Seconds", "Model_MinutesShort", "Model_HoursShort",
        "Model_DaysShort", "Model_AgentState",
        "Runtime_ActionBy", "Runtime_ActionByAt", "Runtime_ActiveAlertSummary", "Runtime_ActivityAcknowledged", "Runtime_ActivityAcknowledgementRemoved",
        "Runtime_ActivityGeneric", "Runtime_ActivityNotificationsResumed", "Runtime_ActivitySnoozed", "Runtime_ActivityTeamNote", "Runtime_AtValue", "Runtime_ByValue",
        "Runtime_ChipAck", "Runtime_ChipAckAt", "Runtime_ChipAckRemoved", "Runtime_ChipAckRemovedAt", "Runtime_ChipIncident", "Runtime_ChipMonitor", "Runtime_ChipOwner",
        "Runtime_ClosedMonitorStill", "Runtime_ClosedStillNeedsAttention", "Runtime_CopiedAcknowledgedBy", "Runtime_CopiedAcknowledgedByAt", "Runtime_CopiedCause",
        "Runtime_CopiedCurrentCheck", "Runtime_CopiedIncident", "Runtime_CopiedLatestNote", "Runtime_CopiedLatestNoteBy", "Runtime_CopiedMonitor", "Runtime_CopiedOrganisation",
        "Runtime_CopiedOwner", "Runtime_CopiedRule", "Runtime_CopiedSeverity", "Runtime_CopiedSnoozedByAtUntil", "Runtime_CopiedSnoozedByUntil", "Runtime_CopiedTarget",
        "Runtime_CopiedType", "Runtime_DetailSubtitle", "Runtime_DeviceValue", "Runtime_IncidentNumber", "Runtime_InitialAlertValue", "Runtime_LastRunValue",
        "Runtime_LastSyncActiveHistory", "Runtime_LastSyncActiveUnavailable", "Runtime_LastSyncFeedOk", "Runtime_LastSyncReloadingHistory", "Runtime_LiveStateLoadFailed",
        "Runtime_ManyItems", "Runtime_MonitorCritical", "Runtime_MonitorWarning", "Runtime_NoteValue", "Runtime_SecondsValue", "Runtime_SnoozedByValue",
        "Runtime_SnoozedUntilMinutes", "Runtime_SnoozedUntilValue", "Runtime_TimesShownInValue", "Runtime_UntilValue", "Runtime_SnoozeForMinutes",
        "Monitor_LogCriticalEntryOne", "Monitor_LogCriticalEntryOther", "Monitor_LogWarningEntryOne", "Monitor_LogWarningEntryOther", "Monitor_LogMatchingEntryOne",
        "Monitor_LogMatchingEntryOther", "Monitor_LogIgnoredEntryOne", "Monitor_LogIgnoredEntryOther"
    };

    /// <summary>
    /// The base name must be the root namespace plus the folder and file of the embedded resx, here
    /// "ZendaTec" + "Resources.Strings". If it does not match, every GetString call fails and the
    /// lookup cannot be built.
    /// </summary>
    private static readonly ResourceManager ResourceManager = new("ZendaTec.Resources.Strings", typeof(LocalizationCatalog).Assembly);

    /// <summary>
    /// The cultures whose texts are collected into Reverse. GetCultureInfo returns a cached,
    /// read-only instance, so these lookups are cheap and the objects cannot be changed later.
    /// Adding a culture makes its translations resolvable by TryGetKey. If that culture has no
    /// resources of its own, the fallback only repeats texts already recorded and adds nothing.
    /// </summary>
    private static readonly CultureInfo[] Cultures =
    {
        CultureInfo.GetCultureInfo("en-GB"),
        CultureInfo.GetCultureInfo("fr-FR"),
        CultureInfo.GetCultureInfo("es-ES"),
        CultureInfo.GetCultureInfo("de-DE")
    };

    /// <summary>
    /// Static initialisers run in textual order, and this one calls BuildReverse, which reads Keys,
    /// Cultures and ResourceManager. All three are declared above this line, so they are already
    /// assigned when it runs. If this line were moved above any of them, BuildReverse would see
    /// null. Iterating a null array or calling GetString on a null manager would throw, and the
    /// class would fail type initialisation.
    /// </summary>
    private static readonly FrozenDictionary<string, string> Reverse = BuildReverse();
}
