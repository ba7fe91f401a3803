/*
 * Deletes log files either by age or by keeping their total size under a limit. Setting
 * LogCleanupMode to "Size" selects the size rule, and any other value selects the age rule. The
 * candidates are those main LogService files that exist, plus every file found recursively in the
 * folder that holds the folder-scan log. Files that cannot be deleted are skipped, and any other
 * error is logged rather than thrown.
 */
using SlideImageShow.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SlideImageShow.Services
{
    /// <summary>
    /// Räumt die Log-Dateien des LogService nach Alter ("Time") oder Gesamtgröße ("Size") auf.
    /// </summary>
    public static class LogCleanupLogic
    {
        public static void CleanupLogFiles(AppSettings settings)
        {
            try
            {
                var logFiles = GetLogFiles();

                if (settings.LogCleanupMode == "Size")
                {
                    // The switch binds tighter than the multiplication, so the value is multiplied
                    // by the unit factor. For example, 5 with unit "MB" or any unrecognised unit
                    // gives 5 × 1048576 = 5242880 bytes.
                    long maxBytes = settings.LogMaxSizeValue * settings.LogMaxSizeUnit switch
                    {
                        "KB" => 1024L,
                        "GB" => 1024L * 1024 * 1024,
                        _ => 1024L * 1024 // MB
                    };

                    long totalSize = logFiles.Sum(f => f.Length);
                    // Älteste zuerst löschen, bis der Rest in die Grenze passt
                    foreach (var file in logFiles.OrderBy(f => f.LastWriteTimeUtc))
                    {
                        // The total is checked before each deletion, so nothing is removed when it
                        // already fits. A file that fails to delete leaves the total unchanged,
                        // and the loop moves on to the next file.
                        if (totalSize <= maxBytes) break;
                        long length = file.Length;
                        if (TryDelete(file)) totalSize -= length;
                    }
                }
                else
                {
                    // Ein Monat zählt 30 Tage, ein Jahr 365 (wie im SystemSettingsControl)
                    var value = settings.LogRetentionValue;
                    // For example, 2 with unit "Years" gives 730 days, and an unrecognised unit is
                    // read as months.
                    var retention = settings.LogRetentionUnit switch
                    {
                        "Minutes" => TimeSpan.FromMinutes(value),
                        "Hours" => TimeSpan.FromHours(value),
                        "Days" => TimeSpan.FromDays(value),
                        "Years" => TimeSpan.FromDays(value * 365),
                        _ => TimeSpan.FromDays(value * 30) // Months
                    };

                    var cutoff = DateTime.UtcNow - retention;
                    // Only files last written strictly before the cutoff are deleted; a retention
                    // of zero deletes every file last written before this moment.
                    foreach (var file in logFiles.Where(f => f.LastWriteTimeUtc < cutoff))
                    {
                        TryDelete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.WriteTextMessage($"Fehler beim Aufräumen der Log-Dateien: {ex.Message}");
            }
        }

        // Die Log-Dateien des LogService: die drei Hauptdateien und alles im "Logs"-Ordner daneben
        private static List<FileInfo> GetLogFiles()
        {
            var files = new[] { LogService.LogFilePath, LogService.DefectiveImagePathLog, LogService.CrashReportLogPath }
                .Where(File.Exists)
                .Select(path => new FileInfo(path))
                .ToList();

            // Every file below this folder counts as a log, whatever its extension.
            var logsDir = Path.GetDirectoryName(LogService.FolderScanLogFilePath);
            if (logsDir != null && Directory.Exists(logsDir))
            {
                files.AddRange(new DirectoryInfo(logsDir).GetFiles("*.*", SearchOption.AllDirectories));
            }
            return files;
        }

        // Eine Datei, die sich nicht löschen lässt, wird übersprungen
        private static bool TryDelete(FileInfo file)
        {
            try
            {
                file.Delete();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
