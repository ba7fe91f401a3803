/*
 * Checks settings persistence, user and system profiles, profile sets, merging a loaded profile
 * over the current settings, profile-set playback when no profile has images, and the
 * developer-mode export. Most tests read and write fixed files under the application-data folder,
 * so the class shares the "AppData" collection with the other file-based tests and runs one test
 * at a time alongside them. The merge test follows the load and save paths of the profile UI: a
 * profile is loaded as parsed settings plus its raw JSON, and the merge uses both to decide which
 * values replace the current ones.
 */
using System.IO;
using SlideImageShow.Models;
using SlideImageShow.Services;
using SlideImageShow.Services.UIManager;
using SlideImageShow.Views.Developer;
using System.Text.Json;
using Xunit;

namespace SlideImageShow.Tests
{
    /// <summary>Alle Tests mit festen Dateien unter %AppData%/SlideImageShow laufen in einer Sammlung nacheinander.</summary>
    [Collection("AppData")]
    public class SettingsAndProfilesTests
    {
        /// <summary>
        /// Static readonly, so the path is computed once, when the class is first used.
        /// </summary>
        private static readonly string AppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlideImageShow");

        [Fact]
        public void Settings_RoundTripListsAndEnums_UnreadableFileGivesDefaultsAndErrorLog()
        {
            // Lists, an enum and plain values are set together so that one save and load shows
            // each kind survives the round trip.
            var saved = new AppSettings { Folders = ["/bilder/a", "/bilder/b"], IncludeKeywords = ["Meer"], Transition = TransitionType.ZoomIn, SortOrder = "Ordner", DbRetentionDays = 30 };
            SettingsService.Save(saved);
            var loaded = SettingsService.Load();
            Assert.Equal(saved.Folders, loaded.Folders);
            Assert.Equal(saved.IncludeKeywords, loaded.IncludeKeywords);
            Assert.Equal(TransitionType.ZoomIn, loaded.Transition);
            Assert.Equal(("Ordner", 30), (loaded.SortOrder, loaded.DbRetentionDays));

            // The error log is deleted first, so the Contains check below can only match text
            // written by this load.
            var errorLog = Path.Combine(AppData, "settings_error.log");
            File.Delete(errorLog);
            File.WriteAllText(Path.Combine(AppData, "settings.json"), "{ \"Folders\": [ kaputt");
            var fallback = SettingsService.Load();
            // The empty folder list and the default sort order show that none of the previously
            // saved values survived the failed load.
            Assert.Empty(fallback.Folders);
            Assert.Equal(new AppSettings().SortOrder, fallback.SortOrder);
            Assert.Contains("Fehler beim Laden", File.ReadAllText(errorLog));
        }

        [Fact]
        public void Profiles_SystemProfilesCreated_UserProfileAndSetSaveListLoadDelete()
        {
            var systemDir = Path.Combine(AppData, "Profiles", "System");
            // The three system profiles are deleted first, to check that they exist again once the
            // service lists its system profile names.
            foreach (var name in new[] { "Default", "LastSettings", "QuickSave" }) File.Delete(Path.Combine(systemDir, name + ".sisp"));
            var profiles = new ProfileService();
            // Intersect keeps the order of the first sequence and ignores any further system
            // profiles, so the assertion expects exactly these three names in this order.
            Assert.Equal(new[] { "Default", "LastSettings", "QuickSave" }, profiles.GetSystemProfileNames().Intersect(new[] { "Default", "LastSettings", "QuickSave" }));

            profiles.SaveUserProfile(new AppSettings { ImageDuration = 7.5, Folders = ["/bilder"] }, "Urlaub");
            Assert.Contains("Urlaub", profiles.GetUserProfileNames());
            // LoadProfile returns a tuple: the parsed settings and the raw file text.
            var (settings, json) = profiles.LoadProfile("Urlaub");
            // The name passed to SaveUserProfile ends up in ProfileName, since the saved object
            // was created without one.
            Assert.Equal(("Urlaub", 7.5), (settings!.ProfileName, settings.ImageDuration));
            // The returned JSON must match the file's text exactly.
            Assert.Equal(File.ReadAllText(Path.Combine(AppData, "Profiles", "User", "Urlaub.sisp")), json);
            profiles.DeleteProfile("Urlaub");
            Assert.DoesNotContain("Urlaub", profiles.GetUserProfileNames());
            // A missing profile gives null for both parts.
            Assert.Equal((null, null), profiles.LoadProfile("Urlaub"));

            var sets = new ProfileSetService();
            // The set refers to "Urlaub", which is already deleted, and is still saved; the load
            // below shows the names come back in the same order.
            sets.SaveProfileSet(new ProfileSet { ProfileNames = ["Urlaub", "Default"] }, "Abend");
            Assert.Contains("Abend", sets.GetProfileSetNames());
            var set = sets.LoadProfileSet("Abend");
            // Name is filled from the save argument, since the set was created without a name.
            Assert.Equal("Abend", set!.Name);
            Assert.Equal(new[] { "Urlaub", "Default" }, set.ProfileNames);
            sets.DeleteProfileSet("Abend");
            Assert.DoesNotContain("Abend", sets.GetProfileSetNames());
            Assert.Null(sets.LoadProfileSet("Abend"));
        }

        [Fact]
        public void LoadingProfile_TakesOnlyKeysPresentInItsJson_NeverTheExcludedOnes()
        {
            var profiles = new ProfileService();
            // The file holds only some keys, including four (GridCachePath, ProfileFolderMode,
            // IsFiltersExpanded, LastFolderImporterPath) that the merge must ignore even though
            // they are present.
            File.WriteAllText(Path.Combine(AppData, "Profiles", "User", "Teil.sisp"), """
                { "ProfileName": "Teil", "ImageDuration": 9.5, "SortOrder": "Ordner", "IncludeKeywords": ["Meer"],
                  "GridCachePath": "/anderer/cache", "ProfileFolderMode": "Specific", "IsFiltersExpanded": true, "LastFolderImporterPath": "/x" }
                """);
            var current = new AppSettings { ImageDuration = 4, SortOrder = "Aufnahmezeit", Loop = false, GridCachePath = "/cache", LastFolderImporterPath = "/y" };

            // Ablauf von ProfileUIManager.LoadProfile
            var (loaded, json) = profiles.LoadProfile("Teil");
            // The raw JSON is passed along with the parsed settings, so the merge can tell keys
            // present in the file from defaults filled in for missing ones.
            ProfileMerger.MergeProfileOverCurrentSettings(current, loaded!, json);

            Assert.Equal((9.5, "Ordner"), (current.ImageDuration, current.SortOrder));
            Assert.Equal(new[] { "Meer" }, current.IncludeKeywords);
            Assert.False(current.Loop); // nicht im Profil → bleibt
            // The excluded keys keep the current values, or the AppSettings defaults "Global" and
            // false where the current settings never set them.
            Assert.Equal(("/cache", "Global", false, "/y"), (current.GridCachePath, current.ProfileFolderMode, current.IsFiltersExpanded, current.LastFolderImporterPath));
            profiles.DeleteProfile("Teil");

            // Ablauf von ProfileUIManager.SaveProfile: neues AppSettings + Mapper; die Werte der Blöcke kommen zurück, die app-weiten bleiben
            var blocks = new AppSettings
            {
                FileNameFilterMode = "startswith", IncludeFileNameParts = ["urlaub"], ExcludeFileTypes = [".png"], EnableRawSupport = true,
                ShowActiveEffect = true, DynamicLayoutImageCount = 16, CollageRowHeight = 300, GridAnimationMode = "Simultaneous", SelectedTransitionGroup = "Sanft"
            };
            var toSave = new AppSettings();
            // The mapper copies the profile's blocks from blocks into an empty AppSettings, and
            // only that result is saved.
            ProfileSettingsMapper.ApplyProfileSettings(blocks, toSave);
            profiles.SaveUserProfile(toSave, "Bloecke");
            // App-wide values are set to non-defaults here, so the assertions can tell that the
            // merge left them untouched.
            var app = new AppSettings { AlwaysOnTop = true, HideCursor = true, IsMouseWheelNavigationEnabled = false, RememberSettings = false, GridModeBlockedTransitions = ["Iris"] };
            (loaded, json) = profiles.LoadProfile("Bloecke");
            ProfileMerger.MergeProfileOverCurrentSettings(app, loaded!, json);

            Assert.Equal(("startswith", true, true, 16, 300, "Simultaneous", "Sanft"),
                (app.FileNameFilterMode, app.EnableRawSupport, app.ShowActiveEffect, app.DynamicLayoutImageCount, app.CollageRowHeight, app.GridAnimationMode, app.SelectedTransitionGroup));
            // Concat checks both lists in one assertion, in order.
            Assert.Equal(new[] { "urlaub", ".png" }, app.IncludeFileNameParts.Concat(app.ExcludeFileTypes));
            Assert.Equal((true, true, false, false), (app.AlwaysOnTop, app.HideCursor, app.IsMouseWheelNavigationEnabled, app.RememberSettings));
            Assert.Equal(new[] { "Iris" }, app.GridModeBlockedTransitions);
            profiles.DeleteProfile("Bloecke");
        }

        [Fact]
        public void ProfileSetPlayback_NoProfileHasImages_EndsDespiteLoop()
        {
            // Ohne Bilder wird nichts angezeigt (kein WPF); mit Wiederholung darf das Überspringen leerer Profile nicht endlos laufen.
            var player = new PlayerService();
            // Both profiles map to empty image-id lists, so every profile in the set has to be
            // skipped.
            player.SetProfileSetPlaylists(new ProfileSet { Name = "Leer", ProfileNames = ["LeerA", "LeerB"] },
                new Dictionary<string, List<long>> { ["LeerA"] = [], ["LeerB"] = [] });
            var run = player.StartAsync(new AppSettings { IsSetActive = true, Loop = true }, new ProfileService(), null!, null!, [], null!, 800, 600);
            // The five-second wait bounds the test: an endless skip loop with Loop on would
            // otherwise hang it, and Stop ends such a loop before the assertions fail.
            bool ended = run.Wait(TimeSpan.FromSeconds(5));
            if (!ended) player.Stop();
            Assert.True(ended);
            Assert.False(player.IsRunning);
        }

        [Fact]
        public void DeveloperMode_ExportOfAllListedSettingsSucceeds()
        {
            // Alle Zeilen sind vorausgewählt; nur beschreibbare Eigenschaften dürfen gelistet sein.
            var viewModel = new DeveloperModeViewModel(new AppSettings { ImageDuration = 12 });
            // The export is deserialized back into AppSettings, to check that both the set value
            // and the export profile name come through.
            var exported = JsonSerializer.Deserialize<AppSettings>(viewModel.GetExportProfileAsJson())!;
            Assert.Equal((12.0, viewModel.ExportProfileName), (exported.ImageDuration, exported.ProfileName));
            // ImageDuration must have a real description rather than the text shown when none is
            // available.
            Assert.NotEqual("Keine Beschreibung verfügbar.", viewModel.ExportableSettings.Single(s => s.Name == nameof(AppSettings.ImageDuration)).Description);

            // Einstellungen mit Nullable-Werttyp nehmen eine Eingabe an
            var nullableSetting = new EditableSettingViewModel(typeof(Task).GetProperty(nameof(Task.CurrentId))!, null) { Value = "5" };
            Assert.Equal(5, nullableSetting.Value);
        }
    }
}
