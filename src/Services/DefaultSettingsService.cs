/*
 * Saves and loads the default settings through the profile service under the name "Default", and
 * keeps one backup copy of that profile file beside it. CreateBackup copies the current file over
 * any earlier backup, and RestoreBackup copies it back before reloading the settings. File errors
 * are logged and swallowed rather than thrown.
 */
using SlideImageShow.Models;
using System;
using System.IO;

namespace SlideImageShow.Services
{
    /// <summary>
    /// Verwaltet die Standardbelegung: das System-Profil "Default" des ProfileService samt einer Sicherungskopie.
    /// </summary>
    public class DefaultSettingsService
    {
        private readonly ProfileService _profileService = new();
        private readonly string _defaultProfilePath;
        private readonly string _backupPath;

        public DefaultSettingsService()
        {
            var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlideImageShow");
            // This path is built here, separately from ProfileService, so backup and restore act
            // on the saved defaults only if it is the file SaveDefaultProfile writes.
            _defaultProfilePath = Path.Combine(appDataFolder, "Profiles", "System", "Default.sisp");
            // Endung ".bak", damit der ProfileService die Sicherung nicht als Profil auflistet
            _backupPath = _defaultProfilePath + ".bak";
        }

        public AppSettings LoadDefaults()
        {
            // A profile whose Settings is null yields fresh AppSettings, so this method never
            // returns null.
            return _profileService.LoadProfile("Default").Settings ?? new AppSettings();
        }

        public void SaveDefaults(AppSettings settings)
        {
            try
            {
                _profileService.SaveDefaultProfile(settings);
            }
            catch (Exception ex)
            {
                LogService.WriteTextMessage($"Fehler beim Speichern der Standardbelegung: {ex.Message}");
            }
        }

        public void CreateBackup()
        {
            try
            {
                // Overwrites any earlier backup; if the default profile file does not exist yet,
                // the copy throws and only a log entry remains.
                File.Copy(_defaultProfilePath, _backupPath, true);
            }
            catch (Exception ex)
            {
                LogService.WriteTextMessage($"Fehler beim Sichern der Standardbelegung: {ex.Message}");
            }
        }

        public bool DoesBackupExist()
        {
            return File.Exists(_backupPath);
        }

        public AppSettings? RestoreBackup()
        {
            // Returns null when no backup exists and when the copy or reload fails, whereas
            // LoadDefaults falls back to new settings.
            if (!File.Exists(_backupPath)) return null;

            try
            {
                File.Copy(_backupPath, _defaultProfilePath, true);
                return _profileService.LoadProfile("Default").Settings;
            }
            catch (Exception ex)
            {
                LogService.WriteTextMessage($"Fehler beim Wiederherstellen der Standardbelegung: {ex.Message}");
                return null;
            }
        }
    }
}
