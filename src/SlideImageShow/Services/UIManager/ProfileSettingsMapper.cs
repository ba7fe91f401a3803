/*
 * Copies a fixed set of profile-related properties from a loaded AppSettings into the active one,
 * whether or not the source file contained them. String lists are copied into new List instances,
 * so later edits to either object do not reach the other; every other value is assigned directly.
 * Properties not named here, such as AlwaysOnTop or GridCachePath, keep target's values.
 */
using System.Collections.Generic;
using SlideImageShow.Models;

namespace SlideImageShow.Services.UIManager
{
    /// <summary>
    /// Kapselt die Kopierlogik von AppSettings → aktiven Settings
    /// beim Profil/Set-Wechsel. So bleibt MainWindow schlank.
    /// </summary>
    public static class ProfileSettingsMapper
    {
        /// <summary>
        /// Überträgt relevante Einstellungen aus <paramref name="source"/> (z. B. aus einem Profil / Set geladen)
        /// in die aktuell aktiven Settings <paramref name="target"/>.
        /// </summary>
        /// <param name="source">Geladene Settings (z. B. Profil/Set)</param>
        /// <param name="target">Aktuell aktive Settings (z. B. _settings im MainWindow)</param>
        public static void ApplyProfileSettings(AppSettings source, AppSettings target)
        {
            // --- Folders & Subfolders ---
            target.Folders = new List<string>(source.Folders);
            // These are copied together with the folder list above, so the image source switches
            // as one unit.
            target.IncludeSubfolders = source.IncludeSubfolders;
            target.EnableRawSupport = source.EnableRawSupport;

            // --- Background ---
            target.BackgroundMode = source.BackgroundMode;
            // Copied regardless of BackgroundMode, so target carries the profile's values for
            // every background mode.
            target.BackgroundColor = source.BackgroundColor;
            target.BackgroundImagePath = source.BackgroundImagePath;
            target.BackgroundStretch = source.BackgroundStretch;

            // --- Blur ---
            target.BlurType = source.BlurType;
            // As with the background, all blur parameters are taken over whatever BlurType is
            // selected.
            target.BlurStaticPath = source.BlurStaticPath;
            target.BlurStrength = source.BlurStrength;
            target.BlurZoomPercent = source.BlurZoomPercent;
            target.BlurGridType = source.BlurGridType;
            target.BlurGridSelection = source.BlurGridSelection;

            // --- Crossfade ---
            target.UseGlobalCrossfade = source.UseGlobalCrossfade;
            // The zoom percentages travel with the crossfade group and are taken as stored,
            // without clamping or comparing minimum and maximum.
            target.GlobalCrossfadeStrength = source.GlobalCrossfadeStrength;
            target.ShaderStrength = source.ShaderStrength;
            target.ZoomEffectPercent = source.ZoomEffectPercent;
            target.ZoomMinPercent = source.ZoomMinPercent;
            target.ZoomMaxPercent = source.ZoomMaxPercent;

            // --- Display Mode & Layouts ---
            target.DisplayMode = source.DisplayMode;
            // Layout settings for all display modes are copied, not only those of the chosen
            // DisplayMode.
            target.SplitLayoutStyle = source.SplitLayoutStyle;
            target.GridLayoutStyle = source.GridLayoutStyle;
            target.GridImageStretchMode = source.GridImageStretchMode;
            target.GridTransitionZoomPercent = source.GridTransitionZoomPercent;
            target.GridDisplayZoomPercent = source.GridDisplayZoomPercent;
            target.GridPreloadMultiplier = source.GridPreloadMultiplier;
            target.GridAspectRatioMode = source.GridAspectRatioMode;
            target.GridCustomAspectRatio = source.GridCustomAspectRatio;
            target.GridFadeDurationSec = source.GridFadeDurationSec;
            target.GridFadeDelayMs = source.GridFadeDelayMs;
            target.DynamicLayoutImageCount = source.DynamicLayoutImageCount;
            target.CollageRowHeight = source.CollageRowHeight;
            target.GridAnimationMode = source.GridAnimationMode;

            // --- Transition & Effects ---
            target.Transition = source.Transition;
            // ImageDuration and ImageDurationUnit are copied together, so a profile's duration is
            // never read in another profile's unit.
            target.ImageDuration = source.ImageDuration;
            target.ImageDurationUnit = source.ImageDurationUnit;
            target.TransitionDuration = source.TransitionDuration;
            target.CombineEffects = source.CombineEffects;
            target.EffectOrder = source.EffectOrder;
            target.SelectedTransitionGroup = source.SelectedTransitionGroup;

            // --- Sorting ---
            target.SortOrder = source.SortOrder;
            target.SortDirection = source.SortDirection;
            target.Loop = source.Loop;

            // --- EXIF Overlay ---
            target.ShowExif = source.ShowExif;
            // All thirteen overlay flags, from ShowExif to ShowActiveEffect, come over whether or
            // not ShowExif is on.
            target.ShowDate = source.ShowDate;
            target.ShowCamera = source.ShowCamera;
            target.ShowLens = source.ShowLens;
            target.ShowFocal = source.ShowFocal;
            target.ShowResolution = source.ShowResolution;
            target.ShowFileSize = source.ShowFileSize;
            target.ShowFileName = source.ShowFileName;
            target.ShowTotalCount = source.ShowTotalCount;
            target.ShowPlayedCount = source.ShowPlayedCount;
            target.ShowRemainingCount = source.ShowRemainingCount;
            target.ShowLoopCount = source.ShowLoopCount;
            target.ShowActiveEffect = source.ShowActiveEffect;

            // --- Keywords/Filter --- 
            target.IncludeKeywords = new List<string>(source.IncludeKeywords);
            // Each keyword and file-filter list is rebuilt with new List, so the active settings
            // own their lists. A null list in source would make this constructor throw
            // ArgumentNullException.
            target.ExcludeKeywords = new List<string>(source.ExcludeKeywords);
            target.IncludeKeywordsLogic = source.IncludeKeywordsLogic;
            target.ImageFormatFilter = source.ImageFormatFilter;
            target.FileNameFilter = source.FileNameFilter;
            target.FileNameFilterMode = source.FileNameFilterMode;
            target.IncludeFileNameParts = new List<string>(source.IncludeFileNameParts);
            target.ExcludeFileNameParts = new List<string>(source.ExcludeFileNameParts);
            // The file-type lists come over as a pair, so target never mixes one profile's
            // includes with another's excludes.
            target.IncludeFileTypes = new List<string>(source.IncludeFileTypes);
            target.ExcludeFileTypes = new List<string>(source.ExcludeFileTypes);
        }
    }
}
