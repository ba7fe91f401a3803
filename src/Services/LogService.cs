/*
 * Writes the app's diagnostic output to files under the user's roaming application-data folder,
 * and each kind of output has its own flag in the current AppSettings. Errors and info messages go
 * to one self-contained HTML page with embedded thumbnails. Crash reports and defective-image
 * paths go to plain text files. Trace, profile, folder-scan and grid-cache lines go to timestamped
 * text files under a Logs subfolder. All paths are fixed once by the static constructor, and
 * settings are swapped in through UpdateSettings; InitializeSessionLog must run after that for
 * trace output to appear. Most writers share one lock, and failures raised while writing are
 * swallowed so they do not reach the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Media.Imaging;
using SlideImageShow.Models;
using System.Runtime.CompilerServices;

namespace SlideImageShow.Services
{
    public static class LogService
    {
        /// <summary>
        /// Starts as a default AppSettings, so until UpdateSettings is called every flag check uses
        /// that type's defaults.
        /// </summary>
        private static AppSettings _settings = new AppSettings();
        private static readonly string AppDataPath;
        public static readonly string LogFilePath;
        public static readonly string DefectiveImagePathLog;
        public static readonly string CrashReportLogPath;
        /// <summary>
        /// Empty until InitializeSessionLog creates a file; LogTrace treats empty as no session log
        /// and writes nothing.
        /// </summary>
        private static string SessionLogFilePath { get; set; } = string.Empty;

        public static readonly string FolderScanLogFilePath;
        public static readonly string GridCacheLogFilePath;
        public static readonly string ProfileLogFilePath;

        /// <summary>
        /// Serialises the writes of every method that takes it, across all files, so concurrent
        /// callers do not interleave lines or both create the HTML header; LogError opens its file
        /// without it.
        /// </summary>
        private static readonly object _lock = new();

        static LogService()
        {
            AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlideImageShow");
            // Only the root folder is created here. The Logs subfolder is created on demand by
            // InitializeSessionLog and LogToFile, while the HTML, crash and defective-image files
            // sit directly in this root.
            Directory.CreateDirectory(AppDataPath);
            
            LogFilePath = Path.Combine(AppDataPath, "slideshow_errors.html");
            DefectiveImagePathLog = Path.Combine(AppDataPath, "defekte_bilder.log");
            CrashReportLogPath = Path.Combine(AppDataPath, "crash_report.log");
            
            var logsDir = Path.Combine(AppDataPath, "Logs");
            FolderScanLogFilePath = Path.Combine(logsDir, "folder_scan.log");
            GridCacheLogFilePath = Path.Combine(logsDir, "grid_cache.log");
            ProfileLogFilePath = Path.Combine(logsDir, "profile_log.txt");
        }

        /// <summary>
        /// Does not open or close the session log; call InitializeSessionLog afterwards when
        /// IsSessionDebugLogEnabled changes.
        /// </summary>
        public static void UpdateSettings(AppSettings settings)
        {
            _settings = settings;
        }

        public static void InitializeSessionLog()
        {
            // Disabling also clears the path, so LogTrace stays silent even if the flag is
            // switched back on without initialising again.
            if (!_settings.IsSessionDebugLogEnabled)
            {
                SessionLogFilePath = string.Empty;
                return;
            }

            try
            {
                var logsDir = Path.Combine(AppDataPath, "Logs");
                Directory.CreateDirectory(logsDir);
                // The name has one-second resolution, so two initialisations within the same
                // second pick the same file, and WriteAllText truncates the earlier one.
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                SessionLogFilePath = Path.Combine(logsDir, $"debug_log_{timestamp}.txt");
                File.WriteAllText(SessionLogFilePath, $"--- Log für Sitzung gestartet am {DateTime.Now} ---\n\n");
            }
            catch (Exception)
            {
                // Intentionally left blank.
            }
        }

        public static void LogTrace(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "")
        {
            // Both checks are needed because the flag can be on while no session file exists,
            // either because initialisation has not run yet or because its file creation failed.
            if (!_settings.IsSessionDebugLogEnabled || string.IsNullOrEmpty(SessionLogFilePath))
            {
                return;
            }

            try
            {
                // The label comes from the caller's source file name. For example, a call from
                // ...\MainWindow.xaml.cs in a method Load yields "[MainWindow.xaml.Load]".
                var className = Path.GetFileNameWithoutExtension(sourceFilePath);
                var logMessage = $"[{DateTime.Now:HH:mm:ss.fff}] [{className}.{memberName}] - {message}";
                lock (_lock)
                {
                    File.AppendAllText(SessionLogFilePath, logMessage + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // Intentionally left blank.
            }
        }

        public static void LogProfile(string message)
        {
            if (!_settings.IsProfileLogEnabled)
            {
                return;
            }

            // LogProfile, LogFolderScan and LogGridCache all funnel into LogToFile, so they share
            // its locking, directory check and timestamp format.
            LogToFile(ProfileLogFilePath, message);
        }

        public static void LogFolderScan(string message)
        {
            if (!_settings.IsFolderScanLogEnabled)
            {
                return;
            }

            LogToFile(FolderScanLogFilePath, message);
        }

        public static void LogGridCache(string message)
        {
            if (!_settings.IsGridCacheLogEnabled)
            {
                return;
            }
            
            LogToFile(GridCacheLogFilePath, message);
        }

        private static void LogToFile(string filePath, string message)
        {
            try
            {
                lock (_lock)
                {
                    // Checking the directory on every call recreates the Logs folder if it is
                    // removed while the app runs; CreateDirectory does nothing when the folder
                    // already exists.
                    var directory = Path.GetDirectoryName(filePath);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    // These files are never truncated and grow across sessions, so each line
                    // carries the full date, while LogTrace writes only the time into its
                    // per-session file.
                    var logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {message}{Environment.NewLine}";
                    File.AppendAllText(filePath, logMessage);
                }
            }
            catch (Exception)
            {
                // Intentionally left blank.
            }
        }

        public static void WriteError(string message, string imagePath)
        {
            if (!_settings.IsErrorLogEnabled)
            {
                return;
            }

            try
            {
                lock (_lock)
                {
                    // The header is written only when the file is missing, and this happens inside
                    // the lock, because InitializeLogFile's WriteAllText would replace entries
                    // already there.
                    if (!File.Exists(LogFilePath))
                    {
                        InitializeLogFile();
                    }

                    // Thumbnail decoding runs while the lock is held, so every other locked
                    // logging call waits for it.
                    string? thumbnailBase64 = CreateThumbnailBase64(imagePath);
                    // When there is no thumbnail, the entry shows a text placeholder instead of an
                    // image.
                    string thumbnailTag = thumbnailBase64 != null ? $"<img src=\"data:image/jpeg;base64,{thumbnailBase64}\" alt=\"Vorschau nicht verfügbar\" />" : "<span>Keine Vorschau</span>";

                    // The path sits inside a single-quoted JavaScript string in an HTML onclick
                    // attribute, so it is JavaScript-escaped first and HTML-encoded second. The
                    // browser removes the HTML layer when reading the attribute, and the script
                    // parser removes the JavaScript layer. For C:\a the backslash is doubled, so
                    // the clipboard receives C:\a again.
                    string escapedPath = WebUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(imagePath));
                    string encodedMessage = WebUtility.HtmlEncode(message);
                    // This separate, only HTML-encoded copy is the visible text, where JavaScript
                    // escapes would otherwise show literally.
                    string encodedPath = WebUtility.HtmlEncode(imagePath);

                    var entryBuilder = new StringBuilder();
                    entryBuilder.AppendLine($"<div class=\"entry\">");
                    entryBuilder.AppendLine($"  <div class=\"thumb\">{thumbnailTag}</div>");
                    entryBuilder.AppendLine($"  <div class=\"details\">");
                    entryBuilder.AppendLine($"    <p><strong>Fehler:</strong> {encodedMessage}</p>");
                    entryBuilder.AppendLine($"    <p><strong>Datei:</strong> {encodedPath} <button class=\"copy-btn\" onclick=\"copyPath(this, '{escapedPath}')\">Pfad kopieren</button></p>");
                    entryBuilder.AppendLine($"    <p><strong>Zeit:</strong> {DateTime.Now:yyyy-MM-dd HH:mm:ss}</p>");
                    entryBuilder.AppendLine($"  </div>");
                    entryBuilder.AppendLine($"</div>");
                    // Entries are appended after the closing body and html tags written by
                    // InitializeLogFile, and HTML parsers still render such trailing content as
                    // part of the page body.
                    File.AppendAllText(LogFilePath, entryBuilder.ToString());
                }
            }
            catch (Exception)
            {
                // Intentionally left blank.
            }
        }
        
        public static void LogError(Exception ex, string eventName)
        {
            if (!_settings.IsCrashReportLogEnabled)
            {
                return;
            }

            string logPath = CrashReportLogPath;
            string? directory = Path.GetDirectoryName(logPath);
            try
            {
                if (directory != null)
                {
                    Directory.CreateDirectory(directory);
                }

                string logEntry = $"--- Absturz am {DateTime.Now} ---\n";
                logEntry += $"Ereignis: {eventName}\n";
                logEntry += $"Fehlermeldung: {ex.Message}\n";
                logEntry += $"Stack Trace:\n{ex.StackTrace}\n\n";

                var innerEx = ex.InnerException;
                int depth = 0;
                // Only the InnerException chain is followed, and at most five levels of it. For a
                // chain of seven, depths 1 to 5 are written and the last two are dropped.
                while (innerEx != null && depth < 5)
                {
                    logEntry += $"--- Innere Ausnahme (Tiefe: {depth + 1}) ---\n";
                    logEntry += $"Fehlermeldung: {innerEx.Message}\n";
                    logEntry += $"Stack Trace:\n{innerEx.StackTrace}\n\n";
                    innerEx = innerEx.InnerException;
                    depth++;
                }

                // FileShare.Read lets the report be opened for reading while it is appended to,
                // and FileMode.Append creates the file when it is missing.
                using (var stream = new FileStream(logPath, FileMode.Append, FileAccess.Write, FileShare.Read))
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(logEntry);
                    writer.Flush();
                }
            }
            catch (Exception)
            {
                // Intentionally left blank.
            }
        }
        /// <summary>
        /// Uses the same HTML file and the same flag as WriteError, but with an INFO label in place
        /// of a thumbnail and no path line.
        /// </summary>
        public static void WriteTextMessage(string message)
        {
            if (!_settings.IsErrorLogEnabled)
            {
                return;
            }

            try
            {
                lock (_lock)
                {
                    if (!File.Exists(LogFilePath))
                    {
                        InitializeLogFile();
                    }

                    var entryBuilder = new StringBuilder();
                    entryBuilder.AppendLine($"<div class=\"entry\">");
                    entryBuilder.AppendLine($"  <div class=\"thumb\"><span>INFO</span></div>");
                    entryBuilder.AppendLine($"  <div class=\"details\">");
                    entryBuilder.AppendLine($"    <p><strong>Nachricht:</strong> {WebUtility.HtmlEncode(message)}</p>");
                    entryBuilder.AppendLine($"    <p><strong>Zeit:</strong> {DateTime.Now:yyyy-MM-dd HH:mm:ss}</p>");
                    entryBuilder.AppendLine($"  </div>");
                    entryBuilder.AppendLine($"</div>");
                    File.AppendAllText(LogFilePath, entryBuilder.ToString());
                }
            }
            catch (Exception)
            {
                // Intentionally left blank.
            }
        }

        public static void LogDefectiveImagePath(string imagePath)
        {
            if (!_settings.IsDefectiveLogEnabled)
            {
                return;
            }

            try
            {
                lock (_lock)
                {
                    // Writes one raw path per line with no timestamp or encoding, into the root
                    // folder created by the static constructor.
                    File.AppendAllText(DefectiveImagePathLog, imagePath + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // Intentionally left blank.
            }
        }

        /// <summary>
        /// Writes the whole page skeleton, including the styles and the copyPath script that every
        /// entry's button relies on. Callers hold _lock and call it only when the file is missing,
        /// because WriteAllText replaces any existing content.
        /// </summary>
        private static void InitializeLogFile()
        {
            var htmlBuilder = new StringBuilder();
            htmlBuilder.AppendLine("<!DOCTYPE html>");
            htmlBuilder.AppendLine("<html lang=\"de\">");
            htmlBuilder.AppendLine("<head>");
            htmlBuilder.AppendLine("  <meta charset=\"UTF-8\">");
            htmlBuilder.AppendLine("  <title>Fehlerprotokoll - SlideImageShow</title>");
            htmlBuilder.AppendLine("  <style>");
            htmlBuilder.AppendLine("    body { font-family: sans-serif; background-color: #1a1a1a; color: #e0e0e0; margin: 0; padding: 20px; }");
            htmlBuilder.AppendLine("    h1 { color: #FFA500; border-bottom: 2px solid #FFA500; padding-bottom: 10px; }");
            htmlBuilder.AppendLine("    .entry { display: flex; align-items: center; background-color: #2a2a2a; border: 1px solid #444; border-radius: 5px; margin-bottom: 15px; padding: 15px; }");
            htmlBuilder.AppendLine("    .thumb { flex-shrink: 0; width: 150px; height: 150px; margin-right: 15px; background-color: #111; display: flex; align-items: center; justify-content: center; text-align: center; border: 1px solid #444; }");
            htmlBuilder.AppendLine("    .thumb img { max-width: 100%; max-height: 100%; }");
            htmlBuilder.AppendLine("    .thumb span { color: #888; font-size: 14px; font-weight: bold; }");
            htmlBuilder.AppendLine("    .details { display: flex; flex-direction: column; }");
            htmlBuilder.AppendLine("    .details p { margin: 0 0 8px 0; }");
            htmlBuilder.AppendLine("    .copy-btn { margin-left: 10px; padding: 2px 8px; font-size: 11px; cursor: pointer; background-color: #555; border: 1px solid #777; color: white; border-radius: 3px; }");
            htmlBuilder.AppendLine("    .copy-btn:hover { background-color: #666; }");
            htmlBuilder.AppendLine("  </style>");
            htmlBuilder.AppendLine("  <script>");
            // copyPath writes to the clipboard asynchronously and shows the confirmation text on
            // the button for 1500 ms; if the browser refuses, it writes the error to the console.
            htmlBuilder.AppendLine("    function copyPath(button, path) {");
            htmlBuilder.AppendLine("      navigator.clipboard.writeText(path).then(function() {");
            htmlBuilder.AppendLine("        var originalText = button.innerText;");
            htmlBuilder.AppendLine("        button.innerText = 'Kopiert!';");
            htmlBuilder.AppendLine("        button.disabled = true;");
            htmlBuilder.AppendLine("        setTimeout(function() {");
            htmlBuilder.AppendLine("          button.innerText = originalText;");
            htmlBuilder.AppendLine("          button.disabled = false;");
            htmlBuilder.AppendLine("        }, 1500);");
            htmlBuilder.AppendLine("      }, function(err) {");
            htmlBuilder.AppendLine("        console.error('Fehler beim Kopieren: ', err);");
            htmlBuilder.AppendLine("      });");
            htmlBuilder.AppendLine("    }");
            htmlBuilder.AppendLine("  </script>");
            htmlBuilder.AppendLine("</head>");
            htmlBuilder.AppendLine("<body>");
            htmlBuilder.AppendLine("  <h1>Fehlerprotokoll - SlideImageShow</h1>");
            htmlBuilder.AppendLine("</body>");
            htmlBuilder.AppendLine("</html>");
            File.WriteAllText(LogFilePath, htmlBuilder.ToString());
        }

        private static string? CreateThumbnailBase64(string path)
        {
            // A missing file returns null without touching the decoder.
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(path);
                // Decoding straight to 150 pixels wide matches the 150px thumbnail box in the page
                // style and avoids holding a full-size image in memory; the height follows the
                // aspect ratio.
                bitmap.DecodePixelWidth = 150;
                // OnLoad reads the file completely during EndInit, so no handle stays open on the
                // image, and Freeze makes the bitmap immutable so it can be used from a thread
                // other than the UI thread.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bitmap.EndInit();
                bitmap.Freeze();

                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (var ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
            catch
            {
                // Any decoding or encoding failure, such as an unsupported or corrupt file,
                // produces null, and WriteError then shows the placeholder.
                return null;
            }
        }
    }
}
