using SlideImageShow.Models;
using SlideImageShow.Resources;
using SlideImageShow.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace SlideImageShow.Views.Developer
{
    /// <summary>
    /// Backs the developer window: grid effect blocking, profile export, default settings editing
    /// and storage size display.
    /// </summary>
    public class DeveloperModeViewModel : INotifyPropertyChanged
    {
        private readonly AppSettings _currentSettings;
        private readonly DefaultSettingsService _defaultSettingsService;
        private bool _isBackupAvailable; // Prüft, ob ein Backup überhaupt existiert

        public AppSettings CurrentSettings => _currentSettings;

        public string ExportProfileName { get => _exportProfileName; set { _exportProfileName = value; OnPropertyChanged(nameof(ExportProfileName)); } }


        // Eigenschaft für den Status des Backups
        public bool IsBackupAvailable
        {
            get => _isBackupAvailable;
            set { _isBackupAvailable = value; OnPropertyChanged(nameof(IsBackupAvailable)); }
        }
        
        // Properties für die Größenanzeigen
        public string LogFilesSize
        {
            get => _logFilesSize;
            set { _logFilesSize = value; OnPropertyChanged(nameof(LogFilesSize)); }
        }
        public string DatabaseSize
        {
            get => _databaseSize;
            set { _databaseSize = value; OnPropertyChanged(nameof(DatabaseSize)); }
        }
        public string GridCacheSize
        {
            get => _gridCacheSize;
            set { _gridCacheSize = value; OnPropertyChanged(nameof(GridCacheSize)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // --- Properties für die Tabs ---

        // Einstellungen zur Grid-Wiedergabe
        public ObservableCollection<string> AvailableGridEffects { get; } = new();
        public ObservableCollection<string> BlockedGridEffects { get; } = new();


        // Einstellungen für Profil-Export
        public ObservableCollection<ExportableSetting> ExportableSettings { get; } = new();
        private string _exportProfileName = "Exportiertes-Profil";

        // Einstellungen für Standardbelegung
        public ObservableCollection<EditableSettingViewModel> DefaultSettings { get; } = new();

        // BackingFields
        private string _logFilesSize = "Berechne...";
        private string _databaseSize = "Berechne...";
        private string _gridCacheSize = "Berechne...";

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="DeveloperModeViewModel"/>-Klasse.
        /// </summary>
        /// <param name="currentSettings">Die aktuellen App-Einstellungen.</param>
        public DeveloperModeViewModel(AppSettings currentSettings)
        {
            // Edits a new AppSettings built from the passed instance; SaveChanges returns this
            // object, not the one passed in.
            _currentSettings = new AppSettings(currentSettings);
            _defaultSettingsService = new DefaultSettingsService();
            
            // All loading and the size scan run synchronously here, so large log or cache folders
            // delay opening the window.
            LoadGridEffects();
            LoadExportableSettings();
            LoadDefaultSettings();

            IsBackupAvailable = _defaultSettingsService.DoesBackupExist();
            RefreshSizeInfo(); // Initialen Größen-Scan starten
        }

        /// <summary>
        /// Aktualisiert die Informationen zur Größe der Log-Dateien, der Datenbank und des Grid-Caches.
        /// </summary> 
        public void RefreshSizeInfo()
        {
            // Each getter catches its own errors, so one failure shows "Fehler" only in its own
            // field.
            LogFilesSize = GetLogFilesSize();
            DatabaseSize = GetDatabaseSize();
            GridCacheSize = GetGridCacheSize();
        }
        /// <summary>
        /// Ermittelt die Gesamtgröße der Log-Dateien im AppData-Verzeichnis.
        /// </summary> 
        private string GetLogFilesSize()
        {
            try
            {
                long totalSize = 0;
                var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlideImageShow");

                var logFiles = new List<string>
                {
                    LogService.LogFilePath,
                    LogService.DefectiveImagePathLog,
                    LogService.CrashReportLogPath
                };

                foreach (var file in logFiles)
                {
                    if (File.Exists(file))
                    {
                        totalSize += new FileInfo(file).Length;
                    }
                }

                // Log-Ordner
                var logsDir = Path.Combine(appDataFolder, "Logs");
                if (Directory.Exists(logsDir))
                {
                    // Counts files in all subfolders of Logs as well.
                    totalSize += new DirectoryInfo(logsDir).GetFiles("*.*", SearchOption.AllDirectories).Sum(f => f.Length);
                }

                return FormatSize(totalSize);
            }
            catch { return "Fehler"; }
        }

        /// <summary>
        /// Ermittelt die Größe der Datenbankdatei.
        /// </summary> 
        private string GetDatabaseSize()
        {
            try
            {
                var dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlideImageShow", "SlideImageShow.db");
                if (File.Exists(dbPath))
                {
                    return FormatSize(new FileInfo(dbPath).Length);
                }
                // A missing database is reported as text, not as an error.
                return "Nicht gefunden";
            }
            catch { return "Fehler"; }
        }

        /// <summary>
        /// Ermittelt die Gesamtgröße des Grid-Cache-Verzeichnisses.
        /// </summary> 
        private string GetGridCacheSize()
        {
            try
            {
                // Prüfen, ob ein Pfad für den Cache definiert und das Verzeichnis vorhanden ist.
                if (!string.IsNullOrEmpty(_currentSettings.GridCachePath) && Directory.Exists(_currentSettings.GridCachePath))
                {
                    var cacheDirInfo = new DirectoryInfo(_currentSettings.GridCachePath);
                    
                    // Alle Dateien im Verzeichnis und allen Unterverzeichnissen rekursiv durchsuchen
                    // und deren Größe aufsummieren
                    var totalSize = cacheDirInfo
                        .GetFiles("*.*", SearchOption.AllDirectories)
                        .Sum(file => file.Length);
                    
                    return FormatSize(totalSize);
                }
                
                return "Kein Pfad gesetzt";
            }
            catch
            {
                // Fängt Fehler ab, z.B. wenn der Zugriff verweigert wird.
                return "Fehler";
            }
        }
    
        /// <summary>
        /// Formatiert eine Datengröße in Bytes in eine benutzerfreundliche Zeichenfolge (KB, MB, GB).
        /// </summary> 
        private string FormatSize(long bytes)
        {
            // Uses 1024-based units with two decimals, e.g. 1536 bytes give "1.50 KB" and 5242880
            // give "5.00 MB". All constants fit in an int.
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1024 * 1024) return $"{(double)bytes / 1024:F2} KB";
            if (bytes < 1024 * 1024 * 1024) return $"{(double)bytes / (1024 * 1024):F2} MB";
            return $"{(double)bytes / (1024 * 1024 * 1024):F2} GB";
        }


        // Lädt die aktuellen Grid-Effekte in die Listen
        private void LoadGridEffects()
        {
            // Blocked names that match no TransitionType member end up in neither list, so
            // SaveChanges drops them from the settings.
            var allEffects = Enum.GetNames(typeof(TransitionType)).OrderBy(name => name).ToList();
            var blockedSet = _currentSettings.GridModeBlockedTransitions.ToHashSet();

            BlockedGridEffects.Clear();
            AvailableGridEffects.Clear();

            foreach (var effectName in allEffects)
            {
                if (blockedSet.Contains(effectName))
                {
                    BlockedGridEffects.Add(effectName);
                }
                else
                {
                    AvailableGridEffects.Add(effectName);
                }
            }
        }

        // Logik für die Verschieben-Buttons
        public void BlockEffects(List<string> effectsToBlock)
        {
            foreach (var effect in effectsToBlock)
            {
                // Remove returns false for items not in the source list, so nothing is added
                // twice.
                if (AvailableGridEffects.Remove(effect))
                {
                    BlockedGridEffects.Add(effect);
                }
            }
            // Sortieren für saubere Anzeige
            SortCollection(BlockedGridEffects);
        }

        public void UnblockEffects(List<string> effectsToUnblock)
        {
            foreach (var effect in effectsToUnblock)
            {
                if (BlockedGridEffects.Remove(effect))
                {
                    AvailableGridEffects.Add(effect);
                }
            }
            SortCollection(AvailableGridEffects);
        }

        private void LoadExportableSettings()
        {
            ExportableSettings.Clear();

            // Liste der zu überspringenden oder speziellen Felder
            var skippedProperties = new HashSet<string>
            {
                nameof(AppSettings.ProfileName),
                nameof(AppSettings.LastFolderImporterPath)
            };

            // Only writable public properties are offered; ProfileName is set separately on
            // export, and every property starting with "Is" is left out.
            var settingsProperties = typeof(AppSettings)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && !skippedProperties.Contains(p.Name) && !p.Name.StartsWith("Is"))
                .OrderBy(p => p.Name);

            foreach (var prop in settingsProperties)
            {
                // Lade die Beschreibung aus der Ressourcendatei
                var description = Strings.ResourceManager.GetString($"SettingDesc_{prop.Name}") ?? "Keine Beschreibung verfügbar.";
                ExportableSettings.Add(new ExportableSetting(prop.Name, description));
            }
        }

        public void SelectAllSettings(bool select)
        {
            foreach (var setting in ExportableSettings)
            {
                setting.IsSelected = select;
            }
        }

        // Methode zum Erstellen des JSON-Exports
        public string GetExportProfileAsJson()
        {
            // Unselected properties keep the values a new AppSettings starts with.
            var profileToExport = new AppSettings(); // Erstellt ein sauberes Profil

            // Hole die ausgewählten Propertynamen in ein schnell durchsuchbares Set
            var selectedProperties = ExportableSettings
                                        .Where(s => s.IsSelected)
                                        .Select(s => s.Name)
                                        .ToHashSet();

            // Iteriere durch die Eigenschaften des aktuellen Profils
            foreach (var prop in typeof(AppSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (selectedProperties.Contains(prop.Name))
                {
                    // Wenn die Eigenschaft ausgewählt ist, kopiere ihren Wert ins neue Profil
                    var value = prop.GetValue(_currentSettings);
                    prop.SetValue(profileToExport, value);
                }
            }
            // The profile name always comes from the export field, whatever the current settings
            // hold.
            profileToExport.ProfileName = ExportProfileName;
            return JsonSerializer.Serialize(profileToExport, new JsonSerializerOptions { WriteIndented = true });
        }

        // Lädt die aktuellen Standardeinstellungen und die Backup-Verfügbarkeit
        private void LoadDefaultSettings()
        {
            var defaults = _defaultSettingsService.LoadDefaults();
            DefaultSettings.Clear();
            // Unlike the export list, this includes every writable property, "Is" properties too.
            var defaultProperties = typeof(AppSettings)
              .GetProperties(BindingFlags.Public | BindingFlags.Instance)
              .Where(p => p.CanWrite)
              .OrderBy(p => p.Name);

            foreach (var prop in defaultProperties)
            {
                var value = prop.GetValue(defaults);
                DefaultSettings.Add(new EditableSettingViewModel(prop, value));
            }
        }

        // Wiederherstellen des Standardeinstellungs-Backups
        public void RestoreBackup()
        {
            // The list is reloaded only when the restore returns a result; otherwise pending edits
            // stay shown.
            if (_defaultSettingsService.RestoreBackup() != null)
            {
                LoadDefaultSettings();
            }
        }

        /// <summary>
        /// Speichert alle im Model vorgenommenen Änderungen.
        /// </summary>
        public AppSettings SaveChanges()
        {
		    // Tab: Wiedergabe
            _currentSettings.GridModeBlockedTransitions = BlockedGridEffects.OrderBy(name => name).ToList();

            // Tab: Standardbelegung
            // NEUES Backup erstellen, BEVOR die neuen Werte gespeichert werden
            _defaultSettingsService.CreateBackup();
            // Set without checking whether CreateBackup succeeded.
            IsBackupAvailable = true; // Status sofort aktualisieren

            // DefaultSettings zusammenbauen und speichern
            var newDefaults = new AppSettings();
            foreach (var viewModel in DefaultSettings)
            {
                var prop = typeof(AppSettings).GetProperty(viewModel.Name);
                if (prop != null && prop.CanWrite)
                {
                    // Wert wird direkt vom ViewModel übernommen
                    prop.SetValue(newDefaults, viewModel.Value);
                }
            }

            // The backup above is made first so it holds the previous defaults; reversing the
            // order would back up the new values.
            _defaultSettingsService.SaveDefaults(newDefaults);

            // Die Aktion, um die Änderungen zurückzugeben
            return _currentSettings;
        }

        // Helfermethode zum Sortieren einer ObservableCollection
        private void SortCollection(ObservableCollection<string> collection)
        {
            // ToList materialises the sorted items before Clear; the lazy OrderBy would otherwise
            // enumerate an already emptied collection.
            var sorted = collection.OrderBy(i => i).ToList();
            collection.Clear();
            foreach (var item in sorted) collection.Add(item);
        }
    }
}
