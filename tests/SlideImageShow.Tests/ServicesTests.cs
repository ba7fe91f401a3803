/*
 * Exercises three file-backed services against fixed paths under the application-data folder:
 * effect groups stored as JSON files, the Default.sisp profile with its .bak backup, and log
 * cleanup by file age or total folder size. Each test writes files at paths that other tests also
 * use, so the class joins the "AppData" collection, which makes these tests run one after another
 * rather than in parallel. The defaults error test puts the original profile text back in a
 * finally block. The WriteLog helper backdates files so that age and oldest-first decisions can be
 * tested without waiting.
 */
using System.IO;
using SlideImageShow.Models;
using SlideImageShow.Services;
using Xunit;

namespace SlideImageShow.Tests
{
    /// <summary>
    /// EffectGroupService, DefaultSettingsService, LogCleanupLogic.
    /// In der Sammlung "AppData", damit Tests auf Default.sisp und den Log-Ordner nacheinander laufen.
    /// </summary>
    [Collection("AppData")]
    public class ServicesTests
    {
        /// <summary>
        /// Recomputed on every access, so it follows whatever application-data path the environment
        /// reports when the test runs.
        /// </summary>
        private static string AppDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlideImageShow");

        private static string DefaultProfilePath => Path.Combine(AppDataFolder, "Profiles", "System", "Default.sisp");

        /// <summary>
        /// Taken from LogService's own log path instead of built by hand, so the test files land in
        /// the folder the cleanup logic is expected to scan.
        /// </summary>
        private static string LogsFolder => Path.GetDirectoryName(LogService.FolderScanLogFilePath)!;

        [Fact]
        public void EffectGroup_SaveListLoadRenameDelete()
        {
            var service = new EffectGroupService();
            // Both groups are saved through one instance; the order check below then expects
            // "Anders" to be listed before "Sanft".
            service.SaveEffectGroup(new EffectGroup { Name = "Sanft", TransitionNames = { "CrossFade", "Zoom" } });
            service.SaveEffectGroup(new EffectGroup { Name = "Anders", TransitionNames = { "Fade" } });

            var names = service.GetEffectGroupNames();
            // The IndexOf >= 0 part is needed because a missing "Anders" gives -1, which would
            // otherwise always be less than the index of "Sanft".
            Assert.True(names.IndexOf("Anders") >= 0 && names.IndexOf("Anders") < names.IndexOf("Sanft"));
            // A fresh service instance reloads the group, which shows the transition list was
            // written to disk and not only kept in the first instance.
            Assert.Equal(new[] { "CrossFade", "Zoom" }, new EffectGroupService().LoadEffectGroup("Sanft")!.TransitionNames);

            // Umbenennen wie im Gruppen-Manager: alte löschen, neue speichern
            service.DeleteEffectGroup("Sanft");
            service.SaveEffectGroup(new EffectGroup { Name = "Ruhig", TransitionNames = { "CrossFade", "Zoom" } });
            // Assertions below use Contains rather than list equality because groups saved by
            // other tests can share the same folder.
            service.DeleteEffectGroup("Anders");

            names = service.GetEffectGroupNames();
            Assert.Contains("Ruhig", names);
            Assert.DoesNotContain("Sanft", names);
            Assert.DoesNotContain("Anders", names);
            // A deleted name loads as null instead of throwing.
            Assert.Null(service.LoadEffectGroup("Sanft"));
            Assert.Equal(new[] { "CrossFade", "Zoom" }, service.LoadEffectGroup("Ruhig")!.TransitionNames);
        }

        [Fact]
        public void EffectGroup_Errors_GiveNullOrAreLogged()
        {
            var service = new EffectGroupService();
            var folder = Path.Combine(AppDataFolder, "Profiles", "EffectGroups");
            // The malformed file is written directly, bypassing the service; WriteAllText does not
            // create folders, so the EffectGroups folder must already exist once the service has
            // been constructed.
            File.WriteAllText(Path.Combine(folder, "Kaputt.json"), "{ kein json");

            Assert.Null(service.LoadEffectGroup("Kaputt"));
            // A missing file and an unreadable file are both reported the same way, as null.
            Assert.Null(service.LoadEffectGroup("GibtEsNicht"));
            // The slash makes the target path point into a subfolder that does not exist, so the
            // write fails inside the service, and the test passes only if that failure is
            // swallowed.
            service.SaveEffectGroup(new EffectGroup { Name = "Ordner/Fehlt" }); // wirft nicht, wird geloggt

            // Removes the malformed file so that later tests loading all groups do not meet it.
            service.DeleteEffectGroup("Kaputt");
        }

        [Fact]
        public void Defaults_SaveLoadBackupRestore()
        {
            var service = new DefaultSettingsService();
            // Removing any old backup gives a known starting point; File.Delete does nothing for a
            // missing file.
            File.Delete(DefaultProfilePath + ".bak");
            Assert.False(service.DoesBackupExist());
            // Without a backup, restoring yields null rather than default settings.
            Assert.Null(service.RestoreBackup());

            // Entwicklermodus: Backup anlegen, dann ImageDuration = 7 speichern
            var before = service.LoadDefaults().ImageDuration;
            var profileService = new ProfileService();
            // The system profile names are captured before the backup exists, so that afterwards
            // the check can show the .bak file is not listed as an extra profile.
            var profileNames = profileService.GetSystemProfileNames();
            // The backup is taken before saving, so it holds the pre-change value kept in before.
            service.CreateBackup();
            var changed = service.LoadDefaults();
            changed.ImageDuration = 7;
            service.SaveDefaults(changed);

            // "Standardwerte laden" liest dasselbe Profil
            Assert.Equal(7, profileService.LoadProfile("Default").Settings!.ImageDuration);
            // A new service instance also reads 7, so the value reached the file.
            Assert.Equal(7, new DefaultSettingsService().LoadDefaults().ImageDuration);
            Assert.True(service.DoesBackupExist());
            Assert.Equal(profileNames, profileService.GetSystemProfileNames()); // Backup ist kein Profil

            // RestoreBackup returns the restored settings and also rewrites Default.sisp, as the
            // profile load on the next line confirms.
            Assert.Equal(before, service.RestoreBackup()!.ImageDuration);
            Assert.Equal(before, profileService.LoadProfile("Default").Settings!.ImageDuration);
        }

        [Fact]
        public void Defaults_Errors_FallBackOrAreLogged()
        {
            var service = new DefaultSettingsService();
            // The current profile text is kept so the finally block can write it back, whatever
            // the assertions do.
            var original = File.ReadAllText(DefaultProfilePath);
            try
            {
                File.WriteAllText(DefaultProfilePath, "{ kein json");
                // Malformed JSON falls back to a fresh AppSettings, compared here through its
                // ImageDuration default.
                Assert.Equal(new AppSettings().ImageDuration, service.LoadDefaults().ImageDuration);

                File.Delete(DefaultProfilePath);
                // A missing profile file still yields a non-null settings object.
                Assert.NotNull(service.LoadDefaults());
                service.CreateBackup(); // fehlende Datei: wird geloggt

                // Profil-Datei nicht beschreibbar (ein Ordner an ihrer Stelle)
                Directory.CreateDirectory(DefaultProfilePath);
                // A valid backup is placed next to the blocked path, so RestoreBackup cannot fail
                // for lack of a backup; its null result then comes from the failed write.
                File.WriteAllText(DefaultProfilePath + ".bak", original);
                // SaveDefaults must not throw when a directory occupies the target path.
                service.SaveDefaults(new AppSettings());
                Assert.Null(service.RestoreBackup());
            }
            finally
            {
                // The directory has to go first, otherwise WriteAllText to the same path would
                // fail and the original profile would not be restored.
                if (Directory.Exists(DefaultProfilePath)) Directory.Delete(DefaultProfilePath);
                File.WriteAllText(DefaultProfilePath, original);
            }
        }

        /// <summary>
        /// Writes a zero-filled file of the given byte size into the log folder, sets its
        /// last-write time in UTC and returns the full path.
        /// </summary>
        private static string WriteLog(string name, DateTime lastWriteUtc, int size = 10)
        {
            Directory.CreateDirectory(LogsFolder);
            var path = Path.Combine(LogsFolder, name);
            File.WriteAllBytes(path, new byte[size]);
            File.SetLastWriteTimeUtc(path, lastWriteUtc);
            return path;
        }

        [Fact]
        public void LogCleanup_ByTime_DeletesOlderThanRetention()
        {
            var now = DateTime.UtcNow;
            // Two days old against a one-day retention, so this file must be deleted; the file
            // stamped now must stay.
            var oldLog = WriteLog("debug_log_alt.txt", now.AddDays(-2));
            var todayLog = WriteLog("debug_log_heute.txt", now);
            // The crash report lives at its own path and is backdated the same way, checking that
            // time-based cleanup covers it too.
            File.WriteAllText(LogService.CrashReportLogPath, "alt");
            File.SetLastWriteTimeUtc(LogService.CrashReportLogPath, now.AddDays(-2));

            LogCleanupLogic.CleanupLogFiles(new AppSettings { LogCleanupMode = "Time", LogRetentionValue = 1, LogRetentionUnit = "Days" });

            Assert.False(File.Exists(oldLog));
            Assert.False(File.Exists(LogService.CrashReportLogPath));
            Assert.True(File.Exists(todayLog));

            // Umrechnung der Einheiten (Monat = 30 Tage, Jahr = 365 Tage): knapp drüber weg, knapp drunter bleibt
            foreach (var (unit, value, span) in new[]
            {
                ("Minutes", 600, TimeSpan.FromMinutes(600)),
                ("Hours", 10, TimeSpan.FromHours(10)),
                ("Months", 1, TimeSpan.FromDays(30)),
                ("Years", 1, TimeSpan.FromDays(365)),
            })
            {
                // Each unit gets one file five minutes past the limit and one five minutes inside
                // it; for Hours with value 10, for example, the files are 10h05m and 9h55m old, so
                // the first is deleted and the second kept.
                var over = WriteLog($"over_{unit}.log", now - span - TimeSpan.FromMinutes(5));
                var under = WriteLog($"under_{unit}.log", now - span + TimeSpan.FromMinutes(5));

                LogCleanupLogic.CleanupLogFiles(new AppSettings { LogCleanupMode = "Time", LogRetentionValue = value, LogRetentionUnit = unit });

                Assert.False(File.Exists(over), unit);
                Assert.True(File.Exists(under), unit);
                // The kept file is removed so it cannot affect the next unit's run.
                File.Delete(under);
            }
            File.Delete(todayLog);
        }

        [Fact]
        public void LogCleanup_BySize_DeletesOldestUntilFit()
        {
            // Die eigenen Dateien sind die ältesten und groß gegenüber den Logs anderer Tests
            const int mb = 1024 * 1024;
            // Dates in 2000 make these the oldest files in the folder, so size cleanup, which
            // removes the oldest first, deletes them before any log left by other tests.
            var oldest = WriteLog("size_1.log", new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc), 2 * mb);
            var middle = WriteLog("size_2.log", new DateTime(2000, 1, 2, 0, 0, 0, DateTimeKind.Utc), 2 * mb);
            var newest = WriteLog("size_3.log", new DateTime(2000, 1, 3, 0, 0, 0, DateTimeKind.Utc), 2 * mb);

            // 6 MB in total is far below 1 GB, so nothing is deleted.
            LogCleanupLogic.CleanupLogFiles(new AppSettings { LogCleanupMode = "Size", LogMaxSizeValue = 1, LogMaxSizeUnit = "GB" });
            Assert.True(File.Exists(oldest));

            // 6 MB of own files plus small other logs exceed 5 MB; dropping the oldest 2 MB file
            // leaves about 4 MB, which fits, so only size_1 goes.
            LogCleanupLogic.CleanupLogFiles(new AppSettings { LogCleanupMode = "Size", LogMaxSizeValue = 5, LogMaxSizeUnit = "MB" });
            Assert.False(File.Exists(oldest));
            Assert.True(File.Exists(middle));
            Assert.True(File.Exists(newest));

            // 3000 KB is roughly 3 MB; the remaining 4 MB is over it, and dropping size_2 leaves 2
            // MB of own files, which fits.
            LogCleanupLogic.CleanupLogFiles(new AppSettings { LogCleanupMode = "Size", LogMaxSizeValue = 3000, LogMaxSizeUnit = "KB" });
            Assert.False(File.Exists(middle));
            Assert.True(File.Exists(newest));
            File.Delete(newest);
        }
    }
}
