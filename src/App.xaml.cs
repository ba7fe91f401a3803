using SlideImageShow.Models;
using SlideImageShow.Resources;
using SlideImageShow.Services;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace SlideImageShow
{
    /// <summary>
    /// Interaktionslogik für App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static Mutex _mutex = null;
        private static bool _ownsMutex;
        private const string MutexName = "SlideImageShow-Northwind-App-Mutex-2A8B4E3F-2C9A-4B1D-8F6E-7D4A5E3B2C1D";

        private AppSettings _settings = new AppSettings();

        // Override the OnStartup method from the base Application class.
        protected override void OnStartup(StartupEventArgs e)
        {
            // Single Instance Check
            _mutex = new Mutex(true, MutexName, out bool isNewInstance);
            // With initiallyOwned true, this process holds the mutex only if it created it.
            // Otherwise ReleaseMutex in OnExit would throw, so this flag guards that call.
            _ownsMutex = isNewInstance;

            if (!isNewInstance)
            {
                // WaitOne grants ownership both on success and when it throws
                // AbandonedMutexException, so both paths set _ownsMutex and OnExit later releases
                // the mutex.
                try
                {
                    // Brief wait to catch race conditions on startup.
                    if (!_mutex.WaitOne(TimeSpan.FromSeconds(3), false))
                    {
                        MessageBox.Show(Strings.Message_InstanceRunning, Strings.Title_InstanceRunning, MessageBoxButton.OK, MessageBoxImage.Information);
                        // OnExit still runs after Shutdown. Because _ownsMutex is false here, it
                        // only disposes the handle.
                        Current.Shutdown();
                        return;
                    }
                    // The other instance released the mutex within 3 seconds, and this thread now
                    // owns it.
                    _ownsMutex = true;
                }
                catch (AbandonedMutexException)
                {
                    // This is an expected condition if the other process crashed. We can proceed.
                    _ownsMutex = true;
                }
            }

            // Hook up global exception handlers.
            // This must be done after the single instance check.
            Dispatcher.UnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
            // --- End of Error Handling hooks ---

            // Reset/Defaults
            if (Keyboard.IsKeyDown(Key.F5) || Keyboard.IsKeyDown(Key.F6))
            {
                // Holding F5 or F6 at launch replaces the stored settings with defaults and saves
                // them before anything else reads them.
                var defaultSettingsService = new DefaultSettingsService();
                _settings = defaultSettingsService.LoadDefaults();

                SettingsService.Save(_settings);
                MessageBox.Show(Strings.Message_SettingsReset_Text, Strings.Message_SettingsReset_Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // A null result from Load falls back to a fresh AppSettings instance.
                _settings = SettingsService.Load() ?? new AppSettings();
            }

            // Provide the loaded settings to the static logging service for the session's duration.
            LogService.UpdateSettings(_settings);
            LogService.InitializeSessionLog();

            LogService.LogTrace("Application OnStartup begin.");

            // --- Grid Cache Path Check on Startup ---
            while (string.IsNullOrEmpty(_settings.GridCachePath) || !Directory.Exists(_settings.GridCachePath))
            {
                LogService.LogTrace("GridCachePath is missing or invalid. Prompting user.");
                MessageBox.Show(Strings.Message_GridCachePath_Text, Strings.Message_GridCachePath_Title, MessageBoxButton.OK, MessageBoxImage.Information);

                using (var dialog = new System.Windows.Forms.FolderBrowserDialog
                {
                    Description = "Bitte wählen Sie einen Ordner für den Grid-Cache. Die Auswahl darf nicht leer sein.",
                    ShowNewFolderButton = true
                })
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (!string.IsNullOrWhiteSpace(dialog.SelectedPath))
                        {
                            _settings.GridCachePath = dialog.SelectedPath;
                            // Each selection is saved before the loop condition checks that the
                            // directory exists.
                            SettingsService.Save(_settings);
                            LogService.LogTrace($"User selected new GridCachePath: {_settings.GridCachePath}");
                            continue; // The loop condition re-checks the selected path.
                        }
                        else
                        {
                            LogService.LogTrace("User clicked OK but selected an empty path. Reprompting.");
                        }
                    }
                    else
                    {
                        LogService.LogTrace("User cancelled GridCachePath selection. Shutting down.");
                        MessageBox.Show("Ohne einen gültigen Cache-Ordner kann die Anwendung nicht gestartet werden.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                        // Returning here skips log cleanup and creating MainWindow.
                        Current.Shutdown();
                        return; // Exit startup logic.
                    }
                }
            }

            // --- Perform Automatic Log Cleanup on Startup ---
            if (_settings.LogCleanupAutomatic)
            {
                LogService.LogTrace("Performing automatic log cleanup on startup.");
                LogCleanupLogic.CleanupLogFiles(_settings);
            }

            // --- Language/Culture Setup ---
            try
            {
                // A null or unknown Language throws here and falls back to en-US. Strings shown
                // before this line use the thread's original UI culture.
                var culture = new CultureInfo(_settings.Language);
                Thread.CurrentThread.CurrentUICulture = culture;
                LogService.LogTrace($"UI culture set to '{_settings.Language}'.");
            }
            catch
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                LogService.LogTrace("Failed to set culture from settings. Falling back to 'en-US'.");
            }
            // --- End Language/Culture Setup ---

            // Call the base class implementation. This is essential for standard WPF startup.
            base.OnStartup(e);

            // The window is created after the UI culture is set so that its resources use the
            // chosen language.
            var mainWindow = new MainWindow(_settings);

            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();
            LogService.LogTrace("MainWindow shown. Startup complete.");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_ownsMutex)
                _mutex?.ReleaseMutex();
            _mutex?.Dispose();
            _mutex = null;

            base.OnExit(e);
        }

        /// <summary>
        /// Handles unexpected exceptions on the UI thread.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogError(e.Exception, "DispatcherUnhandledException");
            MessageBox.Show("Ein unerwarteter Fehler ist aufgetreten. Die Anwendung wird möglicherweise instabil. Die Fehlerdetails wurden in 'crash_report.log' protokolliert.", "Unerwarteter Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the application running after a UI-thread
            // exception.
            e.Handled = true;
        }

        /// <summary>
        /// Handles unexpected exceptions on any thread.
        /// </summary>
        private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogError(e.ExceptionObject as Exception, "AppDomainUnhandledException");
            // The runtime still terminates the process after this handler returns. This message is
            // the last thing the user sees.
            MessageBox.Show("Ein schwerwiegender, unerwarteter Fehler ist aufgetreten und die Anwendung wird beendet. Die Fehlerdetails wurden in 'crash_report.log' protokolliert.", "Schwerwiegender Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Writes crash details to a dedicated log file.
        /// </summary>
        private void LogError(Exception? ex, string eventName)
        {
            // Only write the crash report if it is enabled in the settings.
            if (!_settings.IsCrashReportLogEnabled)
                return;

            string logPath = LogService.CrashReportLogPath;
            // GetDirectoryName returns null for a root path. In that case the directory is not
            // created.
            string dir = Path.GetDirectoryName(logPath);

            try
            {
                if (dir != null)
                    Directory.CreateDirectory(dir);

                // DateTime.Now is formatted with the current thread culture, so the timestamp
                // format depends on Language.
                string logEntry = $"--- Absturz am {DateTime.Now} ---\n";
                logEntry += $"Ereignis: {eventName}\n";
                logEntry += $"Fehlermeldung: {ex.Message}\n";
                logEntry += $"Stack Trace:\n{ex.StackTrace}\n\n";

                Exception inner = ex.InnerException;
                // Loop to log inner exceptions, limited to 5 levels to prevent infinite loops.
                for (int i = 0; inner != null && i < 5; i++)
                {
                    // Depth counts from 1 for the first inner exception.
                    logEntry += $"--- Innere Ausnahme (Tiefe: {i + 1}) ---\n";
                    logEntry += $"Fehlermeldung: {inner.Message}\n";
                    logEntry += $"Stack Trace:\n{inner.StackTrace}\n\n";
                    inner = inner.InnerException;
                }

                // Append creates the file if it is missing. FileShare.Read lets others read the
                // report while it is being written.
                using (var stream = new FileStream(logPath, FileMode.Append, FileAccess.Write, FileShare.Read))
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(logEntry);
                    writer.Flush();
                }
            }
            catch (Exception)
            {
                // If writing to the error log fails, there is nothing we can do.
                // We will just allow the application to close as intended.
            }
        }
    }
}
