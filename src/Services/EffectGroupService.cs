/*
 * Stores each effect group as one indented JSON file, named after the group, in a fixed folder
 * under the user's application data; the constructor creates that folder. The file name without
 * its extension is the group's key: listing returns these names sorted, and load and delete build
 * the same path from a name. Save and load failures are logged, and a blank name makes save, load
 * and delete do nothing.
 */
using SlideImageShow.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace SlideImageShow.Services
{
    public class EffectGroupService
    {
        private readonly string _groupsDirectory;

        private readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };

        public EffectGroupService()
        {
            var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlideImageShow");
            _groupsDirectory = Path.Combine(appDataFolder, "Profiles", "EffectGroups");
            Directory.CreateDirectory(_groupsDirectory);
        }

        public List<string> GetEffectGroupNames()
        {
            // Only .json files are listed, and the names are sorted with the default string
            // comparison of the current culture.
            return Directory.GetFiles(_groupsDirectory, "*.json")
                            .Select(Path.GetFileNameWithoutExtension)
                            .Where(name => name != null) // Explizite Null-Prüfung
                            .Select(name => name!)
                            .OrderBy(name => name)
                            .ToList();
        }

        public void SaveEffectGroup(EffectGroup group)
        {
            if (string.IsNullOrWhiteSpace(group.Name)) return;

            try
            {
                // The name goes into the path unchanged, so saving a group under an existing name
                // overwrites that file.
                var filePath = Path.Combine(_groupsDirectory, $"{group.Name}.json");
                var json = JsonSerializer.Serialize(group, _jsonOptions);
                File.WriteAllText(filePath, json);
            }
            catch (Exception ex)
            {
                LogService.WriteTextMessage($"Fehler beim Speichern der Effektgruppe '{group.Name}': {ex.Message}");
            }
        }

        public EffectGroup? LoadEffectGroup(string groupName)
        {
            if (string.IsNullOrWhiteSpace(groupName)) return null;

            var filePath = Path.Combine(_groupsDirectory, $"{groupName}.json");
            if (!File.Exists(filePath)) return null;

            try
            {
                var jsonString = File.ReadAllText(filePath);
                // Returns null for a file that holds the JSON literal null; malformed JSON throws
                // and is logged below.
                return JsonSerializer.Deserialize<EffectGroup>(jsonString);
            }
            catch (Exception ex)
            {
                LogService.WriteTextMessage($"Fehler beim Laden der Effektgruppe '{groupName}': {ex.Message}");
                return null;
            }
        }

        public void DeleteEffectGroup(string groupName)
        {
            if (string.IsNullOrWhiteSpace(groupName)) return;
            var filePath = Path.Combine(_groupsDirectory, $"{groupName}.json");
            // Deleting a missing group does nothing; unlike save and load, I/O errors here are not
            // caught and reach the caller.
            if (File.Exists(filePath)) File.Delete(filePath);
        }
    }
}
