/*
 * Stores application settings as indented JSON ".sisp" files under the roaming application data
 * folder. A System folder holds the fixed Default, LastSettings and QuickSave profiles, and a User
 * folder holds named profiles. The constructor creates both folders and seeds any missing system
 * profile, so later calls can expect them to exist. Every save writes the profile name into the
 * settings before serializing. Loading searches the User folder first, then System.
 */
using SlideImageShow.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace SlideImageShow.Services
{
    public class ProfileService
    {
        private readonly string _baseProfilesDirectory;
        private readonly string _systemProfilesDirectory;
        private readonly string _userProfilesDirectory;
        /// <summary>
        /// Shared by all saves so every profile file is written indented.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };

        public ProfileService()
        {
            var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlideImageShow");
            _baseProfilesDirectory = Path.Combine(appDataFolder, "Profiles");
            _systemProfilesDirectory = Path.Combine(_baseProfilesDirectory, "System");
            _userProfilesDirectory = Path.Combine(_baseProfilesDirectory, "User");

            // CreateDirectory also creates missing parent folders and does nothing when the folder
            // already exists, so this can run on every start.
            Directory.CreateDirectory(_systemProfilesDirectory);
            Directory.CreateDirectory(_userProfilesDirectory);

            // Sicherstellen, dass die nötigen System-Profile existieren
            EnsureSystemProfileExists("Default", true); // Dieses wird nie gelöscht
            EnsureSystemProfileExists("LastSettings", false);
            EnsureSystemProfileExists("QuickSave", false);
        }

        private void EnsureSystemProfileExists(string profileName, bool isDefault = false)
        {
            var filePath = Path.Combine(_systemProfilesDirectory, $"{profileName}.sisp");
            // Only a missing file is written, so seeding never overwrites a system profile that
            // has already been saved; a fresh AppSettings supplies its contents.
            if (!File.Exists(filePath))
            {
                var settings = new AppSettings();
                if (isDefault)
                {
                    settings.ProfileName = "Default";
                }
                // SaveSystemProfile sets ProfileName to profileName before writing, so the stored
                // name matches the file name.
                SaveSystemProfile(settings, profileName);
            }
        }

        public List<string> GetSystemProfileNames()
        {
            // Names come from the file names without extension, in default string order; after
            // construction this list includes the three seeded system profiles.
            return Directory.GetFiles(_systemProfilesDirectory, "*.sisp")
                            .Select(Path.GetFileNameWithoutExtension)
                            .Where(name => name != null) // Explizite Null-Prüfung
                            .Select(name => name!)      // Trick, um die Nullability-Warnung zu beruhigen
                            .OrderBy(name => name)
                            .ToList();
        }

        public List<string> GetUserProfileNames()
        {
            return Directory.GetFiles(_userProfilesDirectory, "*.sisp")
                            .Select(Path.GetFileNameWithoutExtension)
                            .Where(name => name != null) // Explizite Null-Prüfung
                            .Select(name => name!)      // Trick, um die Nullability-Warnung zu beruhigen
                            .OrderBy(name => name)
                            .ToList();
        }

        public void SaveUserProfile(AppSettings settings, string profileName)
        {
            // A blank name is ignored silently: nothing is written and the caller gets no error.
            if (string.IsNullOrWhiteSpace(profileName)) return;

            // This changes the caller's settings object itself, and an existing file with the same
            // name is then replaced without warning.
            settings.ProfileName = profileName;
            var filePath = Path.Combine(_userProfilesDirectory, $"{profileName}.sisp");
            var json = JsonSerializer.Serialize(settings, _jsonOptions);
            File.WriteAllText(filePath, json);
        }

        public void SaveQuickSaveProfile(AppSettings settings)
        {
            SaveSystemProfile(settings, "QuickSave");
        }

        public void SaveLastSettingsProfile(AppSettings settings)
        {
            SaveSystemProfile(settings, "LastSettings");
        }

        public void SaveDefaultProfile(AppSettings settings)
        {
            SaveSystemProfile(settings, "Default");
        }

        private void SaveSystemProfile(AppSettings settings, string profileName)
        {
            if (string.IsNullOrWhiteSpace(profileName)) return;
            settings.ProfileName = profileName;
            var filePath = Path.Combine(_systemProfilesDirectory, $"{profileName}.sisp");
            var json = JsonSerializer.Serialize(settings, _jsonOptions);
            File.WriteAllText(filePath, json);
        }

        public (AppSettings? Settings, string JsonContent) LoadProfile(string profileName)
        {
            // A blank name, an unknown profile and a failed read all give a null pair.
            if (string.IsNullOrWhiteSpace(profileName)) return (null, null); // Frühzeitige, sichere Rückgabe

            var userPath = Path.Combine(_userProfilesDirectory, $"{profileName}.sisp");
            // User profiles are checked first, so a user file named Default.sisp is loaded instead
            // of the system Default profile.
            if (File.Exists(userPath)) return LoadFromFile(userPath, profileName);

            var systemPath = Path.Combine(_systemProfilesDirectory, $"{profileName}.sisp");
            if (File.Exists(systemPath)) return LoadFromFile(systemPath, profileName);

            return (null, null);
        }

        private (AppSettings? Settings, string JsonContent) LoadFromFile(string filePath, string profileName)
        {
            try
            {
                // The raw JSON is returned alongside the parsed settings, so the caller also gets
                // the exact file text.
                var jsonString = File.ReadAllText(filePath);
                var settings = JsonSerializer.Deserialize<AppSettings>(jsonString);
                return (settings, jsonString);
            }
            catch (Exception ex)
            {
                // Read and parse errors, such as invalid JSON, are logged and turned into a null
                // pair instead of propagating.
                LogService.WriteTextMessage($"Fehler beim Laden des Profils '{profileName}': {ex.Message}");
                return (null, null);
            }
        }

        public void DeleteProfile(string profileName)
        {
            if (string.IsNullOrWhiteSpace(profileName)) return;
            // Only the User folder is searched, so system profiles cannot be removed here; a name
            // with no file does nothing.
            var filePath = Path.Combine(_userProfilesDirectory, $"{profileName}.sisp");
            if (File.Exists(filePath)) File.Delete(filePath);
        }
    }
}
