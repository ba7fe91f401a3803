/*
 * Applies a loaded profile onto the current settings, but only for properties the profile's JSON
 * actually names. sourceWithDefaults supplies the values, while jsonContent only decides which
 * keys are present. Properties the file leaves out, and the names in the exclusion set, keep
 * target's current values.
 */
using SlideImageShow.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SlideImageShow.Services.UIManager
{
    public static class ProfileMerger
    {
        public static void MergeProfileOverCurrentSettings(AppSettings target, AppSettings sourceWithDefaults, string jsonContent)
        {
            try
            {
                var options = new JsonSerializerOptions { AllowTrailingCommas = true, PropertyNameCaseInsensitive = true };

                // Only the top-level keys are read. JSON null yields null and an empty key set, so
                // nothing is copied, while JSON that is not an object throws and is logged.
                var doc = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(jsonContent, options);


                // Case-insensitive to match the deserializer option, so a key written as
                // imageduration still matches the ImageDuration property.
                var jsonKeys = new HashSet<string>(doc?.Keys ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);

                // Properties die beim Set-/Profil-Wechsel nicht überschrieben werden sollen
                var excludedFromOverride = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    nameof(AppSettings.GridCachePath),
                    nameof(AppSettings.ProfileFolderMode),
                    nameof(AppSettings.SetFolderMode),
                    nameof(AppSettings.PreferredMonitorDeviceName),
                    nameof(AppSettings.IsMenuExpanded),
                    nameof(AppSettings.IsFoldersExpanded),
                    nameof(AppSettings.IsFiltersExpanded),
                    nameof(AppSettings.IsPlaybackExpanded),
                    nameof(AppSettings.IsBackgroundExpanded),
                    nameof(AppSettings.IsExifOverlayExpanded),
                    nameof(AppSettings.IsTransitionsAndTimesExpanded),
                    nameof(AppSettings.IsProfilesExpanded),
                    nameof(AppSettings.IsSetsExpanded),
                    nameof(AppSettings.LastFolderImporterPath),
                    nameof(AppSettings.GridModeBlockedTransitions),
                    nameof(AppSettings.AlwaysOnTop),
                    nameof(AppSettings.HideCursor),
                    nameof(AppSettings.IsMouseWheelNavigationEnabled),
                    nameof(AppSettings.RememberSettings)
                };

                // Alle Properties von AppSettings durchgehen
                foreach (var prop in typeof(AppSettings).GetProperties().Where(p => p.CanWrite))
                {
                    // Only writable public properties are considered. Values are copied exactly as
                    // GetValue returns them, so a list or other reference-type property ends up
                    // shared between sourceWithDefaults and target rather than duplicated.
                    if (jsonKeys.Contains(prop.Name) && !excludedFromOverride.Contains(prop.Name))
                    {
                        // Hole den Wert aus neuem (sourceWithDefaults)
                        var value = prop.GetValue(sourceWithDefaults);

                        // Setze ihn in den aktuellen (target)
                        prop.SetValue(target, value);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and properties copied before an exception in the
                // loop stay copied.
                LogService.WriteTextMessage("Fehler beim Mergen des Profils: " + ex.Message);
            }
        }
    }
}
