/*
 * Keeps named profile sets as indented JSON ".siss" files in a Profiles\Sets folder under the
 * roaming application data folder, which the constructor creates. Set names map straight to file
 * names. Saving writes the name into the set and overwrites any file of that name. Loading and
 * deleting look only at that one file.
 */
using SlideImageShow.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace SlideImageShow.Services
{
    public class ProfileSetService
    {
        private readonly string _setsDirectory;

        private readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };

        public ProfileSetService()
        {
            var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlideImageShow");
            _setsDirectory = Path.Combine(appDataFolder, "Profiles", "Sets");
            // Also creates the Profiles and Sets parent folders if they are missing, and does
            // nothing when the folder already exists.
            Directory.CreateDirectory(_setsDirectory);
        }

        public List<string> GetProfileSetNames()
        {
            return Directory.GetFiles(_setsDirectory, "*.siss")
                            .Select(Path.GetFileNameWithoutExtension)
                            .Where(name => name != null) // Explizite Null-Prüfung
                            .Select(name => name!)      // Trick, um die Nullability-Warnung zu beruhigen
                            .OrderBy(name => name)
                            .ToList();
        }

        public void SaveProfileSet(ProfileSet set, string setName)
        {
            if (string.IsNullOrWhiteSpace(setName)) return;

            // The caller's set object is renamed in place so its stored Name matches the file
            // name.
            set.Name = setName;
            var filePath = Path.Combine(_setsDirectory, $"{setName}.siss");
            var json = JsonSerializer.Serialize(set, _jsonOptions);
            File.WriteAllText(filePath, json);
        }

        public ProfileSet? LoadProfileSet(string setName)
        {
            if (string.IsNullOrWhiteSpace(setName)) return null;

            var filePath = Path.Combine(_setsDirectory, $"{setName}.siss");
            // Returns null for a blank name or a missing file.
            if (!File.Exists(filePath)) return null;

            try
            {
                var jsonString = File.ReadAllText(filePath);
                return JsonSerializer.Deserialize<ProfileSet>(jsonString);
            }
            catch (Exception ex)
            {
                // Read or parse failures are logged and reported as null, so callers cannot tell a
                // corrupt file from a missing one.
                LogService.WriteTextMessage($"Fehler beim Laden des Sets '{setName}': {ex.Message}");
                return null;
            }
        }

        public void DeleteProfileSet(string setName)
        {
            if (string.IsNullOrWhiteSpace(setName)) return;
            var filePath = Path.Combine(_setsDirectory, $"{setName}.siss");
            // Deleting a name with no file does nothing.
            if (File.Exists(filePath)) File.Delete(filePath);
        }
    }
}
