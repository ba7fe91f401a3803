using System.Collections.Generic;
using System.Linq;
using SlideImageShow.Services;

namespace SlideImageShow.Models
{
    /// <summary>
    /// Holds both profile-specific and global settings in one object. CopyFrom copies every public
    /// writable property by reflection, so a new property with a setter is copied automatically and
    /// a get-only one never is.
    /// </summary>
    public class AppSettings
    {
        // Profile-specific settings
        public string ProfileName { get; set; } = "Standard"; // Default profile name
        public List<string> Folders { get; set; } = new(); // Profile-specific folders
        public bool IncludeSubfolders { get; set; } = true; // Profile-specific subfolder setting
        public bool ShowActiveEffect { get; set; }
        /// <summary>
        /// Has no initializer, so it starts as the first TransitionType member, CrossFade.
        /// </summary>
        public TransitionType Transition { get; set; }

        // Background settings (profile-specific)
        public string BackgroundMode { get; set; } = "Solid";      // "Solid" or "Image"
        public string BackgroundColor { get; set; } = "000000";    // Hex color (default: black)
        public string BackgroundImagePath { get; set; } = "";      // Path to custom background image

        // EXIF display settings (profile-specific)
        public bool ShowExif { get; set; } = true;
        public bool ShowDate { get; set; } = true;
        public bool ShowCamera { get; set; } = true;
        public bool ShowLens { get; set; } = true;
        public bool ShowFocal { get; set; } = true;
        public bool ShowResolution { get; set; } = true;
        public bool ShowFileSize { get; set; } = true;
        public bool ShowFileName { get; set; } = true;
        public bool ShowTotalCount { get; set; } = true;
        public bool ShowPlayedCount { get; set; } = true;
        public bool ShowRemainingCount { get; set; } = true;
        public bool ShowLoopCount { get; set; } = true;

        // Playback settings (profile-specific)
        public double ImageDuration { get; set; } = 3.0;
        public double TransitionDuration { get; set; } = 2.0;
        public bool Loop { get; set; } = true;
        public bool AutoSetImageDuration { get; set; }

        // Transition settings (profile-specific)
        public string EffectOrder { get; set; } = "Chronological"; // Sequential, Chronological or Random

        // Global settings (not profile-specific)
        public string SelectedTransitionGroup { get; set; } = "Alle Effekte";

        public bool CombineEffects { get; set; } = false;
        public bool UseGlobalCrossfade { get; set; } = false;
        public int GlobalCrossfadeStrength { get; set; } = 50;
        public int ShaderStrength { get; set; } = 50;
        /// <summary>
        /// Computed and get-only, so CopyFrom skips it. The match is exact and case-sensitive:
        /// "Single" or any other value gives false.
        /// </summary>
        public bool ShowInGridMode => DisplayMode == "Grid" || DisplayMode == "Split" || DisplayMode == "Mosaic" || DisplayMode == "Collage";

        // Separater Zoom für den Übergang
        public int GridTransitionZoomPercent { get; set; } = 100;

        // Separater Grid-Zoom
        public int GridDisplayZoomPercent { get; set; } = 100;

        public bool HideCursor { get; set; } = false;

        // Globale Einstellung: Pfad zum temporären Grid-Cache
        public string GridCachePath { get; set; } = ""; // Wird zur Laufzeit bestimmt

        // Profil-Einstellung: Anzeigemodus
        public string DisplayMode { get; set; } = "Single"; // "Single", "Split", "Grid", "Mosaic" or "Collage"

        // Profil-Einstellung: Gewähltes Split-Layout
        public string SplitLayoutStyle { get; set; } = "1x2"; // e.g. "1x2", "2x2", "2x2-Left"

        // Profil-Einstellung: Gewähltes Grid-Layout
        public string GridLayoutStyle { get; set; } = "1x2"; // e.g. "1x2", "2x2", "3x3" etc.

        // Profil-Einstellung: Anzahl der Bilder für dynamische Grids/Collagen
        public int DynamicLayoutImageCount { get; set; } = 9;

        // Profil-Einstellung: Zeilenhöhe für die Collage
        public int CollageRowHeight { get; set; } = 250;

        // Profil-Einstellung: Bildstretch-Modus innerhalb der Grid-Zellen
        public string GridImageStretchMode { get; set; } = "Uniform"; // "Uniform", "Fill"

        // Profil-Einstellung: Preload-Multiplikator für Grid/Collage/Mosaic
        public int GridPreloadMultiplier { get; set; } = 2;

        // Global settings
        public List<string> FolderHistory { get; set; } = new();
        public bool RememberSettings { get; set; } = true;
        public string SortOrder { get; set; } = "Zufällig";
        public string BlurType { get; set; } = "Current";
        public string BlurStaticPath { get; set; } = "";
        public int BlurStrength { get; set; } = 20;
        public string BlurGridType { get; set; } = "1x1";
        public int BlurGridSelection { get; set; } = 1;
        public int BlurZoomPercent { get; set; }

        // Global UI settings
        public bool AdaptPreviewToMonitor { get; set; } = true;
        public bool AlwaysOnTop { get; set; } = false;
        public bool ProfilesEnabled { get; set; } = false; // Global toggle for profile expander visibility
        public bool IsFiltersExpanded { get; set; } = false; // Persisted expansion state for Filters section
        public bool IsPlaybackExpanded { get; set; } = false; // Persisted expansion state for Playback section
        public bool IsBackgroundExpanded { get; set; } = false; // Persisted expansion state for Background section
        public bool IsExifOverlayExpanded { get; set; } = false; // Persisted expansion state for EXIF Overlay section
        public bool IsProfilesExpanded { get; set; } = false; // Persisted expansion state for Profiles section
        public bool IsMouseWheelNavigationEnabled { get; set; } = true; // Mouse wheel navigation
        public bool IsSetsEnabled { get; set; } = false; // Global toggle for sets
        public bool IsSetsExpanded { get; set; } = false; // Persisted expansion state for Sets section
        /// <summary>
        /// Described as runtime state, but it is writable, so CopyFrom still copies it along with
        /// the persisted values.
        /// </summary>
        public bool IsProfileActive { get; set; } = false; // Runtime state for single profile activation
        public bool IsSetActive { get; set; } = false;     // Runtime state for set activation


        public string BackgroundStretch { get; set; } = "UniformToFill";
        public int ThumbnailSize { get; set; } = 200;
        /// <summary>
        /// 1825 days is 5 × 365.
        /// </summary>
        public int DbRetentionDays { get; set; } = 1825;
        public bool EnableRawSupport { get; set; } = false;

        public bool LogCleanupAutomatic { get; set; } = false;

        public int ZoomEffectPercent { get; set; } = 100;
        /// <summary>
        /// Has no initializer, so it starts at 0 while ZoomMaxPercent starts at 100.
        /// </summary>
        public int ZoomMinPercent { get; set; }
        public int ZoomMaxPercent { get; set; } = 100;

        // Multi-monitor support
        public string PreferredMonitorDeviceName { get; set; } = "";

        // Grid page transition fade settings
        public double GridFadeDurationSec { get; set; } = 0.5;
        public int GridFadeDelayMs { get; set; } = 500;

        // Grid-Animationsmodus ("Simultaneous" / "Sequential")
        public string GridAnimationMode { get; set; } = "Sequential";

        // Indexing & scanning performance controls (not profile specific)
        public int PreIndexDebounceTimeMs { get; set; } = 1000; // default 1s
        public int ScanInterBatchDelayMs { get; set; } = 150;   // default 150ms
        public int MaxScanParallelism { get; set; } = 2;        // default 2
        /// <summary>
        /// The collection expression creates a new empty List&lt;string&gt; for each instance, just
        /// like new() above.
        /// </summary>
        public List<string> IncludeKeywords { get; set; } = [];
        public List<string> ExcludeKeywords { get; set; } = [];
        public List<string> IncludeFileTypes { get; set; } = [];
        public List<string> ExcludeFileTypes { get; set; } = [];
        public string FileNameFilter { get; set; } = ""; // Text of the file name filter box
        public string FileNameFilterMode { get; set; } = "contains"; // "contains", "doesnotcontain", "startswith" or "endswith"
        public List<string> IncludeFileNameParts { get; set; } = []; // List of required file name parts
        public List<string> ExcludeFileNameParts { get; set; } = []; // List of excluded file name parts
        public string Language { get; set; } = "de-DE"; // Default language
        public string ImageFormatFilter { get; set; } = "Egal"; // "Egal", "Querformat", "Hochformat"
        public string SortDirection { get; set; } = "Aufsteigend";
        public string ImageDurationUnit { get; set; } = "s"; // "s" or "ms"
        public string ProfileFolderMode { get; set; } = "Global"; // "Global" or "Specific"
        public bool IsFoldersExpanded { get; set; } = true;
        public bool IsTransitionsAndTimesExpanded { get; set; } = true;
        public bool IsMenuExpanded { get; set; } = true;
        public string IncludeKeywordsLogic { get; set; } = "OR"; // "OR" or "AND"
        public string GridAspectRatioMode { get; set; } = "Monitor"; // "Monitor", "Custom"
        public double GridCustomAspectRatio { get; set; } = 1.77; // Used if Mode is "Custom"
        public string SetFolderMode { get; set; } = "Global";
        public string LastFolderImporterPath { get; set; } = ""; // Persists the last path chosen in FolderSelectorWindow

        // Log Cleanup Settings
        public string LogCleanupMode { get; set; } = "Time"; // "Time" or "Size"
        public int LogRetentionValue { get; set; } = 1;
        public string LogRetentionUnit { get; set; } = "Months"; // Minutes, Hours, Days, Months, Years
        public int LogMaxSizeValue { get; set; } = 100;
        public string LogMaxSizeUnit { get; set; } = "MB"; // KB, MB, GB

        // Expansion states for Filter sections
        public bool IsImageFormatFilterExpanded { get; set; } = true;
        public bool IsFileNameFilterExpanded { get; set; } = true;
        public bool IsKeywordFilterExpanded { get; set; } = true;
        public bool IsFileTypeFilterExpanded { get; set; } = true;

        public List<string> GridModeBlockedTransitions { get; set; } = new();

        public bool IsErrorLogEnabled { get; set; } = true;
        public bool IsDefectiveLogEnabled { get; set; } = true;
        public bool IsCrashReportLogEnabled { get; set; } = true;
        public bool IsSessionDebugLogEnabled { get; set; } = true;
        public bool IsProfileLogEnabled { get; set; } = true;
        public bool IsFolderScanLogEnabled { get; set; } = false;
        public bool IsGridCacheLogEnabled { get; set; } = false;

        // Thumbnail Retention Settings
        public int ThumbRetentionValue { get; set; } = 1;
        public string ThumbRetentionUnit { get; set; } = "Years"; // Minutes, Hours, Days, Months, Years

        public AppSettings()
        {
        }

        // Copy constructor
        public AppSettings(AppSettings other)
        {
            // Property initializers run first, then CopyFrom overwrites every writable property
            // with the value from other.
            CopyFrom(other);
        }

        /// <summary>
        /// other must not be null, because reflection reading an instance property from a null
        /// target throws. Using typeof(AppSettings) means only properties declared on AppSettings
        /// are copied, even for a derived instance.
        /// </summary>
        public void CopyFrom(AppSettings other)
        {
            var properties = typeof(AppSettings).GetProperties().Where(p => p.CanWrite);
            foreach (var prop in properties)
            {
                var value = prop.GetValue(other);
                // A null list fails this pattern and is assigned as null in the else branch.
                if (value is List<string> list)
                {
                    // Create a copy of the list to ensure settings are independent
                    prop.SetValue(this, new List<string>(list));
                }
                else
                {
                    // Strings, numbers, bools and enums are assigned directly. Any new
                    // reference-type property other than List<string> would be shared between both
                    // instances.
                    prop.SetValue(this, value);
                }
            }
        }
    }
}
