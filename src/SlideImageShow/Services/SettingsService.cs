/*
 * Persists AppSettings as indented JSON in a SlideImageShow folder under the user's roaming
 * application-data directory. Load returns the stored settings, or a fresh AppSettings when the
 * file is missing, holds JSON null, or cannot be read or parsed. Save writes the whole object
 * back. Neither method lets an exception escape; failures are written to a separate error log
 * instead.
 */
using System;
using System.IO;
using System.Text.Json;
using SlideImageShow.Models;

namespace SlideImageShow.Services
{
    public static class SettingsService
    {
        /// <summary>
        /// Recomputed on every access, and all three paths used by Load and Save derive from it.
        /// </summary>
        private static string AppDataPath =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "SlideImageShow"
            );

        private static string SettingsPath =>
            Path.Combine(AppDataPath, "settings.json");

        private static string ErrorLogPath =>
            Path.Combine(AppDataPath, "settings_error.log");

        public static AppSettings Load()
        {
            try
            {
                if (File.Exists(SettingsPath))
                {
                    var json = File.ReadAllText(SettingsPath);
                    // Property names match regardless of case and trailing commas are accepted, so
                    // hand-edited files still load. A file containing only null deserializes to
                    // null and falls through to the default.
                    var opts = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        AllowTrailingCommas = true
                    };
                    var settings = JsonSerializer.Deserialize<AppSettings>(json, opts);
                    if (settings != null)
                        return settings;
                }
            }
            catch (Exception ex)
            {
                // Beim Laden fehlgeschlagen → Error-Log + Fallback
                try
                {
                    Directory.CreateDirectory(AppDataPath);
                    // WriteAllText replaces any earlier log, so only the latest load or save
                    // failure is kept.
                    File.WriteAllText(ErrorLogPath,
                        $"{DateTime.Now}: Fehler beim Laden der Settings\n{ex}\n\n");
                }
                catch { /* Logging selbst gescheitert → ignorieren */ }
            }

            // Fallback: leere Settings
            return new AppSettings();
        }

        public static void Save(AppSettings settings)
        {

            try
            {
                // Creating the folder first lets the very first save succeed when nothing has
                // created it yet.
                Directory.CreateDirectory(AppDataPath);
                var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(SettingsPath, json);
            }
            catch (Exception ex)
            {
                // Beim Speichern einmalig Fehler ins Fehlerlog schreiben
                try
                {
                    Directory.CreateDirectory(AppDataPath);
                    File.WriteAllText(ErrorLogPath,
                        $"{DateTime.Now}: Fehler beim Speichern der Settings\n{ex}\n\n");
                }
                catch { }
            }
        }
    }
}
