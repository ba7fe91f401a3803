#pragma warning disable 1591

namespace SlideImageShow.Resources {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SlideImageShow.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Action_AssignGlobalFolders {
            get {
                return ResourceManager.GetString("Action_AssignGlobalFolders", resourceCulture);
            }
        }
        
        public static string Action_RemoveProfileFolders {
            get {
                return ResourceManager.GetString("Action_RemoveProfileFolders", resourceCulture);
            }
        }
        
        public static string BugReport_Body_CrashLogHeader {
            get {
                return ResourceManager.GetString("BugReport_Body_CrashLogHeader", resourceCulture);
            }
        }
        
        public static string BugReport_Body_Instruction {
            get {
                return ResourceManager.GetString("BugReport_Body_Instruction", resourceCulture);
            }
        }
        
        public static string BugReport_Body_NoCrashLog {
            get {
                return ResourceManager.GetString("BugReport_Body_NoCrashLog", resourceCulture);
            }
        }
        
        public static string BugReport_Body_SystemInfo {
            get {
                return ResourceManager.GetString("BugReport_Body_SystemInfo", resourceCulture);
            }
        }
        
        public static string BugReport_Body_UserDescription {
            get {
                return ResourceManager.GetString("BugReport_Body_UserDescription", resourceCulture);
            }
        }
        
        public static string BugReport_Subject {
            get {
                return ResourceManager.GetString("BugReport_Subject", resourceCulture);
            }
        }
        
        public static string Button_AddEffectToGroup {
            get {
                return ResourceManager.GetString("Button_AddEffectToGroup", resourceCulture);
            }
        }
        
        public static string Button_AddFolder {
            get {
                return ResourceManager.GetString("Button_AddFolder", resourceCulture);
            }
        }
        
        public static string Button_AddProfileToSet {
            get {
                return ResourceManager.GetString("Button_AddProfileToSet", resourceCulture);
            }
        }
        
        public static string Button_AddSelectedFolder {
            get {
                return ResourceManager.GetString("Button_AddSelectedFolder", resourceCulture);
            }
        }
        
        public static string Button_Apply {
            get {
                return ResourceManager.GetString("Button_Apply", resourceCulture);
            }
        }
        
        public static string Button_ApplyFilter {
            get {
                return ResourceManager.GetString("Button_ApplyFilter", resourceCulture);
            }
        }
        
        public static string Button_BugReport {
            get {
                return ResourceManager.GetString("Button_BugReport", resourceCulture);
            }
        }
        
        public static string Button_Cancel {
            get {
                return ResourceManager.GetString("Button_Cancel", resourceCulture);
            }
        }
        
        public static string Button_ChangeCachePath {
            get {
                return ResourceManager.GetString("Button_ChangeCachePath", resourceCulture);
            }
        }
        
        public static string Button_ChooseColor {
            get {
                return ResourceManager.GetString("Button_ChooseColor", resourceCulture);
            }
        }
        
        public static string Button_CleanupLogsNow {
            get {
                return ResourceManager.GetString("Button_CleanupLogsNow", resourceCulture);
            }
        }
        
        public static string Button_CleanupNow {
            get {
                return ResourceManager.GetString("Button_CleanupNow", resourceCulture);
            }
        }
        
        public static string Button_CleanupThumbnails {
            get {
                return ResourceManager.GetString("Button_CleanupThumbnails", resourceCulture);
            }
        }
        
        public static string Button_ClearCache {
            get {
                return ResourceManager.GetString("Button_ClearCache", resourceCulture);
            }
        }
        
        public static string Button_ConfigureFileTypes {
            get {
                return ResourceManager.GetString("Button_ConfigureFileTypes", resourceCulture);
            }
        }
        
        public static string Button_ConfigureFilter {
            get {
                return ResourceManager.GetString("Button_ConfigureFilter", resourceCulture);
            }
        }
        
        public static string Button_DeleteDefectiveFiles {
            get {
                return ResourceManager.GetString("Button_DeleteDefectiveFiles", resourceCulture);
            }
        }
        
        public static string Button_DeleteGroup {
            get {
                return ResourceManager.GetString("Button_DeleteGroup", resourceCulture);
            }
        }
        
        public static string Button_DeleteProfile {
            get {
                return ResourceManager.GetString("Button_DeleteProfile", resourceCulture);
            }
        }
        
        public static string Button_DeleteSet {
            get {
                return ResourceManager.GetString("Button_DeleteSet", resourceCulture);
            }
        }
        
        public static string Button_Diashow {
            get {
                return ResourceManager.GetString("Button_Diashow", resourceCulture);
            }
        }
        
        public static string Button_Exclude {
            get {
                return ResourceManager.GetString("Button_Exclude", resourceCulture);
            }
        }
        
        public static string Button_ImportProfile {
            get {
                return ResourceManager.GetString("Button_ImportProfile", resourceCulture);
            }
        }
        
        public static string Button_Include {
            get {
                return ResourceManager.GetString("Button_Include", resourceCulture);
            }
        }
        
        public static string Button_LoadDefaults {
            get {
                return ResourceManager.GetString("Button_LoadDefaults", resourceCulture);
            }
        }
        
        public static string Button_LoadProfile {
            get {
                return ResourceManager.GetString("Button_LoadProfile", resourceCulture);
            }
        }
        
        public static string Button_LoadSet {
            get {
                return ResourceManager.GetString("Button_LoadSet", resourceCulture);
            }
        }
        
        public static string Button_ManageGroups {
            get {
                return ResourceManager.GetString("Button_ManageGroups", resourceCulture);
            }
        }
        
        public static string Button_MoreSettings {
            get {
                return ResourceManager.GetString("Button_MoreSettings", resourceCulture);
            }
        }
        
        public static string Button_NewGroup {
            get {
                return ResourceManager.GetString("Button_NewGroup", resourceCulture);
            }
        }
        
        public static string Button_OpenDefectiveLog {
            get {
                return ResourceManager.GetString("Button_OpenDefectiveLog", resourceCulture);
            }
        }
        
        public static string Button_OpenErrorLog {
            get {
                return ResourceManager.GetString("Button_OpenErrorLog", resourceCulture);
            }
        }
        
        public static string Button_Preview {
            get {
                return ResourceManager.GetString("Button_Preview", resourceCulture);
            }
        }
        
        public static string Button_RemoveEffectFromGroup {
            get {
                return ResourceManager.GetString("Button_RemoveEffectFromGroup", resourceCulture);
            }
        }
        
        public static string Button_RemoveFolder {
            get {
                return ResourceManager.GetString("Button_RemoveFolder", resourceCulture);
            }
        }
        
        public static string Button_RemoveFromSet {
            get {
                return ResourceManager.GetString("Button_RemoveFromSet", resourceCulture);
            }
        }
        
        public static string Button_RemoveKeyword {
            get {
                return ResourceManager.GetString("Button_RemoveKeyword", resourceCulture);
            }
        }
        
        public static string Button_RemoveSelected {
            get {
                return ResourceManager.GetString("Button_RemoveSelected", resourceCulture);
            }
        }
        
        public static string Button_RenameGroup {
            get {
                return ResourceManager.GetString("Button_RenameGroup", resourceCulture);
            }
        }
        
        public static string Button_RescanFolders {
            get {
                return ResourceManager.GetString("Button_RescanFolders", resourceCulture);
            }
        }
        
        public static string Button_Save {
            get {
                return ResourceManager.GetString("Button_Save", resourceCulture);
            }
        }
        
        public static string Button_SaveAndClose {
            get {
                return ResourceManager.GetString("Button_SaveAndClose", resourceCulture);
            }
        }
        
        public static string Button_SaveAndClose_Generic {
            get {
                return ResourceManager.GetString("Button_SaveAndClose_Generic", resourceCulture);
            }
        }
        
        public static string Button_SaveProfile {
            get {
                return ResourceManager.GetString("Button_SaveProfile", resourceCulture);
            }
        }
        
        public static string Button_SaveSet {
            get {
                return ResourceManager.GetString("Button_SaveSet", resourceCulture);
            }
        }
        
        public static string Button_SelectAll {
            get {
                return ResourceManager.GetString("Button_SelectAll", resourceCulture);
            }
        }
        
        public static string Button_SelectNone {
            get {
                return ResourceManager.GetString("Button_SelectNone", resourceCulture);
            }
        }
        
        public static string Button_SetRecommendedDuration {
            get {
                return ResourceManager.GetString("Button_SetRecommendedDuration", resourceCulture);
            }
        }
        
        public static string Button_Stop {
            get {
                return ResourceManager.GetString("Button_Stop", resourceCulture);
            }
        }
        
        public static string Button_Sync {
            get {
                return ResourceManager.GetString("Button_Sync", resourceCulture);
            }
        }
        
        public static string Button_Transfer {
            get {
                return ResourceManager.GetString("Button_Transfer", resourceCulture);
            }
        }
        
        public static string Button_UpdateQuickSave {
            get {
                return ResourceManager.GetString("Button_UpdateQuickSave", resourceCulture);
            }
        }
        
        public static string CheckBox_AdaptToMonitor {
            get {
                return ResourceManager.GetString("CheckBox_AdaptToMonitor", resourceCulture);
            }
        }
        
        public static string CheckBox_AlwaysOnTop {
            get {
                return ResourceManager.GetString("CheckBox_AlwaysOnTop", resourceCulture);
            }
        }
        
        public static string CheckBox_AutoSetImageDuration {
            get {
                return ResourceManager.GetString("CheckBox_AutoSetImageDuration", resourceCulture);
            }
        }
        
        public static string CheckBox_CombineEffects {
            get {
                return ResourceManager.GetString("CheckBox_CombineEffects", resourceCulture);
            }
        }
        
        public static string CheckBox_EnableGrid {
            get {
                return ResourceManager.GetString("CheckBox_EnableGrid", resourceCulture);
            }
        }
        
        public static string CheckBox_EnableMouseWheelNav {
            get {
                return ResourceManager.GetString("CheckBox_EnableMouseWheelNav", resourceCulture);
            }
        }
        
        public static string CheckBox_EnableProfiles {
            get {
                return ResourceManager.GetString("CheckBox_EnableProfiles", resourceCulture);
            }
        }
        
        public static string CheckBox_EnableRawSupport_Line1 {
            get {
                return ResourceManager.GetString("CheckBox_EnableRawSupport_Line1", resourceCulture);
            }
        }
        
        public static string CheckBox_EnableRawSupport_Line2 {
            get {
                return ResourceManager.GetString("CheckBox_EnableRawSupport_Line2", resourceCulture);
            }
        }
        
        public static string CheckBox_EnableSets {
            get {
                return ResourceManager.GetString("CheckBox_EnableSets", resourceCulture);
            }
        }
        
        public static string CheckBox_GlobalCrossfade {
            get {
                return ResourceManager.GetString("CheckBox_GlobalCrossfade", resourceCulture);
            }
        }
        
        public static string CheckBox_HideCursor {
            get {
                return ResourceManager.GetString("CheckBox_HideCursor", resourceCulture);
            }
        }
        
        public static string CheckBox_IncludeSubfolders {
            get {
                return ResourceManager.GetString("CheckBox_IncludeSubfolders", resourceCulture);
            }
        }
        
        public static string CheckBox_LogCleanupAutomatic {
            get {
                return ResourceManager.GetString("CheckBox_LogCleanupAutomatic", resourceCulture);
            }
        }
        
        public static string CheckBox_Loop {
            get {
                return ResourceManager.GetString("CheckBox_Loop", resourceCulture);
            }
        }
        
        public static string CheckBox_RememberSettings {
            get {
                return ResourceManager.GetString("CheckBox_RememberSettings", resourceCulture);
            }
        }
        
        public static string CheckBox_SequentialFade {
            get {
                return ResourceManager.GetString("CheckBox_SequentialFade", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowActiveEffect {
            get {
                return ResourceManager.GetString("CheckBox_ShowActiveEffect", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowCamera {
            get {
                return ResourceManager.GetString("CheckBox_ShowCamera", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowDateTime {
            get {
                return ResourceManager.GetString("CheckBox_ShowDateTime", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowEXIF {
            get {
                return ResourceManager.GetString("CheckBox_ShowEXIF", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowFileName {
            get {
                return ResourceManager.GetString("CheckBox_ShowFileName", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowFileSize {
            get {
                return ResourceManager.GetString("CheckBox_ShowFileSize", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowFocalLength {
            get {
                return ResourceManager.GetString("CheckBox_ShowFocalLength", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowInGridMode {
            get {
                return ResourceManager.GetString("CheckBox_ShowInGridMode", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowLens {
            get {
                return ResourceManager.GetString("CheckBox_ShowLens", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowLoopCount {
            get {
                return ResourceManager.GetString("CheckBox_ShowLoopCount", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowPlayedCount {
            get {
                return ResourceManager.GetString("CheckBox_ShowPlayedCount", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowRemainingCount {
            get {
                return ResourceManager.GetString("CheckBox_ShowRemainingCount", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowResolution {
            get {
                return ResourceManager.GetString("CheckBox_ShowResolution", resourceCulture);
            }
        }
        
        public static string CheckBox_ShowTotalCount {
            get {
                return ResourceManager.GetString("CheckBox_ShowTotalCount", resourceCulture);
            }
        }
        
        public static string DefaultGroupName {
            get {
                return ResourceManager.GetString("DefaultGroupName", resourceCulture);
            }
        }
        
        public static string DevMode_Button_ExportProfile {
            get {
                return ResourceManager.GetString("DevMode_Button_ExportProfile", resourceCulture);
            }
        }
        
        public static string DevMode_Button_RefreshSizes {
            get {
                return ResourceManager.GetString("DevMode_Button_RefreshSizes", resourceCulture);
            }
        }
        
        public static string DevMode_Button_SelectAll {
            get {
                return ResourceManager.GetString("DevMode_Button_SelectAll", resourceCulture);
            }
        }
        
        public static string DevMode_Button_SelectNone {
            get {
                return ResourceManager.GetString("DevMode_Button_SelectNone", resourceCulture);
            }
        }
        
        public static string DevMode_Export_Error_NoName {
            get {
                return ResourceManager.GetString("DevMode_Export_Error_NoName", resourceCulture);
            }
        }
        
        public static string DevMode_Export_FileFilter {
            get {
                return ResourceManager.GetString("DevMode_Export_FileFilter", resourceCulture);
            }
        }
        
        public static string DevMode_Export_SuccessMessage {
            get {
                return ResourceManager.GetString("DevMode_Export_SuccessMessage", resourceCulture);
            }
        }
        
        public static string DevMode_Export_Title {
            get {
                return ResourceManager.GetString("DevMode_Export_Title", resourceCulture);
            }
        }
        
        public static string DevMode_Header_AvailableEffects {
            get {
                return ResourceManager.GetString("DevMode_Header_AvailableEffects", resourceCulture);
            }
        }
        
        public static string DevMode_Header_BlockedEffects {
            get {
                return ResourceManager.GetString("DevMode_Header_BlockedEffects", resourceCulture);
            }
        }
        
        public static string DevMode_Header_ExportSettings {
            get {
                return ResourceManager.GetString("DevMode_Header_ExportSettings", resourceCulture);
            }
        }
        
        public static string DevMode_Header_LogCleanup {
            get {
                return ResourceManager.GetString("DevMode_Header_LogCleanup", resourceCulture);
            }
        }
        
        public static string DevMode_Header_SizeInfo {
            get {
                return ResourceManager.GetString("DevMode_Header_SizeInfo", resourceCulture);
            }
        }
        
        public static string DevMode_Label_DatabaseSize {
            get {
                return ResourceManager.GetString("DevMode_Label_DatabaseSize", resourceCulture);
            }
        }
        
        public static string DevMode_Label_ExportProfileName {
            get {
                return ResourceManager.GetString("DevMode_Label_ExportProfileName", resourceCulture);
            }
        }
        
        public static string DevMode_Label_GridCacheSize {
            get {
                return ResourceManager.GetString("DevMode_Label_GridCacheSize", resourceCulture);
            }
        }
        
        public static string DevMode_Label_LogFilesSize {
            get {
                return ResourceManager.GetString("DevMode_Label_LogFilesSize", resourceCulture);
            }
        }
        
        public static string DevMode_Tab_Export {
            get {
                return ResourceManager.GetString("DevMode_Tab_Export", resourceCulture);
            }
        }
        
        public static string DevMode_Tab_System {
            get {
                return ResourceManager.GetString("DevMode_Tab_System", resourceCulture);
            }
        }
        
        public static string DevMode_Tooltip_BlockEffect {
            get {
                return ResourceManager.GetString("DevMode_Tooltip_BlockEffect", resourceCulture);
            }
        }
        
        public static string DevMode_Tooltip_UnblockEffect {
            get {
                return ResourceManager.GetString("DevMode_Tooltip_UnblockEffect", resourceCulture);
            }
        }
        
        public static string DevMode_WarningBanner {
            get {
                return ResourceManager.GetString("DevMode_WarningBanner", resourceCulture);
            }
        }
        
        public static string Filter_AvailableFileTypes {
            get {
                return ResourceManager.GetString("Filter_AvailableFileTypes", resourceCulture);
            }
        }
        
        public static string Filter_AvailableKeywords {
            get {
                return ResourceManager.GetString("Filter_AvailableKeywords", resourceCulture);
            }
        }
        
        public static string Filter_Contains {
            get {
                return ResourceManager.GetString("Filter_Contains", resourceCulture);
            }
        }
        
        public static string Filter_DoesNotContain {
            get {
                return ResourceManager.GetString("Filter_DoesNotContain", resourceCulture);
            }
        }
        
        public static string Filter_EndsWith {
            get {
                return ResourceManager.GetString("Filter_EndsWith", resourceCulture);
            }
        }
        
        public static string Filter_Info_Click {
            get {
                return ResourceManager.GetString("Filter_Info_Click", resourceCulture);
            }
        }
        
        public static string Filter_Info_DoubleClick {
            get {
                return ResourceManager.GetString("Filter_Info_DoubleClick", resourceCulture);
            }
        }
        
        public static string Filter_SearchContains {
            get {
                return ResourceManager.GetString("Filter_SearchContains", resourceCulture);
            }
        }
        
        public static string Filter_SearchEndsWith {
            get {
                return ResourceManager.GetString("Filter_SearchEndsWith", resourceCulture);
            }
        }
        
        public static string Filter_SearchStartsWith {
            get {
                return ResourceManager.GetString("Filter_SearchStartsWith", resourceCulture);
            }
        }
        
        public static string Filter_StartsWith {
            get {
                return ResourceManager.GetString("Filter_StartsWith", resourceCulture);
            }
        }
        
        public static string FilterName_FileName {
            get {
                return ResourceManager.GetString("FilterName_FileName", resourceCulture);
            }
        }
        
        public static string FilterName_FileType {
            get {
                return ResourceManager.GetString("FilterName_FileType", resourceCulture);
            }
        }
        
        public static string FilterName_ImageFormat {
            get {
                return ResourceManager.GetString("FilterName_ImageFormat", resourceCulture);
            }
        }
        
        public static string FilterName_Keywords {
            get {
                return ResourceManager.GetString("FilterName_Keywords", resourceCulture);
            }
        }
        
        public static string Format_Any {
            get {
                return ResourceManager.GetString("Format_Any", resourceCulture);
            }
        }
        
        public static string Format_Landscape {
            get {
                return ResourceManager.GetString("Format_Landscape", resourceCulture);
            }
        }
        
        public static string Format_Portrait {
            get {
                return ResourceManager.GetString("Format_Portrait", resourceCulture);
            }
        }
        
        public static string GridLayout_1x2 {
            get {
                return ResourceManager.GetString("GridLayout_1x2", resourceCulture);
            }
        }
        
        public static string GridLayout_1x3 {
            get {
                return ResourceManager.GetString("GridLayout_1x3", resourceCulture);
            }
        }
        
        public static string GridLayout_2x2 {
            get {
                return ResourceManager.GetString("GridLayout_2x2", resourceCulture);
            }
        }
        
        public static string GridLayout_2x3 {
            get {
                return ResourceManager.GetString("GridLayout_2x3", resourceCulture);
            }
        }
        
        public static string GridLayout_3x2 {
            get {
                return ResourceManager.GetString("GridLayout_3x2", resourceCulture);
            }
        }
        
        public static string GridLayout_3x3 {
            get {
                return ResourceManager.GetString("GridLayout_3x3", resourceCulture);
            }
        }
        
        public static string GridLayout_4x3 {
            get {
                return ResourceManager.GetString("GridLayout_4x3", resourceCulture);
            }
        }
        
        public static string GridLayout_4x4 {
            get {
                return ResourceManager.GetString("GridLayout_4x4", resourceCulture);
            }
        }
        
        public static string GridLayout_8x4 {
            get {
                return ResourceManager.GetString("GridLayout_8x4", resourceCulture);
            }
        }
        
        public static string GridLayout_8x8 {
            get {
                return ResourceManager.GetString("GridLayout_8x8", resourceCulture);
            }
        }
        
        public static string Group_SystemProfiles {
            get {
                return ResourceManager.GetString("Group_SystemProfiles", resourceCulture);
            }
        }
        
        public static string Group_UserProfiles {
            get {
                return ResourceManager.GetString("Group_UserProfiles", resourceCulture);
            }
        }
        
        public static string GroupBox_FoldersToImport {
            get {
                return ResourceManager.GetString("GroupBox_FoldersToImport", resourceCulture);
            }
        }
        
        public static string Header_BlurEffect {
            get {
                return ResourceManager.GetString("Header_BlurEffect", resourceCulture);
            }
        }
        
        public static string Header_GlobalOptions {
            get {
                return ResourceManager.GetString("Header_GlobalOptions", resourceCulture);
            }
        }
        
        public static string Header_GridMultiImage {
            get {
                return ResourceManager.GetString("Header_GridMultiImage", resourceCulture);
            }
        }
        
        public static string Header_ShaderEffects {
            get {
                return ResourceManager.GetString("Header_ShaderEffects", resourceCulture);
            }
        }
        
        public static string Header_Zoom {
            get {
                return ResourceManager.GetString("Header_Zoom", resourceCulture);
            }
        }
        
        public static string Header_ZoomIn {
            get {
                return ResourceManager.GetString("Header_ZoomIn", resourceCulture);
            }
        }
        
        public static string Header_ZoomOut {
            get {
                return ResourceManager.GetString("Header_ZoomOut", resourceCulture);
            }
        }
        
        public static string Info_ActiveProfile {
            get {
                return ResourceManager.GetString("Info_ActiveProfile", resourceCulture);
            }
        }
        
        public static string Info_ActiveProfileInSet {
            get {
                return ResourceManager.GetString("Info_ActiveProfileInSet", resourceCulture);
            }
        }
        
        public static string Info_ActiveSet {
            get {
                return ResourceManager.GetString("Info_ActiveSet", resourceCulture);
            }
        }
        
        public static string Info_EnableGrid {
            get {
                return ResourceManager.GetString("Info_EnableGrid", resourceCulture);
            }
        }
        
        public static string Info_EnableRawSupport {
            get {
                return ResourceManager.GetString("Info_EnableRawSupport", resourceCulture);
            }
        }
        
        public static string Info_FolderImporter {
            get {
                return ResourceManager.GetString("Info_FolderImporter", resourceCulture);
            }
        }
        
        public static string Info_GlobalCrossfade {
            get {
                return ResourceManager.GetString("Info_GlobalCrossfade", resourceCulture);
            }
        }
        
        public static string Info_GridDisplayZoom {
            get {
                return ResourceManager.GetString("Info_GridDisplayZoom", resourceCulture);
            }
        }
        
        public static string Info_GridTransitionZoom {
            get {
                return ResourceManager.GetString("Info_GridTransitionZoom", resourceCulture);
            }
        }
        
        public static string Info_None {
            get {
                return ResourceManager.GetString("Info_None", resourceCulture);
            }
        }
        
        public static string Info_PixelationStrength {
            get {
                return ResourceManager.GetString("Info_PixelationStrength", resourceCulture);
            }
        }
        
        public static string Info_RecommendedImageDuration {
            get {
                return ResourceManager.GetString("Info_RecommendedImageDuration", resourceCulture);
            }
        }
        
        public static string Info_RecommendedImageDurationShort {
            get {
                return ResourceManager.GetString("Info_RecommendedImageDurationShort", resourceCulture);
            }
        }
        
        public static string Info_ScanIntensityRecommendation {
            get {
                return ResourceManager.GetString("Info_ScanIntensityRecommendation", resourceCulture);
            }
        }
        
        public static string Info_ZoomEffect {
            get {
                return ResourceManager.GetString("Info_ZoomEffect", resourceCulture);
            }
        }
        
        public static string Info_ZoomInEffect {
            get {
                return ResourceManager.GetString("Info_ZoomInEffect", resourceCulture);
            }
        }
        
        public static string Info_ZoomOutEffect {
            get {
                return ResourceManager.GetString("Info_ZoomOutEffect", resourceCulture);
            }
        }
        
        public static string Label_ActivePlayback {
            get {
                return ResourceManager.GetString("Label_ActivePlayback", resourceCulture);
            }
        }
        
        public static string Label_AddProfileToSet {
            get {
                return ResourceManager.GetString("Label_AddProfileToSet", resourceCulture);
            }
        }
        
        public static string Label_AvailableEffects {
            get {
                return ResourceManager.GetString("Label_AvailableEffects", resourceCulture);
            }
        }
        
        public static string Label_Background {
            get {
                return ResourceManager.GetString("Label_Background", resourceCulture);
            }
        }
        
        public static string Label_BackgroundStretch {
            get {
                return ResourceManager.GetString("Label_BackgroundStretch", resourceCulture);
            }
        }
        
        public static string Label_BlurGrid {
            get {
                return ResourceManager.GetString("Label_BlurGrid", resourceCulture);
            }
        }
        
        public static string Label_BlurStrength {
            get {
                return ResourceManager.GetString("Label_BlurStrength", resourceCulture);
            }
        }
        
        public static string Label_CollageRowHeight {
            get {
                return ResourceManager.GetString("Label_CollageRowHeight", resourceCulture);
            }
        }
        
        public static string Label_Control {
            get {
                return ResourceManager.GetString("Label_Control", resourceCulture);
            }
        }
        
        public static string Label_DatabaseCleanup {
            get {
                return ResourceManager.GetString("Label_DatabaseCleanup", resourceCulture);
            }
        }
        
        public static string Label_DbDebounceTime {
            get {
                return ResourceManager.GetString("Label_DbDebounceTime", resourceCulture);
            }
        }
        
        public static string Label_DbEntriesOlderThan {
            get {
                return ResourceManager.GetString("Label_DbEntriesOlderThan", resourceCulture);
            }
        }
        
        public static string Label_DbRetentionPeriod {
            get {
                return ResourceManager.GetString("Label_DbRetentionPeriod", resourceCulture);
            }
        }
        
        public static string Label_DisplayModeCollage {
            get {
                return ResourceManager.GetString("Label_DisplayModeCollage", resourceCulture);
            }
        }
        
        public static string Label_DisplayModeGrid {
            get {
                return ResourceManager.GetString("Label_DisplayModeGrid", resourceCulture);
            }
        }
        
        public static string Label_DisplayModeMosaic {
            get {
                return ResourceManager.GetString("Label_DisplayModeMosaic", resourceCulture);
            }
        }
        
        public static string Label_DisplayModeSingle {
            get {
                return ResourceManager.GetString("Label_DisplayModeSingle", resourceCulture);
            }
        }
        
        public static string Label_DisplayModeSplit {
            get {
                return ResourceManager.GetString("Label_DisplayModeSplit", resourceCulture);
            }
        }
        
        public static string Label_DynamicGridImageCount {
            get {
                return ResourceManager.GetString("Label_DynamicGridImageCount", resourceCulture);
            }
        }
        
        public static string Label_EffectGroup {
            get {
                return ResourceManager.GetString("Label_EffectGroup", resourceCulture);
            }
        }
        
        public static string Label_EffectsInGroup {
            get {
                return ResourceManager.GetString("Label_EffectsInGroup", resourceCulture);
            }
        }
        
        public static string Label_ExcludeKeywords {
            get {
                return ResourceManager.GetString("Label_ExcludeKeywords", resourceCulture);
            }
        }
        
        public static string Label_ExcludeList {
            get {
                return ResourceManager.GetString("Label_ExcludeList", resourceCulture);
            }
        }
        
        public static string Label_EXIFOverlay {
            get {
                return ResourceManager.GetString("Label_EXIFOverlay", resourceCulture);
            }
        }
        
        public static string Label_FileNameFilter {
            get {
                return ResourceManager.GetString("Label_FileNameFilter", resourceCulture);
            }
        }
        
        public static string Label_FileTypeFilter {
            get {
                return ResourceManager.GetString("Label_FileTypeFilter", resourceCulture);
            }
        }
        
        public static string Label_Filters {
            get {
                return ResourceManager.GetString("Label_Filters", resourceCulture);
            }
        }
        
        public static string Label_FolderActions {
            get {
                return ResourceManager.GetString("Label_FolderActions", resourceCulture);
            }
        }
        
        public static string Label_Folders {
            get {
                return ResourceManager.GetString("Label_Folders", resourceCulture);
            }
        }
        
        public static string Label_FullscreenMonitor {
            get {
                return ResourceManager.GetString("Label_FullscreenMonitor", resourceCulture);
            }
        }
        
        public static string Label_GlobalCrossfadeStrength {
            get {
                return ResourceManager.GetString("Label_GlobalCrossfadeStrength", resourceCulture);
            }
        }
        
        public static string Label_GridAnimationMode {
            get {
                return ResourceManager.GetString("Label_GridAnimationMode", resourceCulture);
            }
        }
        
        public static string Label_GridAspectRatio {
            get {
                return ResourceManager.GetString("Label_GridAspectRatio", resourceCulture);
            }
        }
        
        public static string Label_GridCacheLocation {
            get {
                return ResourceManager.GetString("Label_GridCacheLocation", resourceCulture);
            }
        }
        
        public static string Label_GridCacheProgress {
            get {
                return ResourceManager.GetString("Label_GridCacheProgress", resourceCulture);
            }
        }
        
        public static string Label_GridCustomRatio {
            get {
                return ResourceManager.GetString("Label_GridCustomRatio", resourceCulture);
            }
        }
        
        public static string Label_GridDisplayZoom {
            get {
                return ResourceManager.GetString("Label_GridDisplayZoom", resourceCulture);
            }
        }
        
        public static string Label_GridFadeDelay {
            get {
                return ResourceManager.GetString("Label_GridFadeDelay", resourceCulture);
            }
        }
        
        public static string Label_GridFadeDuration {
            get {
                return ResourceManager.GetString("Label_GridFadeDuration", resourceCulture);
            }
        }
        
        public static string Label_GridImageStretch {
            get {
                return ResourceManager.GetString("Label_GridImageStretch", resourceCulture);
            }
        }
        
        public static string Label_GridLayout {
            get {
                return ResourceManager.GetString("Label_GridLayout", resourceCulture);
            }
        }
        
        public static string Label_GridPreloadBuffer {
            get {
                return ResourceManager.GetString("Label_GridPreloadBuffer", resourceCulture);
            }
        }
        
        public static string Label_GridTransitionZoom {
            get {
                return ResourceManager.GetString("Label_GridTransitionZoom", resourceCulture);
            }
        }
        
        public static string Label_ImageDuration {
            get {
                return ResourceManager.GetString("Label_ImageDuration", resourceCulture);
            }
        }
        
        public static string Label_ImageFormatFilter {
            get {
                return ResourceManager.GetString("Label_ImageFormatFilter", resourceCulture);
            }
        }
        
        public static string Label_IncludeKeywords {
            get {
                return ResourceManager.GetString("Label_IncludeKeywords", resourceCulture);
            }
        }
        
        public static string Label_IncludeList {
            get {
                return ResourceManager.GetString("Label_IncludeList", resourceCulture);
            }
        }
        
        public static string Label_IncludeLogic {
            get {
                return ResourceManager.GetString("Label_IncludeLogic", resourceCulture);
            }
        }
        
        public static string Label_KeywordFilter {
            get {
                return ResourceManager.GetString("Label_KeywordFilter", resourceCulture);
            }
        }
        
        public static string Label_Language {
            get {
                return ResourceManager.GetString("Label_Language", resourceCulture);
            }
        }
        
        public static string Label_Language_SystemTab {
            get {
                return ResourceManager.GetString("Label_Language_SystemTab", resourceCulture);
            }
        }
        
        public static string Label_LanguageAndLogs {
            get {
                return ResourceManager.GetString("Label_LanguageAndLogs", resourceCulture);
            }
        }
        
        public static string Label_LogCleanup {
            get {
                return ResourceManager.GetString("Label_LogCleanup", resourceCulture);
            }
        }
        
        public static string Label_LogMaxSize {
            get {
                return ResourceManager.GetString("Label_LogMaxSize", resourceCulture);
            }
        }
        
        public static string Label_LogRetentionPeriod {
            get {
                return ResourceManager.GetString("Label_LogRetentionPeriod", resourceCulture);
            }
        }
        
        public static string Label_MaxZoomPercent {
            get {
                return ResourceManager.GetString("Label_MaxZoomPercent", resourceCulture);
            }
        }
        
        public static string Label_MinZoomPercent {
            get {
                return ResourceManager.GetString("Label_MinZoomPercent", resourceCulture);
            }
        }
        
        public static string Label_MosaicImageCount {
            get {
                return ResourceManager.GetString("Label_MosaicImageCount", resourceCulture);
            }
        }
        
        public static string Label_Overlay {
            get {
                return ResourceManager.GetString("Label_Overlay", resourceCulture);
            }
        }
        
        public static string Label_PixelationStrength {
            get {
                return ResourceManager.GetString("Label_PixelationStrength", resourceCulture);
            }
        }
        
        public static string Label_Playback {
            get {
                return ResourceManager.GetString("Label_Playback", resourceCulture);
            }
        }
        
        public static string Label_Profile {
            get {
                return ResourceManager.GetString("Label_Profile", resourceCulture);
            }
        }
        
        public static string Label_ProfileFolderUsage {
            get {
                return ResourceManager.GetString("Label_ProfileFolderUsage", resourceCulture);
            }
        }
        
        public static string Label_ProfileName {
            get {
                return ResourceManager.GetString("Label_ProfileName", resourceCulture);
            }
        }
        
        public static string Label_ProfilesInSet {
            get {
                return ResourceManager.GetString("Label_ProfilesInSet", resourceCulture);
            }
        }
        
        public static string Label_ProfileViewerFilters {
            get {
                return ResourceManager.GetString("Label_ProfileViewerFilters", resourceCulture);
            }
        }
        
        public static string Label_ProfileViewerFolders {
            get {
                return ResourceManager.GetString("Label_ProfileViewerFolders", resourceCulture);
            }
        }
        
        public static string Label_ProfileViewerNoFolders {
            get {
                return ResourceManager.GetString("Label_ProfileViewerNoFolders", resourceCulture);
            }
        }
        
        public static string Label_ProfileViewerPlayback {
            get {
                return ResourceManager.GetString("Label_ProfileViewerPlayback", resourceCulture);
            }
        }
        
        public static string Label_SavedGroups {
            get {
                return ResourceManager.GetString("Label_SavedGroups", resourceCulture);
            }
        }
        
        public static string Label_ScanIntensity {
            get {
                return ResourceManager.GetString("Label_ScanIntensity", resourceCulture);
            }
        }
        
        public static string Label_ScanInterBatchDelay {
            get {
                return ResourceManager.GetString("Label_ScanInterBatchDelay", resourceCulture);
            }
        }
        
        public static string Label_SelectGridLayout {
            get {
                return ResourceManager.GetString("Label_SelectGridLayout", resourceCulture);
            }
        }
        
        public static string Label_SetFolderUsage {
            get {
                return ResourceManager.GetString("Label_SetFolderUsage", resourceCulture);
            }
        }
        
        public static string Label_Sets {
            get {
                return ResourceManager.GetString("Label_Sets", resourceCulture);
            }
        }
        
        public static string Label_Settings {
            get {
                return ResourceManager.GetString("Label_Settings", resourceCulture);
            }
        }
        
        public static string Label_ShowCounters {
            get {
                return ResourceManager.GetString("Label_ShowCounters", resourceCulture);
            }
        }
        
        public static string Label_SortOrder {
            get {
                return ResourceManager.GetString("Label_SortOrder", resourceCulture);
            }
        }
        
        public static string Label_SplitLayout {
            get {
                return ResourceManager.GetString("Label_SplitLayout", resourceCulture);
            }
        }
        
        public static string Label_StrengthPercent {
            get {
                return ResourceManager.GetString("Label_StrengthPercent", resourceCulture);
            }
        }
        
        public static string Label_SystemPerformance {
            get {
                return ResourceManager.GetString("Label_SystemPerformance", resourceCulture);
            }
        }
        
        public static string Label_ThumbCleanupInfo {
            get {
                return ResourceManager.GetString("Label_ThumbCleanupInfo", resourceCulture);
            }
        }
        
        public static string Label_ThumbFilesOlderThan {
            get {
                return ResourceManager.GetString("Label_ThumbFilesOlderThan", resourceCulture);
            }
        }
        
        public static string Label_ThumbnailCache {
            get {
                return ResourceManager.GetString("Label_ThumbnailCache", resourceCulture);
            }
        }
        
        public static string Label_Transition {
            get {
                return ResourceManager.GetString("Label_Transition", resourceCulture);
            }
        }
        
        public static string Label_TransitionDuration {
            get {
                return ResourceManager.GetString("Label_TransitionDuration", resourceCulture);
            }
        }
        
        public static string Label_TransitionsAndTimes {
            get {
                return ResourceManager.GetString("Label_TransitionsAndTimes", resourceCulture);
            }
        }
        
        public static string Label_ZoomPercent {
            get {
                return ResourceManager.GetString("Label_ZoomPercent", resourceCulture);
            }
        }
        
        public static string Message_AllFoldersRemovedSlideshowStopped {
            get {
                return ResourceManager.GetString("Message_AllFoldersRemovedSlideshowStopped", resourceCulture);
            }
        }
        
        public static string Message_ChangeCachePath_Description {
            get {
                return ResourceManager.GetString("Message_ChangeCachePath_Description", resourceCulture);
            }
        }
        
        public static string Message_CleanupDb_Confirm_Text {
            get {
                return ResourceManager.GetString("Message_CleanupDb_Confirm_Text", resourceCulture);
            }
        }
        
        public static string Message_CleanupDb_Confirm_Title {
            get {
                return ResourceManager.GetString("Message_CleanupDb_Confirm_Title", resourceCulture);
            }
        }
        
        public static string Message_CleanupDb_Result {
            get {
                return ResourceManager.GetString("Message_CleanupDb_Result", resourceCulture);
            }
        }
        
        public static string Message_CleanupLogsConfirm {
            get {
                return ResourceManager.GetString("Message_CleanupLogsConfirm", resourceCulture);
            }
        }
        
        public static string Message_CleanupLogsResult {
            get {
                return ResourceManager.GetString("Message_CleanupLogsResult", resourceCulture);
            }
        }
        
        public static string Message_ClearCache_Text {
            get {
                return ResourceManager.GetString("Message_ClearCache_Text", resourceCulture);
            }
        }
        
        public static string Message_ClearCache_Title {
            get {
                return ResourceManager.GetString("Message_ClearCache_Title", resourceCulture);
            }
        }
        
        public static string Message_ConfirmDelete {
            get {
                return ResourceManager.GetString("Message_ConfirmDelete", resourceCulture);
            }
        }
        
        public static string Message_ConfirmDeleteDefective_Text {
            get {
                return ResourceManager.GetString("Message_ConfirmDeleteDefective_Text", resourceCulture);
            }
        }
        
        public static string Message_ConfirmDeleteDefective_Title {
            get {
                return ResourceManager.GetString("Message_ConfirmDeleteDefective_Title", resourceCulture);
            }
        }
        
        public static string Message_ConfirmDeleteGroup {
            get {
                return ResourceManager.GetString("Message_ConfirmDeleteGroup", resourceCulture);
            }
        }
        
        public static string Message_ConfirmOverwrite {
            get {
                return ResourceManager.GetString("Message_ConfirmOverwrite", resourceCulture);
            }
        }
        
        public static string Message_DeleteDefectiveLogNotFound {
            get {
                return ResourceManager.GetString("Message_DeleteDefectiveLogNotFound", resourceCulture);
            }
        }
        
        public static string Message_DeleteDefectiveSuccess {
            get {
                return ResourceManager.GetString("Message_DeleteDefectiveSuccess", resourceCulture);
            }
        }
        
        public static string Message_EnterGroupName {
            get {
                return ResourceManager.GetString("Message_EnterGroupName", resourceCulture);
            }
        }
        
        public static string Message_EnterProfileName {
            get {
                return ResourceManager.GetString("Message_EnterProfileName", resourceCulture);
            }
        }
        
        public static string Message_EnterSetName {
            get {
                return ResourceManager.GetString("Message_EnterSetName", resourceCulture);
            }
        }
        
        public static string Message_GridCachePath_Text {
            get {
                return ResourceManager.GetString("Message_GridCachePath_Text", resourceCulture);
            }
        }
        
        public static string Message_GridCachePath_Title {
            get {
                return ResourceManager.GetString("Message_GridCachePath_Title", resourceCulture);
            }
        }
        
        public static string Message_GroupNameExists {
            get {
                return ResourceManager.GetString("Message_GroupNameExists", resourceCulture);
            }
        }
        
        public static string Message_InstanceRunning {
            get {
                return ResourceManager.GetString("Message_InstanceRunning", resourceCulture);
            }
        }
        
        public static string Message_NoFoldersForPlayback {
            get {
                return ResourceManager.GetString("Message_NoFoldersForPlayback", resourceCulture);
            }
        }
        
        public static string Message_SettingsReset_Text {
            get {
                return ResourceManager.GetString("Message_SettingsReset_Text", resourceCulture);
            }
        }
        
        public static string Message_SettingsReset_Title {
            get {
                return ResourceManager.GetString("Message_SettingsReset_Title", resourceCulture);
            }
        }
        
        public static string MessageBox_ProfileLoadError {
            get {
                return ResourceManager.GetString("MessageBox_ProfileLoadError", resourceCulture);
            }
        }
        
        public static string MessageBox_SystemProfilesNotDeletable {
            get {
                return ResourceManager.GetString("MessageBox_SystemProfilesNotDeletable", resourceCulture);
            }
        }
        
        public static string MessageBox_Title_ActionNotAllowed {
            get {
                return ResourceManager.GetString("MessageBox_Title_ActionNotAllowed", resourceCulture);
            }
        }
        
        public static string MessageBox_Title_Error {
            get {
                return ResourceManager.GetString("MessageBox_Title_Error", resourceCulture);
            }
        }
        
        public static string MessageBox_Title_GroupNameExists {
            get {
                return ResourceManager.GetString("MessageBox_Title_GroupNameExists", resourceCulture);
            }
        }
        
        public static string Option_AllEffects {
            get {
                return ResourceManager.GetString("Option_AllEffects", resourceCulture);
            }
        }
        
        public static string Option_BlurCurrent {
            get {
                return ResourceManager.GetString("Option_BlurCurrent", resourceCulture);
            }
        }
        
        public static string Option_BlurStatic {
            get {
                return ResourceManager.GetString("Option_BlurStatic", resourceCulture);
            }
        }
        
        public static string Option_Grid1x1 {
            get {
                return ResourceManager.GetString("Option_Grid1x1", resourceCulture);
            }
        }
        
        public static string Option_Grid2x2 {
            get {
                return ResourceManager.GetString("Option_Grid2x2", resourceCulture);
            }
        }
        
        public static string Option_Grid2x3 {
            get {
                return ResourceManager.GetString("Option_Grid2x3", resourceCulture);
            }
        }
        
        public static string Option_Grid3x3 {
            get {
                return ResourceManager.GetString("Option_Grid3x3", resourceCulture);
            }
        }
        
        public static string Option_NewSetUnsaved {
            get {
                return ResourceManager.GetString("Option_NewSetUnsaved", resourceCulture);
            }
        }
        
        public static string Option_StretchFill {
            get {
                return ResourceManager.GetString("Option_StretchFill", resourceCulture);
            }
        }
        
        public static string Option_StretchFit {
            get {
                return ResourceManager.GetString("Option_StretchFit", resourceCulture);
            }
        }
        
        public static string Overlay_EffectName {
            get {
                return ResourceManager.GetString("Overlay_EffectName", resourceCulture);
            }
        }
        
        public static string Radio_LogCleanupSize {
            get {
                return ResourceManager.GetString("Radio_LogCleanupSize", resourceCulture);
            }
        }
        
        public static string Radio_LogCleanupTime {
            get {
                return ResourceManager.GetString("Radio_LogCleanupTime", resourceCulture);
            }
        }
        
        public static string Radio_UseGlobalFolders {
            get {
                return ResourceManager.GetString("Radio_UseGlobalFolders", resourceCulture);
            }
        }
        
        public static string Radio_UseProfileFolders {
            get {
                return ResourceManager.GetString("Radio_UseProfileFolders", resourceCulture);
            }
        }
        
        public static string RadioButton_BlurryCurrentImage {
            get {
                return ResourceManager.GetString("RadioButton_BlurryCurrentImage", resourceCulture);
            }
        }
        
        public static string RadioButton_Chronological {
            get {
                return ResourceManager.GetString("RadioButton_Chronological", resourceCulture);
            }
        }
        
        public static string RadioButton_Color {
            get {
                return ResourceManager.GetString("RadioButton_Color", resourceCulture);
            }
        }
        
        public static string RadioButton_LogicAnd {
            get {
                return ResourceManager.GetString("RadioButton_LogicAnd", resourceCulture);
            }
        }
        
        public static string RadioButton_LogicOr {
            get {
                return ResourceManager.GetString("RadioButton_LogicOr", resourceCulture);
            }
        }
        
        public static string RadioButton_MenuCollapsed {
            get {
                return ResourceManager.GetString("RadioButton_MenuCollapsed", resourceCulture);
            }
        }
        
        public static string RadioButton_MenuExpanded {
            get {
                return ResourceManager.GetString("RadioButton_MenuExpanded", resourceCulture);
            }
        }
        
        public static string RadioButton_Random {
            get {
                return ResourceManager.GetString("RadioButton_Random", resourceCulture);
            }
        }
        
        public static string RadioButton_Sequential {
            get {
                return ResourceManager.GetString("RadioButton_Sequential", resourceCulture);
            }
        }
        
        public static string RadioButton_Simultaneous {
            get {
                return ResourceManager.GetString("RadioButton_Simultaneous", resourceCulture);
            }
        }
        
        public static string RadioButton_StaticImage {
            get {
                return ResourceManager.GetString("RadioButton_StaticImage", resourceCulture);
            }
        }
        
        public static string Ratio_16_9 {
            get {
                return ResourceManager.GetString("Ratio_16_9", resourceCulture);
            }
        }
        
        public static string Ratio_3_2 {
            get {
                return ResourceManager.GetString("Ratio_3_2", resourceCulture);
            }
        }
        
        public static string Ratio_4_3 {
            get {
                return ResourceManager.GetString("Ratio_4_3", resourceCulture);
            }
        }
        
        public static string Ratio_Custom {
            get {
                return ResourceManager.GetString("Ratio_Custom", resourceCulture);
            }
        }
        
        public static string Ratio_Monitor {
            get {
                return ResourceManager.GetString("Ratio_Monitor", resourceCulture);
            }
        }
        
        public static string Ratio_Square {
            get {
                return ResourceManager.GetString("Ratio_Square", resourceCulture);
            }
        }
        
        public static string ScanIntensity_Aggressive {
            get {
                return ResourceManager.GetString("ScanIntensity_Aggressive", resourceCulture);
            }
        }
        
        public static string ScanIntensity_Balanced {
            get {
                return ResourceManager.GetString("ScanIntensity_Balanced", resourceCulture);
            }
        }
        
        public static string ScanIntensity_Max {
            get {
                return ResourceManager.GetString("ScanIntensity_Max", resourceCulture);
            }
        }
        
        public static string ScanIntensity_Mild {
            get {
                return ResourceManager.GetString("ScanIntensity_Mild", resourceCulture);
            }
        }
        
        public static string SettingDesc_AdaptPreviewToMonitor {
            get {
                return ResourceManager.GetString("SettingDesc_AdaptPreviewToMonitor", resourceCulture);
            }
        }
        
        public static string SettingDesc_AlwaysOnTop {
            get {
                return ResourceManager.GetString("SettingDesc_AlwaysOnTop", resourceCulture);
            }
        }
        
        public static string SettingDesc_BackgroundColor {
            get {
                return ResourceManager.GetString("SettingDesc_BackgroundColor", resourceCulture);
            }
        }
        
        public static string SettingDesc_BackgroundImagePath {
            get {
                return ResourceManager.GetString("SettingDesc_BackgroundImagePath", resourceCulture);
            }
        }
        
        public static string SettingDesc_BackgroundMode {
            get {
                return ResourceManager.GetString("SettingDesc_BackgroundMode", resourceCulture);
            }
        }
        
        public static string SettingDesc_BackgroundStretch {
            get {
                return ResourceManager.GetString("SettingDesc_BackgroundStretch", resourceCulture);
            }
        }
        
        public static string SettingDesc_BlurGridSelection {
            get {
                return ResourceManager.GetString("SettingDesc_BlurGridSelection", resourceCulture);
            }
        }
        
        public static string SettingDesc_BlurGridType {
            get {
                return ResourceManager.GetString("SettingDesc_BlurGridType", resourceCulture);
            }
        }
        
        public static string SettingDesc_BlurStaticPath {
            get {
                return ResourceManager.GetString("SettingDesc_BlurStaticPath", resourceCulture);
            }
        }
        
        public static string SettingDesc_BlurStrength {
            get {
                return ResourceManager.GetString("SettingDesc_BlurStrength", resourceCulture);
            }
        }
        
        public static string SettingDesc_BlurType {
            get {
                return ResourceManager.GetString("SettingDesc_BlurType", resourceCulture);
            }
        }
        
        public static string SettingDesc_BlurZoomPercent {
            get {
                return ResourceManager.GetString("SettingDesc_BlurZoomPercent", resourceCulture);
            }
        }
        
        public static string SettingDesc_CombineEffects {
            get {
                return ResourceManager.GetString("SettingDesc_CombineEffects", resourceCulture);
            }
        }
        
        public static string SettingDesc_DbRetentionDays {
            get {
                return ResourceManager.GetString("SettingDesc_DbRetentionDays", resourceCulture);
            }
        }
        
        public static string SettingDesc_EffectOrder {
            get {
                return ResourceManager.GetString("SettingDesc_EffectOrder", resourceCulture);
            }
        }
        
        public static string SettingDesc_EnableRawSupport {
            get {
                return ResourceManager.GetString("SettingDesc_EnableRawSupport", resourceCulture);
            }
        }
        
        public static string SettingDesc_ExcludeFileNameParts {
            get {
                return ResourceManager.GetString("SettingDesc_ExcludeFileNameParts", resourceCulture);
            }
        }
        
        public static string SettingDesc_ExcludeFileTypes {
            get {
                return ResourceManager.GetString("SettingDesc_ExcludeFileTypes", resourceCulture);
            }
        }
        
        public static string SettingDesc_ExcludeKeywords {
            get {
                return ResourceManager.GetString("SettingDesc_ExcludeKeywords", resourceCulture);
            }
        }
        
        public static string SettingDesc_FileNameFilter {
            get {
                return ResourceManager.GetString("SettingDesc_FileNameFilter", resourceCulture);
            }
        }
        
        public static string SettingDesc_FileNameFilterMode {
            get {
                return ResourceManager.GetString("SettingDesc_FileNameFilterMode", resourceCulture);
            }
        }
        
        public static string SettingDesc_FolderHistory {
            get {
                return ResourceManager.GetString("SettingDesc_FolderHistory", resourceCulture);
            }
        }
        
        public static string SettingDesc_Folders {
            get {
                return ResourceManager.GetString("SettingDesc_Folders", resourceCulture);
            }
        }
        
        public static string SettingDesc_GlobalCrossfadeStrength {
            get {
                return ResourceManager.GetString("SettingDesc_GlobalCrossfadeStrength", resourceCulture);
            }
        }
        
        public static string SettingDesc_GridAspectRatioMode {
            get {
                return ResourceManager.GetString("SettingDesc_GridAspectRatioMode", resourceCulture);
            }
        }
        
        public static string SettingDesc_GridCustomAspectRatio {
            get {
                return ResourceManager.GetString("SettingDesc_GridCustomAspectRatio", resourceCulture);
            }
        }
        
        public static string SettingDesc_GridDisplayZoomPercent {
            get {
                return ResourceManager.GetString("SettingDesc_GridDisplayZoomPercent", resourceCulture);
            }
        }
        
        public static string SettingDesc_GridFadeDelayMs {
            get {
                return ResourceManager.GetString("SettingDesc_GridFadeDelayMs", resourceCulture);
            }
        }
        
        public static string SettingDesc_GridFadeDurationSec {
            get {
                return ResourceManager.GetString("SettingDesc_GridFadeDurationSec", resourceCulture);
            }
        }
        
        public static string SettingDesc_GridImageStretchMode {
            get {
                return ResourceManager.GetString("SettingDesc_GridImageStretchMode", resourceCulture);
            }
        }
        
        public static string SettingDesc_GridLayoutStyle {
            get {
                return ResourceManager.GetString("SettingDesc_GridLayoutStyle", resourceCulture);
            }
        }
        
        public static string SettingDesc_GridModeBlockedTransitions {
            get {
                return ResourceManager.GetString("SettingDesc_GridModeBlockedTransitions", resourceCulture);
            }
        }
        
        public static string SettingDesc_GridPreloadMultiplier {
            get {
                return ResourceManager.GetString("SettingDesc_GridPreloadMultiplier", resourceCulture);
            }
        }
        
        public static string SettingDesc_GridTransitionZoomPercent {
            get {
                return ResourceManager.GetString("SettingDesc_GridTransitionZoomPercent", resourceCulture);
            }
        }
        
        public static string SettingDesc_HideCursor {
            get {
                return ResourceManager.GetString("SettingDesc_HideCursor", resourceCulture);
            }
        }
        
        public static string SettingDesc_ImageDuration {
            get {
                return ResourceManager.GetString("SettingDesc_ImageDuration", resourceCulture);
            }
        }
        
        public static string SettingDesc_ImageDurationUnit {
            get {
                return ResourceManager.GetString("SettingDesc_ImageDurationUnit", resourceCulture);
            }
        }
        
        public static string SettingDesc_ImageFormatFilter {
            get {
                return ResourceManager.GetString("SettingDesc_ImageFormatFilter", resourceCulture);
            }
        }
        
        public static string SettingDesc_IncludeFileNameParts {
            get {
                return ResourceManager.GetString("SettingDesc_IncludeFileNameParts", resourceCulture);
            }
        }
        
        public static string SettingDesc_IncludeFileTypes {
            get {
                return ResourceManager.GetString("SettingDesc_IncludeFileTypes", resourceCulture);
            }
        }
        
        public static string SettingDesc_IncludeKeywords {
            get {
                return ResourceManager.GetString("SettingDesc_IncludeKeywords", resourceCulture);
            }
        }
        
        public static string SettingDesc_IncludeKeywordsLogic {
            get {
                return ResourceManager.GetString("SettingDesc_IncludeKeywordsLogic", resourceCulture);
            }
        }
        
        public static string SettingDesc_IncludeSubfolders {
            get {
                return ResourceManager.GetString("SettingDesc_IncludeSubfolders", resourceCulture);
            }
        }
        
        public static string SettingDesc_IsMouseWheelNavigationEnabled {
            get {
                return ResourceManager.GetString("SettingDesc_IsMouseWheelNavigationEnabled", resourceCulture);
            }
        }
        
        public static string SettingDesc_IsSetsEnabled {
            get {
                return ResourceManager.GetString("SettingDesc_IsSetsEnabled", resourceCulture);
            }
        }
        
        public static string SettingDesc_Language {
            get {
                return ResourceManager.GetString("SettingDesc_Language", resourceCulture);
            }
        }
        
        public static string SettingDesc_LogCleanupAutomatic {
            get {
                return ResourceManager.GetString("SettingDesc_LogCleanupAutomatic", resourceCulture);
            }
        }
        
        public static string SettingDesc_LogCleanupMode {
            get {
                return ResourceManager.GetString("SettingDesc_LogCleanupMode", resourceCulture);
            }
        }
        
        public static string SettingDesc_LogMaxSizeUnit {
            get {
                return ResourceManager.GetString("SettingDesc_LogMaxSizeUnit", resourceCulture);
            }
        }
        
        public static string SettingDesc_LogMaxSizeValue {
            get {
                return ResourceManager.GetString("SettingDesc_LogMaxSizeValue", resourceCulture);
            }
        }
        
        public static string SettingDesc_LogRetentionUnit {
            get {
                return ResourceManager.GetString("SettingDesc_LogRetentionUnit", resourceCulture);
            }
        }
        
        public static string SettingDesc_LogRetentionValue {
            get {
                return ResourceManager.GetString("SettingDesc_LogRetentionValue", resourceCulture);
            }
        }
        
        public static string SettingDesc_Loop {
            get {
                return ResourceManager.GetString("SettingDesc_Loop", resourceCulture);
            }
        }
        
        public static string SettingDesc_MaxScanParallelism {
            get {
                return ResourceManager.GetString("SettingDesc_MaxScanParallelism", resourceCulture);
            }
        }
        
        public static string SettingDesc_PreferredMonitorDeviceName {
            get {
                return ResourceManager.GetString("SettingDesc_PreferredMonitorDeviceName", resourceCulture);
            }
        }
        
        public static string SettingDesc_PreIndexDebounceTimeMs {
            get {
                return ResourceManager.GetString("SettingDesc_PreIndexDebounceTimeMs", resourceCulture);
            }
        }
        
        public static string SettingDesc_ProfileFolderMode {
            get {
                return ResourceManager.GetString("SettingDesc_ProfileFolderMode", resourceCulture);
            }
        }
        
        public static string SettingDesc_ProfilesEnabled {
            get {
                return ResourceManager.GetString("SettingDesc_ProfilesEnabled", resourceCulture);
            }
        }
        
        public static string SettingDesc_RememberSettings {
            get {
                return ResourceManager.GetString("SettingDesc_RememberSettings", resourceCulture);
            }
        }
        
        public static string SettingDesc_ScanInterBatchDelayMs {
            get {
                return ResourceManager.GetString("SettingDesc_ScanInterBatchDelayMs", resourceCulture);
            }
        }
        
        public static string SettingDesc_SelectedTransitionGroup {
            get {
                return ResourceManager.GetString("SettingDesc_SelectedTransitionGroup", resourceCulture);
            }
        }
        
        public static string SettingDesc_SetFolderMode {
            get {
                return ResourceManager.GetString("SettingDesc_SetFolderMode", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShaderStrength {
            get {
                return ResourceManager.GetString("SettingDesc_ShaderStrength", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowCamera {
            get {
                return ResourceManager.GetString("SettingDesc_ShowCamera", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowDate {
            get {
                return ResourceManager.GetString("SettingDesc_ShowDate", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowExif {
            get {
                return ResourceManager.GetString("SettingDesc_ShowExif", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowFileName {
            get {
                return ResourceManager.GetString("SettingDesc_ShowFileName", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowFileSize {
            get {
                return ResourceManager.GetString("SettingDesc_ShowFileSize", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowFocal {
            get {
                return ResourceManager.GetString("SettingDesc_ShowFocal", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowInGridMode {
            get {
                return ResourceManager.GetString("SettingDesc_ShowInGridMode", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowLens {
            get {
                return ResourceManager.GetString("SettingDesc_ShowLens", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowLoopCount {
            get {
                return ResourceManager.GetString("SettingDesc_ShowLoopCount", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowPlayedCount {
            get {
                return ResourceManager.GetString("SettingDesc_ShowPlayedCount", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowRemainingCount {
            get {
                return ResourceManager.GetString("SettingDesc_ShowRemainingCount", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowResolution {
            get {
                return ResourceManager.GetString("SettingDesc_ShowResolution", resourceCulture);
            }
        }
        
        public static string SettingDesc_ShowTotalCount {
            get {
                return ResourceManager.GetString("SettingDesc_ShowTotalCount", resourceCulture);
            }
        }
        
        public static string SettingDesc_SortDirection {
            get {
                return ResourceManager.GetString("SettingDesc_SortDirection", resourceCulture);
            }
        }
        
        public static string SettingDesc_SortOrder {
            get {
                return ResourceManager.GetString("SettingDesc_SortOrder", resourceCulture);
            }
        }
        
        public static string SettingDesc_ThumbnailSize {
            get {
                return ResourceManager.GetString("SettingDesc_ThumbnailSize", resourceCulture);
            }
        }
        
        public static string SettingDesc_Transition {
            get {
                return ResourceManager.GetString("SettingDesc_Transition", resourceCulture);
            }
        }
        
        public static string SettingDesc_TransitionDuration {
            get {
                return ResourceManager.GetString("SettingDesc_TransitionDuration", resourceCulture);
            }
        }
        
        public static string SettingDesc_UseGlobalCrossfade {
            get {
                return ResourceManager.GetString("SettingDesc_UseGlobalCrossfade", resourceCulture);
            }
        }
        
        public static string SettingDesc_ZoomEffectPercent {
            get {
                return ResourceManager.GetString("SettingDesc_ZoomEffectPercent", resourceCulture);
            }
        }
        
        public static string SettingDesc_ZoomMaxPercent {
            get {
                return ResourceManager.GetString("SettingDesc_ZoomMaxPercent", resourceCulture);
            }
        }
        
        public static string SettingDesc_ZoomMinPercent {
            get {
                return ResourceManager.GetString("SettingDesc_ZoomMinPercent", resourceCulture);
            }
        }
        
        public static string Settings_Tab_Background {
            get {
                return ResourceManager.GetString("Settings_Tab_Background", resourceCulture);
            }
        }
        
        public static string Settings_Tab_Database {
            get {
                return ResourceManager.GetString("Settings_Tab_Database", resourceCulture);
            }
        }
        
        public static string Settings_Tab_Effects {
            get {
                return ResourceManager.GetString("Settings_Tab_Effects", resourceCulture);
            }
        }
        
        public static string Settings_Tab_Grid {
            get {
                return ResourceManager.GetString("Settings_Tab_Grid", resourceCulture);
            }
        }
        
        public static string Settings_Tab_System {
            get {
                return ResourceManager.GetString("Settings_Tab_System", resourceCulture);
            }
        }
        
        public static string Sort_Ascending {
            get {
                return ResourceManager.GetString("Sort_Ascending", resourceCulture);
            }
        }
        
        public static string Sort_CaptureTime {
            get {
                return ResourceManager.GetString("Sort_CaptureTime", resourceCulture);
            }
        }
        
        public static string Sort_CreationDate {
            get {
                return ResourceManager.GetString("Sort_CreationDate", resourceCulture);
            }
        }
        
        public static string Sort_Descending {
            get {
                return ResourceManager.GetString("Sort_Descending", resourceCulture);
            }
        }
        
        public static string Sort_FileName {
            get {
                return ResourceManager.GetString("Sort_FileName", resourceCulture);
            }
        }
        
        public static string Sort_FolderPath {
            get {
                return ResourceManager.GetString("Sort_FolderPath", resourceCulture);
            }
        }
        
        public static string Sort_Random {
            get {
                return ResourceManager.GetString("Sort_Random", resourceCulture);
            }
        }
        
        public static string Status_ActiveFilters {
            get {
                return ResourceManager.GetString("Status_ActiveFilters", resourceCulture);
            }
        }
        
        public static string Status_AddFoldersFirst {
            get {
                return ResourceManager.GetString("Status_AddFoldersFirst", resourceCulture);
            }
        }
        
        public static string Status_FilterApplied {
            get {
                return ResourceManager.GetString("Status_FilterApplied", resourceCulture);
            }
        }
        
        public static string Status_FolderAddedFromHistory {
            get {
                return ResourceManager.GetString("Status_FolderAddedFromHistory", resourceCulture);
            }
        }
        
        public static string Status_KeywordsFound {
            get {
                return ResourceManager.GetString("Status_KeywordsFound", resourceCulture);
            }
        }
        
        public static string Status_NoKeywordsFound {
            get {
                return ResourceManager.GetString("Status_NoKeywordsFound", resourceCulture);
            }
        }
        
        public static string Status_NoProfileToDelete {
            get {
                return ResourceManager.GetString("Status_NoProfileToDelete", resourceCulture);
            }
        }
        
        public static string Status_NoSetSelected {
            get {
                return ResourceManager.GetString("Status_NoSetSelected", resourceCulture);
            }
        }
        
        public static string Status_Paused {
            get {
                return ResourceManager.GetString("Status_Paused", resourceCulture);
            }
        }
        
        public static string Status_ProfileDeleted {
            get {
                return ResourceManager.GetString("Status_ProfileDeleted", resourceCulture);
            }
        }
        
        public static string Status_ProfileLoaded {
            get {
                return ResourceManager.GetString("Status_ProfileLoaded", resourceCulture);
            }
        }
        
        public static string Status_ProfileSaved {
            get {
                return ResourceManager.GetString("Status_ProfileSaved", resourceCulture);
            }
        }
        
        public static string Status_QuickSaveUpdated {
            get {
                return ResourceManager.GetString("Status_QuickSaveUpdated", resourceCulture);
            }
        }
        
        public static string Status_ReadingKeywords {
            get {
                return ResourceManager.GetString("Status_ReadingKeywords", resourceCulture);
            }
        }
        
        public static string Status_RestartRequired {
            get {
                return ResourceManager.GetString("Status_RestartRequired", resourceCulture);
            }
        }
        
        public static string Status_Resuming {
            get {
                return ResourceManager.GetString("Status_Resuming", resourceCulture);
            }
        }
        
        public static string Status_Scan_CacheLoaded {
            get {
                return ResourceManager.GetString("Status_Scan_CacheLoaded", resourceCulture);
            }
        }
        
        public static string Status_Scan_CheckingFiles {
            get {
                return ResourceManager.GetString("Status_Scan_CheckingFiles", resourceCulture);
            }
        }
        
        public static string Status_Scan_ValidatedFromDb {
            get {
                return ResourceManager.GetString("Status_Scan_ValidatedFromDb", resourceCulture);
            }
        }
        
        public static string Status_Scan_Validating {
            get {
                return ResourceManager.GetString("Status_Scan_Validating", resourceCulture);
            }
        }
        
        public static string Status_SetLoaded {
            get {
                return ResourceManager.GetString("Status_SetLoaded", resourceCulture);
            }
        }
        
        public static string Status_SetNoFolders {
            get {
                return ResourceManager.GetString("Status_SetNoFolders", resourceCulture);
            }
        }
        
        public static string Status_SetNoImagesAfterFilter {
            get {
                return ResourceManager.GetString("Status_SetNoImagesAfterFilter", resourceCulture);
            }
        }
        
        public static string Status_SetPlaybackEnded {
            get {
                return ResourceManager.GetString("Status_SetPlaybackEnded", resourceCulture);
            }
        }
        
        public static string Status_SetProfileActive {
            get {
                return ResourceManager.GetString("Status_SetProfileActive", resourceCulture);
            }
        }
        
        public static string Status_SetRepetitionStarted {
            get {
                return ResourceManager.GetString("Status_SetRepetitionStarted", resourceCulture);
            }
        }
        
        public static string Status_SetSaved {
            get {
                return ResourceManager.GetString("Status_SetSaved", resourceCulture);
            }
        }
        
        public static string Status_SlideshowEnded {
            get {
                return ResourceManager.GetString("Status_SlideshowEnded", resourceCulture);
            }
        }
        
        public static string Status_SlideshowRunning {
            get {
                return ResourceManager.GetString("Status_SlideshowRunning", resourceCulture);
            }
        }
        
        public static string Status_SlideshowStarting {
            get {
                return ResourceManager.GetString("Status_SlideshowStarting", resourceCulture);
            }
        }
        
        public static string Status_SlideshowStopped {
            get {
                return ResourceManager.GetString("Status_SlideshowStopped", resourceCulture);
            }
        }
        
        public static string Status_WaitingForImages {
            get {
                return ResourceManager.GetString("Status_WaitingForImages", resourceCulture);
            }
        }
        
        public static string Stretch_Uniform {
            get {
                return ResourceManager.GetString("Stretch_Uniform", resourceCulture);
            }
        }
        
        public static string Stretch_UniformToFill {
            get {
                return ResourceManager.GetString("Stretch_UniformToFill", resourceCulture);
            }
        }
        
        public static string Title_ConfirmDelete {
            get {
                return ResourceManager.GetString("Title_ConfirmDelete", resourceCulture);
            }
        }
        
        public static string Title_ConfirmOverwrite {
            get {
                return ResourceManager.GetString("Title_ConfirmOverwrite", resourceCulture);
            }
        }
        
        public static string Title_EffectGroupManager {
            get {
                return ResourceManager.GetString("Title_EffectGroupManager", resourceCulture);
            }
        }
        
        public static string Title_FileTypeFilterWindow {
            get {
                return ResourceManager.GetString("Title_FileTypeFilterWindow", resourceCulture);
            }
        }
        
        public static string Title_FilterWindow {
            get {
                return ResourceManager.GetString("Title_FilterWindow", resourceCulture);
            }
        }
        
        public static string Title_FolderImporter {
            get {
                return ResourceManager.GetString("Title_FolderImporter", resourceCulture);
            }
        }
        
        public static string Title_Help {
            get {
                return ResourceManager.GetString("Title_Help", resourceCulture);
            }
        }
        
        public static string Title_Info {
            get {
                return ResourceManager.GetString("Title_Info", resourceCulture);
            }
        }
        
        public static string Title_InstanceRunning {
            get {
                return ResourceManager.GetString("Title_InstanceRunning", resourceCulture);
            }
        }
        
        public static string Title_LanguageChanged {
            get {
                return ResourceManager.GetString("Title_LanguageChanged", resourceCulture);
            }
        }
        
        public static string Title_NoImagesFound {
            get {
                return ResourceManager.GetString("Title_NoImagesFound", resourceCulture);
            }
        }
        
        public static string Title_ProfileViewer {
            get {
                return ResourceManager.GetString("Title_ProfileViewer", resourceCulture);
            }
        }
        
        public static string Title_SaveProfile {
            get {
                return ResourceManager.GetString("Title_SaveProfile", resourceCulture);
            }
        }
        
        public static string Title_SaveSet {
            get {
                return ResourceManager.GetString("Title_SaveSet", resourceCulture);
            }
        }
        
        public static string Tooltip_AutoSetImageDuration {
            get {
                return ResourceManager.GetString("Tooltip_AutoSetImageDuration", resourceCulture);
            }
        }
        
        public static string Tooltip_DbDebounceTime {
            get {
                return ResourceManager.GetString("Tooltip_DbDebounceTime", resourceCulture);
            }
        }
        
        public static string Tooltip_GridPreloadBuffer {
            get {
                return ResourceManager.GetString("Tooltip_GridPreloadBuffer", resourceCulture);
            }
        }
        
        public static string Tooltip_MonitorSelection {
            get {
                return ResourceManager.GetString("Tooltip_MonitorSelection", resourceCulture);
            }
        }
        
        public static string Tooltip_ScanInterBatchDelay {
            get {
                return ResourceManager.GetString("Tooltip_ScanInterBatchDelay", resourceCulture);
            }
        }
        
        public static string Unit_Days {
            get {
                return ResourceManager.GetString("Unit_Days", resourceCulture);
            }
        }
        
        public static string Unit_GB {
            get {
                return ResourceManager.GetString("Unit_GB", resourceCulture);
            }
        }
        
        public static string Unit_Hours {
            get {
                return ResourceManager.GetString("Unit_Hours", resourceCulture);
            }
        }
        
        public static string Unit_MB {
            get {
                return ResourceManager.GetString("Unit_MB", resourceCulture);
            }
        }
        
        public static string Unit_Minutes {
            get {
                return ResourceManager.GetString("Unit_Minutes", resourceCulture);
            }
        }
        
        public static string Unit_Months {
            get {
                return ResourceManager.GetString("Unit_Months", resourceCulture);
            }
        }
        
        public static string Unit_Seconds {
            get {
                return ResourceManager.GetString("Unit_Seconds", resourceCulture);
            }
        }
        
        public static string Unit_Years {
            get {
                return ResourceManager.GetString("Unit_Years", resourceCulture);
            }
        }
        
        public static string Warning_Message_ScanActive {
            get {
                return ResourceManager.GetString("Warning_Message_ScanActive", resourceCulture);
            }
        }
        
        public static string Warning_Title_ConfirmClose {
            get {
                return ResourceManager.GetString("Warning_Title_ConfirmClose", resourceCulture);
            }
        }
        
        public static string WindowTitle_DeveloperMode {
            get {
                return ResourceManager.GetString("WindowTitle_DeveloperMode", resourceCulture);
            }
        }
        
        public static string WindowTitle_Settings {
            get {
                return ResourceManager.GetString("WindowTitle_Settings", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
