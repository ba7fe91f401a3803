/*
 * Runs the main slideshow window. It keeps one live AppSettings that the settings blocks read and
 * write, plus a global snapshot that owns the folder list, is saved to disk and is restored when a
 * profile or set is turned off. Folder and file-type edits start a cancellable background scan.
 * Keyword, filename and sort edits only restart a 300 ms debounce that re-queries the database for
 * slide IDs and hot-swaps them into the player while it runs. Start and stop methods coordinate
 * the image pipeline, player task, preview stage and fullscreen window. Monitor names come from
 * user32 and SetupAPI calls.
 */
using SlideImageShow.Models;
using SlideImageShow.Services;
using SlideImageShow.Services.UIManager;
using SlideImageShow.Views;
using SlideImageShow.Views.Developer;
using SlideImageShow.Views.Dialogs;
using SlideImageShow.Views.Filter;
using SlideImageShow.Views.MainWindowControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using Forms = System.Windows.Forms;
using Strings = SlideImageShow.Resources.Strings;

namespace SlideImageShow
{
    /// <summary>
    /// Hauptfenster: Ordner-, Filter-, Profil- und Wiedergabesteuerung der Diashow
    /// mit Vorschau und Vollbildanzeige.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Debounces IncludeSubfolders toggles. It gets no interval when created; the
        /// IncludeSubfoldersChanged handler sets the interval from PreIndexDebounceTimeMs each time
        /// it restarts the timer. Its Tick stops the timer and starts one full scan.
        /// </summary>
        private DispatcherTimer _folderScanDebounceTimer;
        /// <summary>
        /// Cancellation source of the scan currently running. RequestFullScanAndLiveUpdate cancels
        /// the previous source and replaces it with a fresh one for each new scan.
        /// </summary>
        private CancellationTokenSource _scanCts;
        /// <summary>
        /// Guarded by _scanLock. While it is true, a second RequestFullScanAndLiveUpdate returns
        /// immediately instead of starting a parallel cancel-and-restart sequence.
        /// </summary>
        private bool _isScanRestarting = false;

        /// <summary>
        /// Task returned by PlayerService.StartAsync. Both StopSlideshowAsync and
        /// StartSlideshowInternalAsync await it; StopSlideshowAsync clears it afterwards.
        /// </summary>
        private Task _playbackTask;
        private HelpWindow _helpWindow;

        /// <summary>
        /// Live settings object that every settings block loads from and saves into. While a
        /// profile or set is active it carries that profile's values, not the global ones.
        /// </summary>
        private AppSettings _settings;
        /// <summary>
        /// Global snapshot that owns the global folder list and folder history. SaveSettings writes
        /// only this object to disk, and RestorePreviousSettings re-applies it when a profile or
        /// set is deactivated.
        /// </summary>
        private AppSettings _settingsBeforeProfileOrSetLoad;
        private readonly PlayerService _player;
        private readonly ProfileService _profileService;
        private readonly ProfileSetService _profileSetService;
        private readonly DatabaseService _databaseService;
        private readonly EffectGroupService _effectGroupService;
        private readonly ImageLoader _loader;
        private readonly ImagePipelineService _pipelineService;
        private readonly PersistentGridCacheService _persistentGridCacheService;
        private readonly ProfileUIManager _profileUiManager;

        /// <summary>
        /// View flags. They decide which viewport size UpdatePipelineConfiguration and
        /// StartSlideshowInternalAsync use, and which playback buttons are styled as active.
        /// </summary>
        public bool _isPreviewActive = false;
        public bool _isFullscreenActive = false;

        private SettingsWindow _settingsWindow;
        private FullscreenWindow _fullscreenWindow;
        /// <summary>
        /// Single-instance window. The field is non-null only while the modal window is open,
        /// because its Closed handler resets it.
        /// </summary>
        private DeveloperModeWindow _developerModeWindow;

        // Flag zur Steuerung der Event-Aktivierung beim Laden
        private bool _isLoadingSettings = false;

        // Debouncer für Playlist-Aktualisierungen
        private DispatcherTimer _playlistDebounceTimer;

        /// <summary>
        /// Starts as a completed task, so the IsCompleted checks in RequestFullScanAndLiveUpdate
        /// and MainWindow_Closing work before the first scan runs.
        /// </summary>
        private Task _scanTask = Task.CompletedTask;
        private readonly object _scanLock = new object();

        /// <summary>
        /// Orange marks in-progress grid-cache text and inactive expander headers. Green marks the
        /// "up to date" cache message.
        /// </summary>
        private readonly Brush _orangeBrush = new SolidColorBrush(Color.FromRgb(255, 165, 0));
        private readonly Brush _greenBrush = new SolidColorBrush(Colors.SeaGreen);
        /// <summary>
        /// Latest UpdateAndApplyFilters run. StartSlideshowInternalAsync awaits it so a start does
        /// not pick up a half-refreshed list. It starts completed, so that await is a no-op before
        /// the first refresh.
        /// </summary>
        private Task _playlistUpdateTask = Task.CompletedTask;
        /// <summary>
        /// Never null: SetCurrentSet replaces a null argument with an empty ProfileSet, so callers
        /// can read Name and ProfileNames without checks.
        /// </summary>
        private ProfileSet _currentSet = new ProfileSet();
        /// <summary>
        /// Slide IDs for ad-hoc playback, built from the last filter query. UpdateAndApplyFilters
        /// replaces it as a whole, and a scan restart clears it in place.
        /// </summary>
        private List<long> _playlist = new List<long>();

        // INITIALISIERUNG
        public MainWindow(AppSettings preloadedSettings)
        {
            // Set before anything else so that SaveSettings calls triggered by controls during
            // construction and the first load return early instead of overwriting the preloaded
            // values with default control states.
            _isLoadingSettings = true;
            _settings = preloadedSettings;

            // Builds the global snapshot as a separate AppSettings from the preloaded one, so
            // later edits to _settings under a profile do not reach the state that is saved to
            // disk.
            _settingsBeforeProfileOrSetLoad = new AppSettings(preloadedSettings);

            // Must run before any access to named controls such as foldersControl, monitorCombo or
            // PreviewStage, which exist only after the XAML is loaded.
            InitializeComponent();

            // Closing can ask for confirmation and cancel, while OnClosed only tears down
            // services, so the two are kept separate.
            this.Closing += MainWindow_Closing;

            // Kapselt die Skalierungslogik, um das Hauptfenster nicht zu überfüllen.
            try
            {
                // 1. Finde das Bildschirm-Objekt, auf dem sich das Fenster befindet.
                var screenWorkingArea = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle()).WorkingArea; // legt das Fenster-Handle samt PresentationSource vor dem Anzeigen an

                // 2. Besorge die DPI-Skalierungsinformationen.
                var source = PresentationSource.FromVisual(this);
                // Without a PresentationSource or CompositionTarget no limits are applied, and the
                // window keeps its XAML size.
                if (source?.CompositionTarget != null)
                {
                    // Matrix zur Umrechnung von physischen Pixeln in DPI-unabhängige WPF-Pixel.
                    Matrix dpiMatrix = source.CompositionTarget.TransformFromDevice;

                    // 3. Transformiere die Eckpunkte der Arbeitsfläche in WPF-Einheiten.
                    var topLeft = dpiMatrix.Transform(new System.Windows.Point(screenWorkingArea.Left, screenWorkingArea.Top));
                    // Worked example: at 150 % scaling TransformFromDevice divides by 1.5, so a
                    // working area of 1920x1040 physical pixels becomes a WPF rectangle of 1280 x
                    // 693.3 units.
                    var bottomRight = dpiMatrix.Transform(new System.Windows.Point(screenWorkingArea.Right, screenWorkingArea.Bottom));

                    // 4. Erstelle das korrekte, DPI-skalierte WPF-Rechteck für den verfügbaren Raum.
                    System.Windows.Rect wpfWorkingArea = new System.Windows.Rect(topLeft, bottomRight);

                    // 5. Setze die maximalen Fenstergrößen mit den Werten aus dem korrekten WPF-Rechteck.
                    this.MaxWidth = wpfWorkingArea.Width;
                    // The limits keep the window from growing past the taskbar-free area of the
                    // monitor it opened on.
                    this.MaxHeight = wpfWorkingArea.Height;

                    // 6. Passe die Breite und Höhe an, falls sie die neuen Maximalwerte überschreiten.
                    if (this.Width > this.MaxWidth)
                    {
                        // Shrinking happens only when the XAML size is larger than the working
                        // area; smaller windows are left as designed.
                        this.Width = this.MaxWidth;
                    }
                    if (this.Height > this.MaxHeight)
                    {
                        this.Height = this.MaxHeight;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while measuring the screen is only logged; the window then opens
                // with its unadjusted size.
                LogService.LogTrace("Fehler bei der Anpassung der Fenstergröße: " + ex.Message);
            }

            // The services are created in dependency order. The grid cache needs the database and
            // settings, the loader needs the cache, and the pipeline needs the loader and the
            // database.
            _player = new PlayerService();
            _profileService = new ProfileService();
            _profileSetService = new ProfileSetService();
            _databaseService = new DatabaseService(null);
            _effectGroupService = new EffectGroupService();
            _persistentGridCacheService = new PersistentGridCacheService(_databaseService, _settings);
            _loader = new ImageLoader(30, 512L * 1024 * 1024, _persistentGridCacheService);
            _pipelineService = new ImagePipelineService(_loader, _databaseService);

            // PreviewStage receives the loader and player before any frame can arrive through
            // Player_OnShowNext, which is subscribed only later in MainWindow_Loaded.
            PreviewStage.Initialize(_loader, _player);
            _persistentGridCacheService.Start();
            // Subscribed after Start, so progress raised between the two calls does not reach
            // OnGridCacheProgressChanged. The handler marshals to the dispatcher itself, so it may
            // be raised from any thread.
            _persistentGridCacheService.ProgressChanged += OnGridCacheProgressChanged;

            // The manager receives the same _settings instance. SaveSettings and
            // ApplyUpdatedSettings also pass it again through SetCurrentSettings after each
            // change.
            _profileUiManager = new ProfileUIManager(this, _settings, _profileService, _profileSetService);

            // SaveSettings and ApplyUpdatedSettings iterate this list in this order, and
            // InitializeControlEventHandlers subscribes each entry to SaveSettings. It must
            // therefore be filled before those calls.
            _settingsControls = new List<IMainWindowSettingsBlock>
            {
                foldersControl,
                profilesControl,
                filtersControl,
                playbackControl,
                backgroundControl,
                overlayControl,
                transitionsControl,
                generalSettingsControl
            };

            // The debouncers are created before InitializeControlEventHandlers so that control
            // events fired during the first load can already restart them. The event wiring runs
            // last for the same reason.
            InitializeFolderScanDebouncer();
            InitializeKeyBindings();
            InitializePlaylistDebouncer();
            InitializeControlEventHandlers();
        }

        /// <summary>
        /// Assigned only in the constructor. Its eight entries are the settings blocks that read
        /// from and write to _settings.
        /// </summary>
        private readonly List<IMainWindowSettingsBlock> _settingsControls;

        /// <summary>
        /// Called once for each new SettingsWindow created in OpenSettings_Click. The subscriptions
        /// belong to that window instance, which is dropped when it closes.
        /// </summary>
        private void InitializeCacheDbUi(SettingsWindow settingsWindow)
        {
            settingsWindow.ChangeCachePathClicked += OnChangeCachePathClicked;
            settingsWindow.ClearCacheClicked += OnClearCacheClicked;
            settingsWindow.CleanupDbClicked += OnCleanupDbClicked;
        }

        /// <summary>
        /// With an adapter name such as a screen's DeviceName, the call enumerates the monitors
        /// attached to that adapter. With a null name it enumerates the adapters themselves. Both
        /// modes are used in TryGetMonitorDeviceStringForScreen.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern bool EnumDisplayDevices(
            string lpDevice,
            uint iDevNum,
            ref DISPLAY_DEVICE lpDisplayDevice,
            uint dwFlags);

        /// <summary>
        /// Maps cache progress to three UI states: a running bar with counts, a temporary green "up
        /// to date" line, or everything hidden. Worked example: total 200 and remaining 50 give a
        /// bar maximum of 200, a value of 150 and the text "(150 / 200)".
        /// </summary>
        private void OnGridCacheProgressChanged(int remaining, int total, bool isActivelyCreating)
        {
            Dispatcher.InvokeAsync(async () =>
            {
                // Returns early if the folders control has not built its progress panel yet.
                if (foldersControl.GridCacheProgressPanel == null) return;

                if (total > 0 && remaining > 0)
                {
                    foldersControl.GridCacheProgressText.Visibility = Visibility.Visible;
                    foldersControl.GridCacheProgressBar.Visibility = Visibility.Visible;
                    foldersControl.GridCacheProgressBar.IsIndeterminate = false;
                    foldersControl.GridCacheProgressBar.Maximum = total;
                    foldersControl.GridCacheProgressBar.Value = total - remaining;
                    foldersControl.GridCacheProgressText.Foreground = _orangeBrush;

                    if (isActivelyCreating)
                    {
                        foldersControl.GridCacheProgressText.Text = $"Grid-Cache wird erstellt... ({total - remaining} / {total})";
                    }
                    else
                    {
                        foldersControl.GridCacheProgressText.Text = $"Grid-Cache wird überprüft... ({total - remaining} / {total})";
                    }
                }
                else if (foldersControl.GridCacheProgressBar.Value > 0 || total > 0)
                {
                    foldersControl.GridCacheProgressText.Visibility = Visibility.Visible;
                    foldersControl.GridCacheProgressText.Text = "Grid-Cache ist aktuell.";
                    foldersControl.GridCacheProgressText.Foreground = _greenBrush;

                    foldersControl.GridCacheProgressBar.Visibility = Visibility.Collapsed;

                    // The delay is awaited inside the dispatcher lambda, so the UI stays
                    // responsive. Afterwards the text is hidden only if no newer progress report
                    // has replaced it in the meantime.
                    await Task.Delay(4000);

                    if (foldersControl.GridCacheProgressText.Text == "Grid-Cache ist aktuell.")
                    {
                        foldersControl.GridCacheProgressText.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    foldersControl.GridCacheProgressText.Visibility = Visibility.Collapsed;
                    foldersControl.GridCacheProgressBar.Visibility = Visibility.Collapsed;
                }
            });

        }
        /// <summary>
        /// The cache service is stopped before the path changes and started again after it receives
        /// the updated settings. The settings are then saved, the settings window refreshed and a
        /// full scan requested. If the dialog is cancelled, nothing changes.
        /// </summary>
        private void OnChangeCachePathClicked()
        {
            using var folderDialog = new Forms.FolderBrowserDialog
            {
                Description = Strings.Message_ChangeCachePath_Description,
                SelectedPath = _settings.GridCachePath
            };
            if (folderDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                _persistentGridCacheService.Stop();
                _settings.GridCachePath = folderDialog.SelectedPath;
                _persistentGridCacheService.UpdateSettings(_settings);
                _persistentGridCacheService.Start();

                SaveSettings();
                _settingsWindow?.RefreshData();
                RequestFullScanAndLiveUpdate();

            }
        }

        /// <summary>
        /// Runs only after a Yes confirmation. The cache service is stopped around ClearCache and
        /// restarted, and then a full scan is requested.
        /// </summary>
        private void OnClearCacheClicked()
        {
            if (MessageBox.Show(this, Strings.Message_ClearCache_Text, Strings.Message_ClearCache_Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                _persistentGridCacheService.Stop();
                _persistentGridCacheService.ClearCache();
                _persistentGridCacheService.Start();
                _settingsWindow?.RefreshData();

                RequestFullScanAndLiveUpdate();
            }
        }

        /// <summary>
        /// Order matters: the IDs returned by CleanupDatabaseAsync are needed to delete the
        /// matching grid caches before the retention-based cleanup runs. Worked example: with
        /// DbRetentionDays = 30 the confirmation text and CleanupOldEntriesAsync both receive 30.
        /// </summary>
        private async void OnCleanupDbClicked()
        {
            int days = _settings.DbRetentionDays;
            string message = string.Format(Strings.Message_CleanupDb_Confirm_Text, days);

            if (MessageBox.Show(this, message, Strings.Message_CleanupDb_Confirm_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // First, clean up orphaned file records and get the list of deleted image IDs
                var deletedImageIds = await _databaseService.CleanupDatabaseAsync();

                // Then, delete the corresponding grid caches
                _persistentGridCacheService.DeleteCacheForImageIds(deletedImageIds);

                // Finally, clean up old configuration entries
                int oldEntriesDeleted = await _databaseService.CleanupOldEntriesAsync(days);
                // The result dialog reports the deleted image count and the number of old entries
                // removed by the retention step.
                MessageBox.Show(this, string.Format(Strings.Message_CleanupDb_Result, deletedImageIds.Count, deletedImageIds.Count, oldEntriesDeleted)
, "Bereinigung abgeschlossen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Tick stops the timer first, so one burst of IncludeSubfolders toggles produces exactly
        /// one scan request.
        /// </summary>
        private void InitializeFolderScanDebouncer()
        {
            _folderScanDebounceTimer = new DispatcherTimer();
            _folderScanDebounceTimer.Tick += (s, e) =>
            {
                _folderScanDebounceTimer?.Stop();
                // The returned task is not awaited, so the timer tick finishes at once and the
                // scan runs on its own.
                RequestFullScanAndLiveUpdate();
            };
        }

        /// <summary>
        /// Startet einen vollständigen, asynchronen Scan aller Ordner und erzwingt
        /// eine Live-Aktualisierung der Diashow und der GUI nach Abschluss.
        /// Diese Methode ist die zentrale Stelle für alle <b>manuellen</b>
        /// und <b>automatischen</b> "Neu-Scan"-Anforderungen.
        /// </summary>
        public async Task RequestFullScanAndLiveUpdate(bool forceRescan = false)
        {
            // The lock guards only the flag, because awaits are not allowed inside a lock. The
            // cancel-and-wait phase runs outside it while the flag keeps other callers out.
            lock (_scanLock)
            {
                if (_isScanRestarting) return;
                _isScanRestarting = true;
            }

            try
            {
                // The previous scan is cancelled and awaited, so two scans never feed progress and
                // batches into the UI at the same time. Only cancellation is swallowed; other
                // exceptions leave through the finally block and reset the flag.
                if (_scanCts != null)
                {
                    _scanCts.Cancel();
                    if (_scanTask != null && !_scanTask.IsCompleted)
                    {
                        try { await _scanTask; } catch (OperationCanceledException) { }
                    }
                }

                // Each scan gets its own token, so cancelling the next scan does not affect a
                // source that has already finished.
                _scanCts = new CancellationTokenSource();
                var token = _scanCts.Token;

                // Clears both the window's list and the player's playlist on the UI thread, so IDs
                // from the old folder set are not played while the new scan is running.
                await this.Dispatcher.InvokeAsync(async () =>
                {
                    _playlist.Clear();
                    await _player.ReplacePlaylistAsync(new List<long>());
                });

                // The scan runs on the thread pool. Every UI update inside it therefore goes
                // through the dispatcher.
                _scanTask = Task.Run(async () => await UpdateAndApplyFiltersForScan(token, forceRescan), token);
            }
            finally
            {
                lock (_scanLock)
                {
                    _isScanRestarting = false;
                }
            }
            await _scanTask; // erst nach dem Freigeben: eine neue Anforderung kann den laufenden Scan abbrechen und neu starten
        }

        /// <summary>
        /// Runs on a worker thread and reads the folder choice from GetActiveScanConfiguration.
        /// With no folders it only hides the progress panel and still requests a playlist refresh,
        /// so the list follows the empty folder set.
        /// </summary>
        private async Task UpdateAndApplyFiltersForScan(CancellationToken token, bool forceRescan = false)
        {
            var (relevantFolders, effectiveSettings) = GetActiveScanConfiguration();
            if (!relevantFolders.Any())
            {
                await this.Dispatcher.InvokeAsync(() =>
                {
                    if (foldersControl?.FolderScanProgressPanel != null)
                        foldersControl.FolderScanProgressPanel.Visibility = Visibility.Collapsed;
                    RequestPlaylistUpdate();
                });
                return;
            }

            // The batch callback restarts the 300 ms playlist debounce for each batch unless the
            // token was cancelled. A burst of batches therefore leads to one database query 300 ms
            // after the last batch.
            await ScanService.LoadSlidesAsync(
                effectiveSettings,
                relevantFolders.ToList(), // Kopie: die Ordnerliste kann sich während des Scans ändern
                effectiveSettings.IncludeSubfolders,
                (batch) => { if (!token.IsCancellationRequested) RequestPlaylistUpdate(); },
                () =>
                {
                    // Uses the synchronous Invoke, so the scan's completion path waits until the
                    // panel is hidden and the final playlist refresh has been requested.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (foldersControl?.FolderScanProgressPanel != null)
                            foldersControl.FolderScanProgressPanel.Visibility = Visibility.Collapsed;
                        RequestPlaylistUpdate();
                    });
                },
                token,
                _persistentGridCacheService,
                (report) => {
                    // InvokeAsync queues the progress update without blocking the scanning thread.
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        if (foldersControl?.FolderScanProgressPanel == null) return;

                        foldersControl.FolderScanProgressPanel.Visibility = Visibility.Visible;
                        foldersControl.FolderScanProgressBar.IsIndeterminate = false;

                        // A file-system report with TotalFiles == -1 has no known total, so the
                        // bar switches to indeterminate and only the found count is shown. Worked
                        // example for the percentage branch: 37 of 148 files gives 25 %.
                        if (report.Type == ScanType.FromFileSystem && report.TotalFiles == -1)
                        {
                            foldersControl.FolderScanProgressBar.IsIndeterminate = true;
                            foldersControl.FolderScanCountText.Text = $"Prüfe Dateien... ({report.ProcessedFiles} gefunden)";
                        }
                        else if (report.TotalFiles > 0)
                        {
                            double percentage = ((double)report.ProcessedFiles / report.TotalFiles) * 100;
                            foldersControl.FolderScanProgressBar.Value = percentage;
                            foldersControl.FolderScanCountText.Text = string.Format(Strings.Status_Scan_Validating, report.ProcessedFiles, report.TotalFiles, percentage);
                        }
                        else
                        {
                            foldersControl.FolderScanProgressBar.Value = 0;
                            foldersControl.FolderScanCountText.Text = $"0 / 0 (0%)";
                        }

                        // The database-versus-new counters and the warning appear only while files
                        // are read from the file system; otherwise both lines are collapsed.
                        bool isFsScan = report.Type == ScanType.FromFileSystem;
                        foldersControl.ScanWarningText.Visibility = isFsScan ? Visibility.Visible : Visibility.Collapsed;
                        foldersControl.ScanCountersText.Visibility = isFsScan ? Visibility.Visible : Visibility.Collapsed;

                        if (isFsScan)
                        {
                            foldersControl.ScanCountersText.Text = string.Format(
                                 Strings.Status_Scan_ValidatedFromDb,
                                 report.AlreadyInDb,
                                 report.NewlyScanned
                             );
                        }
                    });
                },
                forceRescan
            );
        }

        /// <summary>
        /// Handles a folder addition from the 'Add Folder' button.
        /// </summary>
        private async void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            // Folders come from one of two sources: a path picked in the history combo, which
            // needs no dialog, or the result of FolderSelectorWindow when no history item is
            // selected.
            var foldersToAdd = new List<string>();
            bool isFromHistory = false;

            if (foldersControl.FolderHistoryCombo.SelectedItem is string selectedPath && !string.IsNullOrEmpty(selectedPath))
            {
                foldersToAdd.Add(selectedPath);
                isFromHistory = true;
            }
            else
            {
                var selectorWindow = new FolderSelectorWindow(_settings, _databaseService) { Owner = this };
                if (selectorWindow.ShowDialog() == true)
                {
                    if (!string.IsNullOrEmpty(selectorWindow.LastSelectedPath))
                    {
                        // The importer's last path is remembered only when the dialog reports a
                        // non-empty one.
                        _settings.LastFolderImporterPath = selectorWindow.LastSelectedPath;
                    }
                    foldersToAdd.AddRange(selectorWindow.SelectedFoldersResult);
                }
            }

            if (foldersToAdd.Any())
            {
                int addedCount = 0;
                foreach (string path in foldersToAdd)
                {
                    // The global list is always the one edited, even while a profile is active.
                    // List.Contains compares case-sensitively here, while AddToHistoryList
                    // compares case-insensitively.
                    if (!_settingsBeforeProfileOrSetLoad.Folders.Contains(path))
                    {
                        _settingsBeforeProfileOrSetLoad.Folders.Add(path);
                        addedCount++;
                    }
                    // Every path goes to the history, including paths already in the folder list.
                    // This moves them to the front of the history.
                    AddToHistoryList(path);
                }

                // Only new folders trigger the sequence: copy the global lists to _settings,
                // re-apply the settings to the UI without reading from disk, then start a scan
                // that is not awaited.
                if (addedCount > 0)
                {
                    // Nach dem Ändern der globalen Daten die Synchronisation anstoßen.
                    SyncGlobalListsToCurrentSettings();

                    // Die UI sofort aktualisieren.
                    await LoadSettingsAsync(fromDisk: false);

                    // Und jetzt einen neuen Scan anstoßen, der auf den aktuell einsehbaren Daten arbeitet.
                    RequestFullScanAndLiveUpdate();
                    UpdateStatus($"{addedCount} Ordner zur Liste hinzugefügt.");
                }
                else if (isFromHistory)
                {
                    // A history pick that was already in the list only produces a status message;
                    // no rescan runs.
                    UpdateStatus(string.Format(Strings.Status_FolderAddedFromHistory, foldersToAdd.First()));
                }

                if (isFromHistory)
                {
                    // Clearing the selection makes the next click open the selector dialog instead
                    // of adding the same history path again.
                    foldersControl.FolderHistoryCombo.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Handles folder removal from the 'Remove Selected' button.
        /// </summary>
        private async void RemoveFolder_Click(object sender, RoutedEventArgs e)
        {
            // Also guards against the list box not existing yet.
            if (foldersControl.FoldersListBox == null || foldersControl.FoldersListBox.SelectedItems.Count == 0)
            {
                UpdateStatus("Bitte zuerst einen oder mehrere Ordner auswählen.");
                return;
            }

            // The selection is copied to a list before RemoveAll, so the predicate does not read
            // the list box while the bound data changes.
            var selectedFolders = foldersControl.FoldersListBox.SelectedItems.Cast<string>().ToList();

            // Es wird immer die globale Ordnerliste geändert.
            int removedCount = _settingsBeforeProfileOrSetLoad.Folders.RemoveAll(f => selectedFolders.Contains(f));

            if (removedCount > 0)
            {
                // When the last folder is removed during playback, the slideshow is stopped first
                // and the sync, UI reload and rescan follow. The early return skips the generic
                // "removed" status, so the stop message stays visible.
                if (!_settingsBeforeProfileOrSetLoad.Folders.Any() && _player.IsRunning)
                {
                    await StopSlideshowAsync();
                    UpdateStatus(Strings.Message_AllFoldersRemovedSlideshowStopped);

                    SyncGlobalListsToCurrentSettings();
                    await LoadSettingsAsync(fromDisk: false);
                    RequestFullScanAndLiveUpdate(); // Playlist neu aufbauen, sonst spielt ein neuer Start die Bilder der entfernten Ordner
                    return;
                }

                // Nach dem Ändern der globalen Daten die Synchronisation anstoßen.
                SyncGlobalListsToCurrentSettings();

                // Die UI sofort aktualisieren.
                await LoadSettingsAsync(fromDisk: false);

                // Und jetzt einen neuen Scan anstoßen, der auf den aktuell einsehbaren Daten arbeitet.
                RequestFullScanAndLiveUpdate();
                // Removing nothing (the selection is not in the global list) changes no state and
                // shows no status.
                UpdateStatus($"{removedCount} Ordner entfernt.");
            }
        }

        /// <summary>
        /// Hilfsmethode. Fügt einen Pfad zur Verlaufsliste hinzu, falls er neu ist.
        /// </summary>
        private void AddToHistoryList(string path)
        {
            // Blank paths are ignored. A path already present in a different case is removed first
            // and reinserted at the front with the new casing.
            if (string.IsNullOrWhiteSpace(path)) return;
            var history = _settingsBeforeProfileOrSetLoad.FolderHistory;
            history.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
            history.Insert(0, path);
            // The history keeps at most 10 entries. Worked example: 10 entries plus a new path
            // makes 11 after the insert, and Take(10) drops the oldest one at the end.
            if (history.Count > 10)
            {
                _settingsBeforeProfileOrSetLoad.FolderHistory = history.Take(10).ToList();
            }
        }

        /// <summary>
        /// Copies the global lists into new List instances, so later edits to the snapshot do not
        /// change _settings directly. While a profile or set is active, _settings keeps its own
        /// folder list.
        /// </summary>
        private void SyncGlobalListsToCurrentSettings()
        {
            // Synchronisiert die globale "Vergessens"-Liste mit der "Sichtbaren"-Liste,
            // ABER NUR, wenn weder ein Profil NOCH ein Set aktiv ist.
            if (!_settings.IsProfileActive && !_settings.IsSetActive)
            {
                _settings.Folders = new List<string>(_settingsBeforeProfileOrSetLoad.Folders);
                _settings.FolderHistory = new List<string>(_settingsBeforeProfileOrSetLoad.FolderHistory);
            }
        }

        /// <summary>
        /// Returns the list objects themselves, not copies, which is why the scan makes its own
        /// ToList copy. The settings element is always _settings.
        /// </summary>
        private (List<string> folders, AppSettings settings) GetActiveScanConfiguration()
        {
            LogService.LogTrace("GetActiveScanConfiguration called.");
            var effectiveSettings = _settings;

            // Profile folders are used only when the active mode is "Profile" and
            // _settings.Folders is non-empty. Worked example: an active profile with mode
            // "Profile" and zero folders falls back to the global list.
            bool useProfileFolders = (_settings.IsProfileActive && _settings.ProfileFolderMode == "Profile")
                                  || (_settings.IsSetActive && _settings.SetFolderMode == "Profile");

            // Wir verwenden die Profilordner, wenn der Modus aktiv ist UND die Profilliste nicht leer ist.
            if (useProfileFolders && effectiveSettings.Folders.Any())
            {
                LogService.LogTrace($"Decision: Using PROFILE folders because ProfileFolderMode is '{_settings.ProfileFolderMode}' and profile contains {effectiveSettings.Folders.Count} folders.");
                return (effectiveSettings.Folders, effectiveSettings);
            }

            // Wenn der Modus "Profile" aktiv war, aber die Liste leer ist, loggen wir den Fallback.
            if (useProfileFolders)
            {
                LogService.LogTrace("Decision: Falling back to GLOBAL folders because ProfileFolderMode is active but the profile's folder list is empty.");
            }
            else
            {
                LogService.LogTrace("Decision: Using GLOBAL folders because Profile/Set mode is not active or ProfileFolderMode is 'Global'.");
            }

            // In allen anderen Fällen (Modus ist "Global" ODER Profilliste ist leer) verwenden wir die globale Liste.
            return (_settingsBeforeProfileOrSetLoad.Folders, effectiveSettings);
        }

        /// <summary>
        /// Initialisiert die Event-Handler für Tastatur-Shortcuts.
        /// </summary>
        private void InitializeKeyBindings()
        {
            // Preview (tunnelling) events reach the window before focused child controls, so the
            // shortcuts work regardless of which control has focus.
            this.PreviewKeyDown += HandleKeyDown;
            this.PreviewMouseWheel += HandlePreviewMouseWheel;
        }

        /// <summary>
        /// Hilfsmethode, um das Mausrad-Ereignis zu verarbeiten,
        /// nachdem bestätigt wurde, dass die Funktion aktiv ist und eine Diashow läuft.
        /// </summary>
        public void HandlePreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Nur reagieren, wenn die Funktion in den Einstellungen aktiviert ist UND die Diashow läuft.
            if (!_player.IsRunning || !_settings.IsMouseWheelNavigationEnabled)
            {
                // Without a running player, or with the option off, the event is left unhandled so
                // normal scrolling in child controls still works.
                return;
            }

            // A negative Delta is the wheel turned toward the user. One notch of either sign moves
            // exactly one slide.
            if (e.Delta < 0) // Mausrad nach unten
            {
                _player.Next();
            }
            else // Mausrad nach oben
            {
                _player.Previous();
            }

            // The view refresh updates the background and overlays for the new slide, and Handled
            // stops scroll viewers from also scrolling.
            RefreshCurrentView();
            e.Handled = true;
        }

        /// <summary>
        /// Hilfsmethode, um Tastatureingaben zu verarbeiten.
        /// </summary>
        public void HandleKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Die globalen Tastatur-Shortcuts des Hauptfensters werden komplett ignoriert,
            // wenn der Benutzer gerade Text in eine Eingabebox schreibt.
            if (IsTextInputFocused())
            {
                // Returning early lets keys such as Space, Backspace or digits reach text boxes
                // unchanged.
                return;
            }

            // Alt is read from Keyboard.Modifiers, because the event's Key is Key.System when Alt
            // is held.
            bool isAltPressed = System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Alt);

            // Bei gedrückter Alt-Taste liefert WPF die eigentliche Taste in SystemKey.
            var key = e.Key == System.Windows.Input.Key.System ? e.SystemKey : e.Key;

            // Entwicklermodus (Ctrl + Alt + E)
            if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control) && isAltPressed)
            {
                // Both Key and SystemKey are checked, because the letter may arrive in either
                // property depending on how the modifiers were pressed.
                if (e.Key == System.Windows.Input.Key.E || e.SystemKey == System.Windows.Input.Key.E)
                {
                    OpenDeveloperModeWindow();
                    e.Handled = true;
                    return;
                }
            }

            // Alt + M schaltet die Mausrad-Navigation um
            if (isAltPressed && (e.Key == System.Windows.Input.Key.M || e.SystemKey == System.Windows.Input.Key.M))
            {
                // Toggling the checkbox goes through the control, and SaveSettings writes the new
                // state into _settings before the status reads it. The event is marked handled
                // even when the checkbox is missing.
                if (generalSettingsControl.EnableMouseWheelCheck != null)
                {
                    generalSettingsControl.EnableMouseWheelCheck.IsChecked = !generalSettingsControl.EnableMouseWheelCheck.IsChecked;
                    this.SaveSettings();
                    UpdateStatus("Mausrad-Navigation: " + (_settings.IsMouseWheelNavigationEnabled ? "An" : "Aus"));
                }
                e.Handled = true;
                return;
            }

            // Switches on the resolved key, so Alt combinations such as Alt+Plus arrive here with
            // the real key. Space and the arrow keys act on the player without a separate view
            // refresh.
            switch (key)
            {
                case System.Windows.Input.Key.Space:
                    _player.TogglePlayPause();
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.Right:
                    _player.Next();
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.Left:
                    _player.Previous();
                    e.Handled = true;
                    break;

                // Plain Backspace moves to the next transition in the combo, Alt+Backspace to the
                // previous one; both wrap around.
                case System.Windows.Input.Key.Back:
                    // Alt + Rücktaste wechselt zum vorherigen Übergang
                    CycleTransition(isAltPressed ? -1 : 1);
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.Escape:
                    // Escape is consumed only when a visible fullscreen window was closed;
                    // otherwise it passes on to other handlers.
                    if (_fullscreenWindow != null && _fullscreenWindow.IsVisible)
                    {
                        _fullscreenWindow.Close();
                        e.Handled = true;
                    }
                    break;

                // Plus adds one second to the image duration, or with Alt to the transition
                // duration; minus does the opposite.
                case System.Windows.Input.Key.Add:
                case System.Windows.Input.Key.OemPlus:
                    if (isAltPressed) AdjustTransitionDuration(1);
                    else AdjustImageDuration(1);
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.Subtract:
                case System.Windows.Input.Key.OemMinus:
                    if (isAltPressed) AdjustTransitionDuration(-1);
                    else AdjustImageDuration(-1);
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.G:
                    {
                        // G switches Grid or Split to Single and every other mode to Grid, so
                        // repeated presses alternate between Single and Grid.
                        if (transitionsControl.DisplayModeGridRadio.IsChecked == true || transitionsControl.DisplayModeSplitRadio.IsChecked == true)
                        {
                            transitionsControl.DisplayModeSingleRadio.IsChecked = true;
                        }
                        else
                        {
                            transitionsControl.DisplayModeGridRadio.IsChecked = true;
                        }
                        UpdateStatus("Anzeigemodus: " + _settings.DisplayMode);
                        e.Handled = true;
                        break;
                    }

                case System.Windows.Input.Key.P:
                    // Wechselt zum nächsten Benutzerprofil
                    _profileUiManager.CycleUserProfiles();
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.S:
                    // Wechselt zum nächsten Systemprofil
                    _profileUiManager.CycleSystemProfiles();
                    e.Handled = true;
                    break;

                // Key enum values D1 to D9 are consecutive, so subtracting D1 gives a zero-based
                // index. Worked example: D3 - D1 = 2 loads the third user profile.
                case System.Windows.Input.Key.D1:
                case System.Windows.Input.Key.D2:
                case System.Windows.Input.Key.D3:
                case System.Windows.Input.Key.D4:
                case System.Windows.Input.Key.D5:
                case System.Windows.Input.Key.D6:
                case System.Windows.Input.Key.D7:
                case System.Windows.Input.Key.D8:
                case System.Windows.Input.Key.D9:
                    // Lädt das Benutzerprofil per Index (1 = Index 0, etc.)
                    _profileUiManager.LoadUserProfileByIndex(key - System.Windows.Input.Key.D1);
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.NumPad1:
                case System.Windows.Input.Key.NumPad2:
                case System.Windows.Input.Key.NumPad3:
                case System.Windows.Input.Key.NumPad4:
                case System.Windows.Input.Key.NumPad5:
                case System.Windows.Input.Key.NumPad6:
                case System.Windows.Input.Key.NumPad7:
                case System.Windows.Input.Key.NumPad8:
                case System.Windows.Input.Key.NumPad9:
                    // Lädt das Benutzerprofil per Index (Numpad1 = Index 0, etc.)
                    _profileUiManager.LoadUserProfileByIndex(key - System.Windows.Input.Key.NumPad1);
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.F1:
                    // The function keys call the click handlers directly. Those are async void, so
                    // the key handler returns before a start or stop has finished.
                    HelpButton_Click(this, new RoutedEventArgs());
                    e.Handled = true;
                    break;

                // Stoppen der Diashow
                case System.Windows.Input.Key.F8:
                    StopSlideshow_Click(this, new RoutedEventArgs());
                    e.Handled = true;
                    break;

                // Starten der Diashow
                case System.Windows.Input.Key.F9:
                    // F9 starts the preview only, F10 fullscreen only and F11 both. While the
                    // player already runs, these keys only add the missing view.
                    StartSlideshow_Click(this, new RoutedEventArgs());
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.F10:
                    ToggleFullscreen_Click(this, new RoutedEventArgs());
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.F11:
                    SyncStart_Click(this, new RoutedEventArgs());
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Prüft, ob das aktuell fokussierte Element eine Texteingabebox ist.
        /// </summary>
        private bool IsTextInputFocused()
        {
            // Holt das aktuell fokussierte Element im gesamten Hauptfenster
            var focusedElement = System.Windows.Input.FocusManager.GetFocusedElement(this);

            // Prüft, ob das Element eine TextBox oder ein TextBoxBase (Obermenge von TextBox) ist
            return focusedElement is System.Windows.Controls.TextBox
                || focusedElement is System.Windows.Controls.Primitives.TextBoxBase;
        }

        /// <summary>
        /// Hilfsmethode, um die Bilddauer anzupassen.
        /// </summary>
        private void AdjustImageDuration(double deltaSeconds)
        {
            // Holt die aktuell ausgewählte Einheit ("s", "m", oder "h") aus der ComboBox
            string unit = (transitionsControl.ImageDurationUnitCombo.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? "s";

            // The delta always means seconds and is converted into the unit of the control. Worked
            // example: with unit "m", +1 s adds 1/60 ≈ 0.0167 to the displayed value.
            double adjustedDelta = deltaSeconds;

            if (unit == "m") // Minuten
            {
                adjustedDelta /= 60.0;
            }
            else if (unit == "h") // Stunden
            {
                adjustedDelta /= 3600.0;
            }

            // Setzt den Wert des NumericUpDown-Controls (Das Control kümmert sich um Min/Max-Clamping)
            transitionsControl.ImageDurationControl.Value += adjustedDelta;

            // The status shows _settings.ImageDuration in seconds with one decimal, whatever unit
            // the control displays.
            UpdateStatus($"Bilddauer: {_settings.ImageDuration:F1}s");
        }

        /// <summary>
        /// Hilfsmethode, um die Übergangsdauer anzupassen.
        /// </summary>
        private void AdjustTransitionDuration(double deltaSeconds)
        {
            // Setzt den Wert des NumericUpDown-Controls (Das Control kümmert sich um Min/Max-Clamping)
            transitionsControl.TransitionDurationControl.Value += deltaSeconds;

            UpdateStatus($"Übergangsdauer: {_settings.TransitionDuration:F1}s");
        }

        /// <summary>
        /// Wechselt zyklisch zum nächsten bzw. vorherigen Übergang.
        /// </summary>
        private void CycleTransition(int direction)
        {
            // Returns when the combo is missing or empty, because the modulo below would divide by
            // zero for count 0.
            if (transitionsControl.TransitionCombo == null || transitionsControl.TransitionCombo.Items.Count == 0)
            {
                return;
            }

            int count = transitionsControl.TransitionCombo.Items.Count;
            // Adding count keeps the left operand non-negative for direction -1. Worked examples
            // with 5 items: index 0 going back gives (0-1+5)%5 = 4, index 4 going forward gives 0,
            // and index -1 going forward gives 0.
            int newIndex = (transitionsControl.TransitionCombo.SelectedIndex + direction + count) % count;
            transitionsControl.TransitionCombo.SelectedIndex = newIndex;

            // Only a TransitionType item is written back and saved; any other item type changes
            // the selection alone.
            if (transitionsControl.TransitionCombo.SelectedItem is TransitionType transition)
            {
                _settings.Transition = transition;
                this.SaveSettings();
                UpdateStatus($"Übergang: {transition}");
            }
        }

        /// <summary>
        /// Opens the keyword filter window.
        /// </summary>
        private async void OpenFilterWindow_Click(object sender, RoutedEventArgs e)
        {
            // Keywords are read only for the folders that would actually be scanned, so the dialog
            // lists terms from the active folder set.
            var (foldersForSlideshow, _) = GetActiveScanConfiguration();

            // Die Stichwort-Suche immer auf Basis der aktuell gültigen Ordnerliste ausführen.
            if (!foldersForSlideshow.Any())
            {
                UpdateStatus("Bitte zuerst Ordner für die Wiedergabe auswählen, um die Stichwörter zu filtern.");
                return;
            }

            UpdateStatus($"Lese relevante Stichwörter aus der Datenbank für {foldersForSlideshow.Count} Ordner...");
            var dbKeywords = await _databaseService.GetContextualKeywordsAsync(_settings, foldersForSlideshow);
            UpdateStatus(string.Format(Strings.Status_KeywordsFound, dbKeywords.Count));

            // Without folders or keywords the method stops after a status message and opens no
            // dialog.
            if (!dbKeywords.Any())
            {
                UpdateStatus(Strings.Status_NoKeywordsFound);
                return;
            }

            // The dialog starts from the current include and exclude lists, and its results
            // replace both lists on OK.
            var filterWindow = new FilterWindow(dbKeywords, _settings.IncludeKeywords, _settings.ExcludeKeywords) { Owner = this };
            bool? result = filterWindow.ShowDialog();

            if (result == true)
            {
                _settings.IncludeKeywords = filterWindow.IncludeKeywordsResult;
                _settings.ExcludeKeywords = filterWindow.ExcludeKeywordsResult;

                // UI-Listen für Stichwörter aktualisieren
                filtersControl.IncludeKeywordsList.ItemsSource = _settings.IncludeKeywords.OrderBy(k => k).ToList();
                filtersControl.ExcludeKeywordsList.ItemsSource = _settings.ExcludeKeywords.OrderBy(k => k).ToList();

                this.SaveSettings();
                // Keyword filtering works on data already in the database, so only the debounced
                // playlist query runs, not a rescan.
                RequestPlaylistUpdate(); // Nur playlist update nötig
                UpdateStatus(Strings.Status_FilterApplied);
            }
        }

        public void OpenFileTypesFilter()
        {
            // Lists every supported extension with a leading dot as the choice set for the dialog.
            var allAvailableTypes = ImageFormats.GetExtensionsWithDot(false).ToList();

            var filterWindow = new FileTypeFilterWindow(
                allAvailableTypes,
                _settings.IncludeFileTypes,
                _settings.ExcludeFileTypes)
            { Owner = this };

            bool? result = filterWindow.ShowDialog();

            if (result == true)
            {
                _settings.IncludeFileTypes = filterWindow.IncludeFileTypesResult;
                _settings.ExcludeFileTypes = filterWindow.ExcludeFileTypesResult;

                filtersControl.IncludeFileTypesList.ItemsSource = _settings.IncludeFileTypes.OrderBy(f => f).ToList();
                filtersControl.ExcludeFileTypesList.ItemsSource = _settings.ExcludeFileTypes.OrderBy(f => f).ToList();

                this.SaveSettings();
                // File-type changes request a full rescan instead of only the debounced playlist
                // refresh.
                RequestFullScanAndLiveUpdate();
                UpdateStatus(Strings.Status_FilterApplied);
            }
        }

        private void RemoveKeyword_Click(object sender, RoutedEventArgs e)
        {
            // The selections are copied before removal, so RemoveAll does not read list boxes
            // whose sources are being replaced.
            var includeToRemove = filtersControl.IncludeKeywordsList.SelectedItems.Cast<string>().ToList();
            var excludeToRemove = filtersControl.ExcludeKeywordsList.SelectedItems.Cast<string>().ToList();

            bool changed = false;
            if (includeToRemove.Any())
            {
                var currentIncludes = _settings.IncludeKeywords;
                // Removes in place from the settings list and then rebinds a sorted copy, because
                // the previous ItemsSource was a separate list.
                currentIncludes.RemoveAll(k => includeToRemove.Contains(k));
                filtersControl.IncludeKeywordsList.ItemsSource = currentIncludes.OrderBy(k => k).ToList();
                changed = true;
            }
            if (excludeToRemove.Any())
            {
                var currentExcludes = _settings.ExcludeKeywords;
                currentExcludes.RemoveAll(k => excludeToRemove.Contains(k));
                filtersControl.ExcludeKeywordsList.ItemsSource = currentExcludes.OrderBy(k => k).ToList();
                changed = true;
            }

            // Saves and refreshes only when something was removed, so clicking with empty
            // selections does nothing.
            if (changed)
            {
                this.SaveSettings();
                RequestPlaylistUpdate();
            }
        }

        public void RemoveFileType()
        {
            var includeToRemove = filtersControl.IncludeFileTypesList.SelectedItems.Cast<string>().ToList();
            var excludeToRemove = filtersControl.ExcludeFileTypesList.SelectedItems.Cast<string>().ToList();

            bool changed = false;
            if (includeToRemove.Any())
            {
                // Same pattern as keyword removal, but the change requests a full rescan, like
                // OpenFileTypesFilter.
                _settings.IncludeFileTypes.RemoveAll(f => includeToRemove.Contains(f));
                filtersControl.IncludeFileTypesList.ItemsSource = _settings.IncludeFileTypes.OrderBy(f => f).ToList();
                changed = true;
            }

            if (excludeToRemove.Any())
            {
                _settings.ExcludeFileTypes.RemoveAll(f => excludeToRemove.Contains(f));
                filtersControl.ExcludeFileTypesList.ItemsSource = _settings.ExcludeFileTypes.OrderBy(f => f).ToList();
                changed = true;
            }

            if (changed)
            {
                this.SaveSettings();
                RequestFullScanAndLiveUpdate();
            }
        }

        // Include-Dateinamensteile
        public void IncludeFileNameParts(string text, string mode)
        {
            // Einfacher Modus: Teilt die Eingabe einfach an den Kommas und fügt die Teile hinzu.
            if (string.IsNullOrWhiteSpace(text)) return;

            // Splits on commas, trims and drops empty pieces, then appends and removes exact
            // duplicates (case-sensitive). Worked example: "beach, , Sunset,beach" adds beach and
            // Sunset once each.
            var parts = text.Split(',').Select(p => p.Trim()).Where(p => !string.IsNullOrEmpty(p));
            _settings.IncludeFileNameParts.AddRange(parts);
            _settings.IncludeFileNameParts = _settings.IncludeFileNameParts.Distinct().ToList();

            // The UI shows a sorted copy, and only the debounced playlist query follows, not a
            // rescan.
            filtersControl.IncludeFileNamePartsList.ItemsSource = _settings.IncludeFileNameParts.OrderBy(p => p).ToList();
            this.SaveSettings();
            RequestPlaylistUpdate();
        }

        // Exclude-Dateinamensteile
        public void ExcludeFileNameParts(string text, string mode)
        {
            // Same parsing as IncludeFileNameParts, applied to the exclude list.
            if (string.IsNullOrWhiteSpace(text)) return;

            var parts = text.Split(',').Select(p => p.Trim()).Where(p => !string.IsNullOrEmpty(p));
            _settings.ExcludeFileNameParts.AddRange(parts);
            _settings.ExcludeFileNameParts = _settings.ExcludeFileNameParts.Distinct().ToList();

            filtersControl.ExcludeFileNamePartsList.ItemsSource = _settings.ExcludeFileNameParts.OrderBy(p => p).ToList();
            this.SaveSettings();
            RequestPlaylistUpdate();
        }

        // Entfernen von Dateinamensteilen
        public void RemoveFileNameParts()
        {
            // Selections from both lists are removed in one pass, and a single save and playlist
            // request follows if either list changed.
            var includeToRemove = filtersControl.IncludeFileNamePartsList.SelectedItems.Cast<string>().ToList();
            var excludeToRemove = filtersControl.ExcludeFileNamePartsList.SelectedItems.Cast<string>().ToList();

            bool changed = false;
            if (includeToRemove.Any())
            {
                _settings.IncludeFileNameParts.RemoveAll(p => includeToRemove.Contains(p));
                filtersControl.IncludeFileNamePartsList.ItemsSource = _settings.IncludeFileNameParts.OrderBy(p => p).ToList();
                changed = true;
            }
            if (excludeToRemove.Any())
            {
                _settings.ExcludeFileNameParts.RemoveAll(p => excludeToRemove.Contains(p));
                filtersControl.ExcludeFileNamePartsList.ItemsSource = _settings.ExcludeFileNameParts.OrderBy(p => p).ToList();
                changed = true;
            }

            if (changed)
            {
                this.SaveSettings();
                RequestPlaylistUpdate();
            }
        }

        /// <summary>
        /// Populates the monitor list from the connected screens.
        /// </summary>
        private void PopulateMonitors()
        {
            try
            {
                // Returns when the combo does not exist yet. Any exception in the method is
                // swallowed by the outer catch.
                if (monitorCombo == null) return;

                var friendly = new Dictionary<string, string>();
                // If SetupAPI lookup fails, the empty map makes every screen fall back to the
                // EnumDisplayDevices name.
                try { friendly = GetMonitorFriendlyNames(); } catch { }

                // Sorting by device name is textual, so "\\.\DISPLAY10" comes before
                // "\\.\DISPLAY2".
                var screens = System.Windows.Forms.Screen.AllScreens
                    .OrderBy(s => s.DeviceName)
                    .ToList();

                // Cleared before filling, so calling the method again rebuilds the list instead of
                // appending to it.
                monitorCombo.Items.Clear();

                foreach (var sc in screens)
                {
                    if (sc == null) continue;
                    var device = sc.DeviceName;

                    // 1) Index ermitteln
                    int index = GetDisplayIndexFromDeviceName(device);

                    // 2) Name: EDID-Name bevorzugen, sonst gerätespezifischen DeviceString, NICHTS generisches
                    string name;
                    // Name order: SetupAPI friendly name, then the EnumDisplayDevices
                    // DeviceString, then the device name itself. Worked example: "Generic PnP
                    // Monitor" becomes "PnP Monitor" after the replace, shown as "2: PnP Monitor
                    // 2560x1440 [Primär]".
                    if (friendly.TryGetValue(device, out string edid) && !string.IsNullOrWhiteSpace(edid)) name = edid;
                    else name = TryGetMonitorDeviceStringForScreen(sc);

                    // Generic-Namen aus dem Anzeigen entfernen
                    if (name.Contains("Generic")) name = name.Replace("Generic ", "").Trim();

                    // letzte Rettung
                    if (string.IsNullOrWhiteSpace(name)) name = device;

                    // 3) Anzeige
                    string display = $"{index}: {name} {sc.Bounds.Width}x{sc.Bounds.Height}" + (sc.Primary ? " [Primär]" : "");

                    // The Tag holds the device name that SaveSettings stores as
                    // PreferredMonitorDeviceName and that the preselection below matches against.
                    var item = new ComboBoxItem
                    {
                        Content = display,
                        Tag = device // MONITOR-KEY ist der physische Gerätename (\\.\DISPLAYn)
                    };

                    monitorCombo.Items.Add(item);
                }

                // Vorauswahl
                string pref = _settings?.PreferredMonitorDeviceName ?? string.Empty;
                var items = monitorCombo.Items.OfType<ComboBoxItem>().ToList();

                // The saved monitor is matched case-insensitively. If it is gone, the primary
                // screen is chosen, then the first item; an empty list leaves no selection.
                var matchByTag = items.FirstOrDefault(i => string.Equals((i.Tag as string), pref, StringComparison.OrdinalIgnoreCase));
                if (matchByTag != null)
                {
                    // Setting SelectedItem fires SelectionChanged, which calls SaveSettings.
                    // During MainWindow_Loaded that call returns early because _isLoadingSettings
                    // is still true from the constructor.
                    monitorCombo.SelectedItem = matchByTag;
                }
                else
                {
                    var primaryItem = items.FirstOrDefault(i => (i.Tag as string) == Forms.Screen.PrimaryScreen?.DeviceName);
                    monitorCombo.SelectedItem = primaryItem ?? items.FirstOrDefault();
                }

            }
            catch
            {
                // silently ignore; dialog is optional
            }
        }

        /// <summary>
        /// Extracts the Display Index (1-based) from the trailing digits of a device name like "\\.\DISPLAY3".
        /// Falls back to 1 if the suffix is missing/unparsable.
        /// </summary>
        private static int GetDisplayIndexFromDeviceName(string deviceName)
        {
            // Ziffern am Ende des Gerätenamens
            string suffix = new string((deviceName ?? "").Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            // Takes the trailing digits of the name. Worked example: "\\.\DISPLAY12" gives "12"
            // and returns 12. A null name or a name without trailing digits gives "", fails
            // TryParse and returns 1.
            if (int.TryParse(suffix, out int num)) return num; // n ist bereits 1-basiert
            return 1; // Fallback
        }

        /// <summary>
        /// Sequential Unicode layout matching the Win32 DISPLAY_DEVICE structure, with fixed
        /// character buffers of 32 and 128. cb must be set to the marshalled size before each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString; // Monitorname, z. B. "Generic PnP Monitor"
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;     // PnPID, z. B. "MONITOR\DEL40FF\..."
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;    // Registry-Key zum Monitor
        }

        /// <summary>
        /// Gerät-spezifischen Monitor-Namen holen (nicht generisch), sonst leerer String.
        /// </summary>
        private static string TryGetMonitorDeviceStringForScreen(System.Windows.Forms.Screen screen)
        {
            // Returns an empty string for a null screen, and the caller then falls back to the
            // device name.
            if (screen == null) return string.Empty;

            // 1) Einheitlich über EnumDisplayDevices(deviceName, idx)
            try
            {
                uint idx = 0;
                // Walks the monitors attached to the screen's adapter until the call fails and
                // returns the first non-blank DeviceString. Exceptions jump to the fallback.
                while (true)
                {
                    var dd = new DISPLAY_DEVICE { cb = Marshal.SizeOf<DISPLAY_DEVICE>() };
                    if (!EnumDisplayDevices(screen.DeviceName, idx, ref dd, 0))
                        break;

                    if (!string.IsNullOrWhiteSpace(dd.DeviceString))
                        return dd.DeviceString;

                    idx++;
                }
            }
            catch { /* ignore and try fallback */ }

            // 2) Fallback: EnumDisplayDevices(null, monitorIndex)
            try
            {
                var dd = new DISPLAY_DEVICE { cb = Marshal.SizeOf<DISPLAY_DEVICE>() };
                // Windows-Monitorindex ist 0-basiert; wir holen ihn aus dem DeviceName
                int monitorIndex = Math.Max(0, GetDisplayIndexFromDeviceName(screen.DeviceName) - 1);
                if (EnumDisplayDevices(null, (uint)monitorIndex, ref dd, 0))
                    return dd.DeviceString ?? string.Empty;
            }
            catch { /* ignore */ }

            // Reached when both lookups fail or throw.
            return string.Empty;
        }

        /// <summary>
        /// Holt EDID-Produktnamen per SetupAPI und ordnet sie GDI-GerätenNamen zu.
        /// Zuordnung über HardwareID (PnPID) ↔ EnumDisplayDevices(...).DeviceID.
        /// </summary>
        private static Dictionary<string, string> GetMonitorFriendlyNames()
        {
            // Maps GDI device names to friendly names. When several SetupAPI entries resolve to
            // the same GDI name, the later one overwrites the earlier.
            var map = new Dictionary<string, string>();

            Guid monitorGuid = NativeMethods.GUID_DEVCLASS_MONITOR;
            IntPtr devInfo = NativeMethods.SetupDiGetClassDevs(ref monitorGuid, null, IntPtr.Zero, NativeMethods.DIGCF_PRESENT);
            // An invalid handle means the device list could not be created, and an empty map is
            // returned.
            if (devInfo == NativeMethods.INVALID_HANDLE_VALUE)
                return map;

            try
            {
                uint i = 0;
                while (true)
                {
                    NativeMethods.SP_DEVINFO_DATA devData = new NativeMethods.SP_DEVINFO_DATA();
                    devData.cbSize = (uint)Marshal.SizeOf(devData);
                    // SetupDiEnumDeviceInfo returns false once the index passes the last device,
                    // which ends the loop.
                    if (!NativeMethods.SetupDiEnumDeviceInfo(devInfo, i, ref devData))
                        break;

                    // HardwareID (PnPID) holen, z. B. "MONITOR\DEL40FF\..."
                    string hardwareId = GetDeviceRegistryProperty(devInfo, devData, NativeMethods.SPDRP_HARDWAREID);

                    // EDID-Produktname holen
                    string friendlyName = GetDeviceRegistryProperty(devInfo, devData, NativeMethods.SPDRP_FRIENDLYNAME);

                    // Verbinde GDI-DeviceName anhand des PnPIDs
                    string gdiName = GetGdiDeviceName(hardwareId);
                    // Entries without a GDI match or without a friendly name are skipped.
                    if (!string.IsNullOrEmpty(gdiName) && !string.IsNullOrEmpty(friendlyName))
                    {
                        map[gdiName] = friendlyName;
                    }

                    i++;
                }
            }
            finally
            {
                // The device list is destroyed in finally, so it is released even when a lookup
                // throws.
                NativeMethods.SetupDiDestroyDeviceInfoList(devInfo);
            }

            return map;
        }

        /// <summary>
        /// Hilfsmethode zum Auslesen von Geräte-Registry-Eigenschaften via SetupAPI.
        /// </summary>
        private static string GetDeviceRegistryProperty(IntPtr devInfo, NativeMethods.SP_DEVINFO_DATA devInfoData, uint property)
        {
            // Two-call pattern: the first call with a null buffer only reports the required size,
            // and the second fills a buffer of that size.
            uint requiredSize, regType;
            NativeMethods.SetupDiGetDeviceRegistryProperty(devInfo, ref devInfoData, property, out regType, null, 0, out requiredSize);

            // A size of 0 means the property is missing, so "" is returned without a second call.
            if (requiredSize == 0) return string.Empty;

            byte[] buffer = new byte[requiredSize];
            if (NativeMethods.SetupDiGetDeviceRegistryProperty(devInfo, ref devInfoData, property, out regType, buffer, requiredSize, out requiredSize))
            {
                // The buffer is decoded as UTF-16 and only trailing NULs are trimmed. For a
                // multi-string property such as the hardware ID, the NUL separators between
                // entries stay in the result.
                return System.Text.Encoding.Unicode.GetString(buffer).TrimEnd('\0');
            }
            return string.Empty;
        }

        /// <summary>
        /// Ordnet einen SetupAPI-PnPID dem GDI-Gerätenamen zu.
        /// Wir gehen von der GDI-Seite aus und vergleichen den PnP-Anteil der DeviceID.
        /// </summary>
        private static string GetGdiDeviceName(string hardwareId)
        {
            // Each screen's first attached monitor (index 0) is compared. The second
            // backslash-separated part of its DeviceID must occur in the hardware ID. Worked
            // example: "MONITOR\XYZ0001\..." compares against "XYZ0001".
            foreach (var screen in Forms.Screen.AllScreens)
            {
                var dd = new DISPLAY_DEVICE { cb = Marshal.SizeOf<DISPLAY_DEVICE>() };
                if (EnumDisplayDevices(screen.DeviceName, 0, ref dd, 0))
                {
                    // Der PnP-Teil ist der zweite Block der DeviceID.
                    if (hardwareId.Contains(dd.DeviceID.Split('\\')[1]))
                        return screen.DeviceName;
                }
            }
            // null means no screen matched, and GetMonitorFriendlyNames then skips the entry.
            return null;
        }

        /// <summary>
        /// Native Methods for SetupAPI.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// DIGCF_PRESENT limits the device list to devices currently present. The two SPDRP
            /// values select which registry property SetupDiGetDeviceRegistryProperty reads.
            /// </summary>
            public const int DIGCF_PRESENT = 0x00000002;
            public const int SPDRP_HARDWAREID = 0x00000001;
            public const int SPDRP_FRIENDLYNAME = 0x0000000C;

            [DllImport("setupapi.dll", SetLastError = true)]
            public static extern IntPtr SetupDiGetClassDevs(
                ref Guid ClassGuid,
                [MarshalAs(UnmanagedType.LPTStr)] string Enumerator,
                IntPtr hwndParent,
                uint Flags);

            [DllImport("setupapi.dll", SetLastError = true)]
            public static extern bool SetupDiEnumDeviceInfo(
                IntPtr DeviceInfoSet,
                uint MemberIndex,
                ref SP_DEVINFO_DATA DeviceInfoData);

            [DllImport("setupapi.dll", SetLastError = true)]
            public static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

            [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern bool SetupDiGetDeviceRegistryProperty(
                IntPtr deviceInfoSet,
                ref SP_DEVINFO_DATA deviceInfoData,
                uint property,
                out uint propertyRegDataType,
                byte[] propertyBuffer,
                uint propertyBufferSize,
                out uint requiredSize);

            /// <summary>
            /// cbSize must be set to the marshalled size before SetupDiEnumDeviceInfo fills the
            /// structure.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct SP_DEVINFO_DATA
            {
                public uint cbSize;
                public Guid ClassGuid;
                public uint DevInst;
                public IntPtr Reserved;
            }

            /// <summary>
            /// SetupDiGetClassDevs returns this value (-1) instead of a list handle when it fails.
            /// </summary>
            public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
            public static Guid GUID_DEVCLASS_MONITOR = new Guid("{4d36e96e-e325-11ce-bfc1-08002be10318}");
        }

        /// <summary>
        /// Starts the slideshow and subsequently opens it in the window(s).
        /// </summary>
        private async void StartSlideshow_Click(object sender, RoutedEventArgs e)
        {
            // Preview only. All three start handlers share StartSlideshowInternalAsync and differ
            // only in the two view flags.
            await StartSlideshowInternalAsync(startFullscreen: false, startPreview: true);
        }

        /// <summary>
        /// Starts the fullscreen slideshow and opens it on the selected monitor screen.
        /// </summary>
        private async void ToggleFullscreen_Click(object sender, RoutedEventArgs e)
        {
            // Fullscreen only, on the monitor stored in the settings.
            await StartSlideshowInternalAsync(startFullscreen: true, startPreview: false);


        }

        /// <summary>
        /// Starts the synchronous fullscreen and dynamic preview viewing on the screen(s).
        /// </summary>
        private async void SyncStart_Click(object sender, RoutedEventArgs e)
        {
            // Starts both views at once. If the player already runs, it only adds the missing
            // view.
            await StartSlideshowInternalAsync(startFullscreen: true, startPreview: true);
        }

        /// <summary>
        /// Stops the slideshow / diashow.
        /// </summary>
        private async void StopSlideshow_Click(object sender, RoutedEventArgs e)
        {
            // Async void, so exceptions from StopSlideshowAsync are not observed by the caller.
            await StopSlideshowAsync();
        }

        /// <summary>
        /// Stops the slideshow, shuts down the image pipeline, resets the playback state, and updates the UI.
        /// </summary>
        public async Task StopSlideshowAsync()
        {
            LogService.LogTrace("Slideshow stop requested.");

            // 1. Signalize all background processes to stop. This is the crucial first step.
            _pipelineService.Stop();
            _player.Stop();

            // 2. Wait for the player service to fully terminate (with default grace period from PlayerService).
            if (_playbackTask != null)
            {
                try
                {
                    // StartSlideshowInternalAsync awaits the same task. Once it completes, that
                    // method also resets the view flags.
                    await _playbackTask;
                }
                catch (OperationCanceledException) { /* Expected */ }
                catch (Exception ex)
                {
                    // Other exceptions are only logged, so stopping always goes on to reset flags,
                    // close windows and update the buttons.
                    LogService.WriteTextMessage("Fehler beim Warten auf das Ende des Playback-Tasks: " + ex.Message);
                }
                _playbackTask = null;
            }

            // 3. Update state flags
            _isPreviewActive = false;
            _isFullscreenActive = false;

            // 4. Close fullscreen window (if open)
            if (_fullscreenWindow is not null)
            {
                // The Closed handler is detached before closing. Otherwise
                // FullscreenWindow_Closed_Handler would run and could call StopSlideshowAsync
                // again during this stop.
                _fullscreenWindow.Closed -= FullscreenWindow_Closed_Handler;
                _fullscreenWindow.Close();
                _fullscreenWindow = null;
            }

            // 5. Update UI button states
            UpdatePlaybackButtonStates();
            LogService.LogTrace("Slideshow successfully stopped.");
        }

        /// <summary>
        /// Awaits the whole playback task, so the calling click handler stays suspended until the
        /// slideshow ends. The view flags and buttons are reset only after that.
        /// </summary>
        public async Task StartSlideshowInternalAsync(bool startFullscreen, bool startPreview)
        {
            LogService.LogTrace($"Slideshow start requested. Fullscreen: {startFullscreen}, Preview: {startPreview}.");

            // 1. View-Wechsel (wenn Player läuft): Prüfen, ob Fullscreen-Mode aktualisiert werden muss
            if (_player.IsRunning)
            {
                // While running, only views are added: the preview flag is set and a fullscreen
                // window is opened if missing. Nothing is restarted, and passing false never turns
                // a view off.
                LogService.LogTrace("Player is already running. Adjusting view modes only.");

                // Preview-Status aktualisieren, falls er sich geändert hat
                if (startPreview && !_isPreviewActive) _isPreviewActive = true;

                // Wenn der Fullscreen-Modus neu gestartet wurde
                if (startFullscreen && !_isFullscreenActive)
                {
                    StartFullscreenWindow();
                }

                UpdatePlaybackButtonStates();
                return;
            }

            // --- Phase 2: Frischer Start der Diashow (Player ist gestoppt) ---

            if (!_playlist.Any() && !_settings.IsSetActive)
            {
                // Ad-hoc-Diashow ist leer: Hinweis "Bitte Ordner hinzufügen"
                if (!GetActiveScanConfiguration().folders.Any())
                {
                    UpdateStatus(Strings.Status_AddFoldersFirst);
                    MessageBox.Show(this, Strings.Message_NoFoldersForPlayback, Strings.Title_NoImagesFound, MessageBoxButton.OK, MessageBoxImage.Information);
                }

                LogService.LogTrace("Start aborted: Playlist is empty.");
                return;
            }

            if (_playlistUpdateTask != null && !_playlistUpdateTask.IsCompleted)
            {
                // A pending debounced refresh is awaited so the player does not start with the
                // list that is about to be replaced.
                LogService.LogTrace("Waiting for playlist update task to complete...");
                UpdateStatus("Playlist wird aktualisiert, Moment bitte...");
                await _playlistUpdateTask;
                LogService.LogTrace("Playlist update task completed.");
            }

            List<long> playlist;

            if (_settings.IsSetActive)
            {
                // In set mode each profile gets its own ID list. Profiles whose stored settings
                // are null are skipped.
                var activeSet = GetCurrentSet();
                if (activeSet == null || !activeSet.ProfileNames.Any())
                {
                    UpdateStatus(Strings.Status_NoSetSelected);
                    LogService.LogTrace("Start aborted: Active set is null or empty.");
                    return;
                }

                var playlists = new Dictionary<string, List<long>>();

                // Hier werden die Ordner aus dem Set verwendet, nicht die der Ad-hoc-Playlist
                foreach (var profileName in activeSet.ProfileNames)
                {
                    var profile = _profileService.LoadProfile(profileName).Settings;
                    if (profile == null) continue;

                    // Profile folders are used only in "Profile" mode and only when that profile
                    // has folders; otherwise the global list applies to the profile's filters.
                    var foldersToUse = (_settings.SetFolderMode == "Profile" && profile.Folders.Any())
                        ? profile.Folders
                        : _settingsBeforeProfileOrSetLoad.Folders;

                    if (foldersToUse.Any())
                    {
                        var (ids, _) = await _databaseService.GetFilteredSlideIdsAsync(profile, foldersToUse, profile.IncludeSubfolders);
                        playlists[profileName] = ids;
                    }
                    else
                    {
                        playlists[profileName] = new List<long>();
                    }
                }

                // The player receives all per-profile lists, while the pipeline starts with the
                // list of the first dictionary entry.
                _player.SetProfileSetPlaylists(activeSet, playlists);
                playlist = playlists.FirstOrDefault().Value ?? new List<long>();
            }
            else
            {
                // A copy is used because a scan restart clears _playlist in place, which would
                // otherwise empty the list the player and pipeline were given.
                playlist = new List<long>(_playlist);
                _player.SetSlideIds(playlist);
            }

            LogService.LogTrace($"Starting pipeline with {playlist.Count} images.");
            // The preview size comes from PreviewStage (truncated to int), and fullscreen-only
            // starts assume 1920x1080 until the window has its real size.
            int viewportWidth = (int)(startPreview ? PreviewStage.ActualWidth : 1920);
            int viewportHeight = (int)(startPreview ? PreviewStage.ActualHeight : 1080);
            _pipelineService.Start(playlist, 0, viewportWidth, viewportHeight);
            // Runs before the view flags below are set and sizes the batch from the flags as they
            // are now. StartFullscreenWindow runs it again once fullscreen is active.
            UpdatePipelineConfiguration();

            if (startPreview) _isPreviewActive = true;
            if (startFullscreen) StartFullscreenWindow();
            UpdatePlaybackButtonStates();

            // With an active profile the stored profile is loaded again and used, falling back to
            // _settings when that load yields null.
            var effectiveSettings = !_settings.IsProfileActive ? _settings : (_profileService.LoadProfile(_settings.ProfileName).Settings ?? _settings);
            LogService.LogTrace("Starting PlayerService task.");

            // Effektive Viewport-Dimensionen für den PlayerService
            double effectiveViewportWidth = _isPreviewActive
                ? PreviewStage.ActualWidth
                : _fullscreenWindow?.ActualWidth ?? 1920;
            double effectiveViewportHeight = _isPreviewActive
                ? PreviewStage.ActualHeight
                : _fullscreenWindow?.ActualHeight ?? 1080;

            // The global folder list is passed along with the profile settings, so the player has
            // both folder sources.
            _playbackTask = _player.StartAsync(
                effectiveSettings,
                 _profileService,
                 _databaseService,
                 _pipelineService,
                 _settingsBeforeProfileOrSetLoad.Folders,
                 _effectGroupService,
                 effectiveViewportWidth,
                 effectiveViewportHeight
             );

            try
            {
                // Cancellation is the normal end of a stop. Any other exception escapes to the
                // async void caller.
                await _playbackTask;
            }
            catch (OperationCanceledException) { /* Expected when stopping */ }

            LogService.LogTrace("PlayerService task finished.");

            // Reached only after playback ends, so the buttons return to the idle state even when
            // the stop came from the player itself.
            _isPreviewActive = false;
            _isFullscreenActive = false;
            UpdatePlaybackButtonStates();
        }

        /// <summary>
        /// Erstellt und zeigt das Fullscreen-Fenster auf dem ausgewählten Monitor.
        /// </summary>
        private void StartFullscreenWindow()
        {
            // Only one fullscreen window exists; a second request only brings it to the front.
            if (_fullscreenWindow != null)
            {
                _fullscreenWindow.Activate();
                return;
            }
            LogService.LogTrace("Creating and showing FullscreenWindow.");
            _fullscreenWindow = new FullscreenWindow(this, _player, _settings, _loader, _pipelineService);

            // The flag is set before UpdatePipelineConfiguration, so the batch is sized for the
            // new view state.
            _isFullscreenActive = true;
            UpdatePipelineConfiguration();

            _fullscreenWindow.Closed += FullscreenWindow_Closed_Handler;
            _fullscreenWindow.Show();
            UpdatePlaybackButtonStates();
        }

        /// <summary>
        /// Behandelt das Schließen des Fullscreen-Fensters.
        /// </summary>
        private void FullscreenWindow_Closed_Handler(object sender, EventArgs e)
        {
            // Runs only for closes that StopSlideshowAsync did not start (Escape, the user,
            // OnClosed), because StopSlideshowAsync detaches this handler first.
            LogService.LogTrace("FullscreenWindow closed.");
            _isFullscreenActive = false;
            _fullscreenWindow = null;

            // Wenn Player aktiv war, aber keine Preview mehr, dann stoppen.
            if (_player.IsRunning && !_isPreviewActive)
            {
                LogService.LogTrace("Fullscreen was the only view. Stopping slideshow.");
                // Da das Closed-Event synchron im UI-Thread ausgelöst wird, 
                // muss der Stop-Call asynchron starten, um Deadlocks zu vermeiden.
                _ = StopSlideshowAsync();
            }
            else if (_player.IsRunning)
            {
                // Wenn die Preview noch aktiv ist, muss die Pipeline-Konfiguration aktualisiert werden.
                UpdatePipelineConfiguration();
            }

            UpdatePlaybackButtonStates();
        }

        // ========================= EVENT HANDLING =========================
        /// <summary>
        /// Behandelt das OnShowNext-Event vom PlayerService, indem erforderliche Updates auf dem UI-Thread an die SlideStage delegiert werden.
        /// </summary>
        /// <param name="frame">Der anzuzeigende Frame.</param>
        /// <param name="token">CancellationToken zum Abbrechen der Operation.</param>
        private async Task Player_OnShowNext(ReadyFrame frame, System.Threading.CancellationToken token)
        {
            // Nur im Preview-Modus
            if (!_isPreviewActive) return;

            LogService.LogTrace("Received OnShowNext event for PreviewStage. Delegating to SlideStage.");

            // The completion source makes the player wait until the dispatcher has finished
            // rendering the frame. A TaskCanceledException becomes a cancelled task; any other
            // exception, including other cancellation types, is passed on as a fault.
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();

            this.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    // Die Update-Verantwortung wird an den Container übergeben
                    await PreviewStage.UpdateWithFrameAsync(frame, token);

                    LogService.LogTrace("PreviewStage update complete.");
                    tcs.TrySetResult(true);
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    tcs.TrySetCanceled();
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });

            await tcs.Task;
        }

        /// <summary>
        /// Lädt die Einstellungen und wendet sie auf die gesamte Benutzeroberfläche an.
        /// </summary>
        /// <param name="fromDisk">Wenn true, werden die Einstellungen von der Festplatte geladen. Andernfalls wird das interne Cache in _settings erneut angewendet.</param>
        public async Task LoadSettingsAsync(bool fromDisk = true)
        {
            // Both paths end in ApplyUpdatedSettings, which also clears the loading flag itself;
            // without reading from disk it re-applies _settings to the UI.
            _isLoadingSettings = true;

            if (fromDisk)
            {
                // 1. Einstellungen einmalig nur von der Festplatte laden (Basis-Snapshot)
                _settings = SettingsService.Load() ?? new AppSettings();
                _settingsBeforeProfileOrSetLoad = new AppSettings(_settings); // Dieser Snapshot ist der globale Referenzpunkt

                LogService.LogTrace("Initial settings loaded from disk.");
            }

            // 2. Die aktiven Einstellungen anwenden; ApplyUpdatedSettings übernimmt die UI-Aktualisierung.
            await ApplyUpdatedSettings(_settings, isRestoring: false);

            _isLoadingSettings = false;
        }

        public void SaveSettings()
        {
            // Ignored during loading, so controls filled from settings do not write half-loaded
            // states back.
            if (_isLoadingSettings) return;

            LogService.LogTrace("SaveSettings called.");
            // The old mode is captured before the controls write back, so a display mode change
            // can be detected below.
            string oldDisplayMode = _settings.DisplayMode;

            // Alle aktiven UI-Einstellungen in _settings (das aktive Profil) schreiben
            foreach (var settingsControl in _settingsControls)
            {
                // Every settings block writes its current UI values into _settings, the active
                // profile when one is loaded.
                settingsControl.SaveSettings(_settings);
            }

            // Zusätzliche Werte, die außerhalb der UserControls geschrieben werden
            _settings.PreferredMonitorDeviceName = (monitorCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? string.Empty;
            _settings.IsFoldersExpanded = FoldersExpander.IsExpanded;
            _settings.IsFiltersExpanded = FiltersExpander.IsExpanded;
            _settings.IsPlaybackExpanded = PlaybackExpander.IsExpanded;
            _settings.IsBackgroundExpanded = BackgroundExpander.IsExpanded;
            _settings.IsExifOverlayExpanded = OverlayExpander.IsExpanded;
            _settings.IsTransitionsAndTimesExpanded = TransitionsAndTimesExpander.IsExpanded;
            _settings.IsMenuExpanded = generalSettingsControl.MenuExpandedRadio.IsChecked == true;
            this.Topmost = _settings.AlwaysOnTop;

            // Den Snapshot (globalen Zustand) immer aktualisieren, wenn kein Profil aktiv ist.
            if (!_settings.IsProfileActive && !_settings.IsSetActive)
            {
                // The snapshot is rebuilt only in ad-hoc mode. Worked example: with a profile
                // active, changing the image duration updates _settings and the player, but the
                // file on disk keeps the global value.
                _settingsBeforeProfileOrSetLoad = new AppSettings(_settings);
                LogService.LogProfile("Global settings snapshot updated because no profile/set is active.");
            }

            // In die globale Einstellungsdatei wird nur der globale Zustand geschrieben.
            if (_settings.RememberSettings)
            {
                // Only the global snapshot is written, and only when RememberSettings is on.
                SettingsService.Save(_settingsBeforeProfileOrSetLoad);
                LogService.LogTrace("Global settings saved to disk.");
            }

            // Übergangsfilter bei geändertem Anzeigemodus aktualisieren
            if (oldDisplayMode != _settings.DisplayMode)
            {
                LogService.LogTrace($"DisplayMode changed from '{oldDisplayMode}' to '{_settings.DisplayMode}'. Updating transition filter.");

                // Only a changed display mode refilters the transition combo, since the allowed
                // transitions depend on the mode.
                transitionsControl.UpdateTransitionComboFilter();
            }

            // The new values go to the player, the profile manager and an open settings window on
            // every save.
            _player?.UpdateSettings(_settings);
            _profileUiManager.SetCurrentSettings(_settings);
            _settingsWindow?.RefreshData();

            // Anzeigenamen von Set und Profil im Set aktualisieren
            if (_settings.IsSetActive)
            {
                // A set without a name is shown as unsaved; a missing current profile in the set
                // is shown as none.
                var setName = string.IsNullOrWhiteSpace(_currentSet?.Name) ? Strings.Option_NewSetUnsaved : _currentSet.Name;
                var profileInSetName = _player.CurrentProfileNameInSet ?? Strings.Info_None;

                profilesControl.ActiveSetInfoText.Text = Strings.Info_ActiveSet + " " + setName;
                profilesControl.ActiveProfileInSetInfoText.Text = Strings.Info_ActiveProfileInSet + " " + profileInSetName;
            }
            else
            {
                profilesControl.ActiveSetInfoText.Text = Strings.Info_ActiveSet + " " + Strings.Info_None;
                profilesControl.ActiveProfileInSetInfoText.Text = Strings.Info_ActiveProfileInSet + " " + Strings.Info_None;
            }

            // Laufende Diashow im Fullscreen-Fenster aktualisieren (Hintergrund, Übergang, Overlays)
            if (_fullscreenWindow != null && _fullscreenWindow.IsVisible)
            {
                // Only a visible fullscreen window receives the new settings.
                _fullscreenWindow.ApplyUpdatedSettings(_settings);
            }

            UpdatePipelineConfiguration();

            // A running slideshow re-applies background and overlays to the current slide in both
            // views.
            if (_player?.IsRunning == true)
            {
                RefreshCurrentView();

                // Auch im FullscreenWindow die Ansicht aktualisieren
                if (_fullscreenWindow != null && _fullscreenWindow.IsVisible)
                {
                    _fullscreenWindow.RefreshCurrentView();
                }
            }
        }

        private void UpdatePipelineConfiguration()
        {
            // Computes how many images the pipeline should prepare ahead. Single and unknown modes
            // keep the default of 1.
            if (_pipelineService == null) return;

            // Einheitliche Logik fuer Grid/Split/Mosaic/Collage:
            // die Pipeline soll den aktuell sichtbaren Batch komplett aufbereitet haben,
            // bevor das Rendering versucht, die Raster zu komponieren.
            int batchSize = 1;

            // Preview size wins, then the fullscreen window's size, then 1920x1080.
            double viewportWidth = _isPreviewActive ? PreviewStage.ActualWidth : (_fullscreenWindow?.ActualWidth ?? 1920);
            double viewportHeight = _isPreviewActive ? PreviewStage.ActualHeight : (_fullscreenWindow?.ActualHeight ?? 1080);

            switch (_settings.DisplayMode)
            {
                case "Grid":
                    {
                        var parts = _settings.GridLayoutStyle.Split('x');
                        // Grid and Split parse "CxR". Worked example: "3x2" gives 6. A malformed
                        // value such as "3x" keeps batch size 1.
                        if (parts.Length == 2 && int.TryParse(parts[0], out int cols) && int.TryParse(parts[1], out int rows))
                        {
                            batchSize = cols * rows;
                        }
                        break;
                    }
                case "Split":
                    {
                        var parts = _settings.SplitLayoutStyle.Split('x');
                        if (parts.Length == 2 && int.TryParse(parts[0], out int cols) && int.TryParse(parts[1], out int rows))
                        {
                            batchSize = cols * rows;
                        }
                        break;
                    }
                case "Mosaic":
                    {
                        batchSize = _settings.DynamicLayoutImageCount;
                        break;
                    }
                case "Collage":
                    {
                        // Without a usable viewport or row height the fixed
                        // DynamicLayoutImageCount is used instead of a size-based estimate.
                        if (viewportWidth <= 0 || viewportHeight <= 0 || _settings.CollageRowHeight <= 0)
                        {
                            batchSize = _settings.DynamicLayoutImageCount;
                            break;
                        }

                        // Mindestbreite eines Bildes im Collage-Modus betraegt 1.5 * CollageRowHeight.
                        // Das ergibt fuer jedes Viewport eine Obergrenze, wie viele Bilder
                        // in der aktiven Reihenanzahl horizontal liegen koennen.
                        double minImageWidth = _settings.CollageRowHeight * 1.5;
                        if (minImageWidth <= 0)
                        {
                            batchSize = _settings.DynamicLayoutImageCount;
                            break;
                        }

                        // Worked example: viewport 1600x900 and row height 200 give a minimum
                        // width of 300, floor(1600/300) = 5 per row, ceil(900/200) = 5 rows, so 25
                        // images.
                        int maxImagesPerRow = (int)Math.Max(1, Math.Floor(viewportWidth / minImageWidth));
                        int rows = (int)Math.Max(1, Math.Ceiling(viewportHeight / _settings.CollageRowHeight));

                        batchSize = maxImagesPerRow * rows;
                        break;
                    }
            }

            // Called after every save and view change, so the preload window follows display mode
            // and viewport size.
            _pipelineService.UpdatePreloadConfiguration(_settings, batchSize, viewportWidth, viewportHeight);
        }

        /// <summary>
        /// Aktualisiert die UI mit den neuen Einstellungen.
        /// </summary>
        public async Task ApplyUpdatedSettings(AppSettings updated, bool isRestoring = false)
        {
            // A null argument is ignored and leaves the loading flag untouched.
            if (updated == null) return;

            _isLoadingSettings = true;

            // Copies into the existing _settings object instead of replacing it, so holders of
            // this instance such as ProfileUIManager and FullscreenWindow keep the same reference.
            _settings.CopyFrom(updated);

            // When restoring, all profile and set flags are cleared, so the restored global state
            // is not treated as a loaded profile.
            if (isRestoring)
            {
                _settings.IsProfileActive = false;
                _settings.IsSetActive = false;
                _settings.ProfilesEnabled = false;
                _settings.IsSetsEnabled = false;
            }

            // --- Als allererstes die UI-Kontrollen laden und die Datenquellen etablieren ---
            foreach (var settingsControl in _settingsControls)
            {
                // Controls are loaded first so that the folder lists, expanders and profile combos
                // below work on populated data sources.
                settingsControl.LoadSettings(_settings);
            }

            // The history always comes from the global snapshot. The visible folder list follows
            // the same rule as the scan (see GetFolderDisplayInfo).
            foldersControl.UpdateHistoryListData(_settingsBeforeProfileOrSetLoad.FolderHistory);
            var (folderDisplayList, folderForeground) = GetFolderDisplayInfo();
            foldersControl.UpdateFolderListData(folderDisplayList, folderForeground);

            this.Topmost = _settings.AlwaysOnTop;
            // Setting the menu radios while _isLoadingSettings is true keeps MenuState_Changed
            // from overriding the individual expander states set below.
            generalSettingsControl.MenuExpandedRadio.IsChecked = _settings.IsMenuExpanded;
            generalSettingsControl.MenuCollapsedRadio.IsChecked = !_settings.IsMenuExpanded;
            FoldersExpander.IsExpanded = _settings.IsFoldersExpanded;
            FiltersExpander.IsExpanded = _settings.IsFiltersExpanded;
            PlaybackExpander.IsExpanded = _settings.IsPlaybackExpanded;
            BackgroundExpander.IsExpanded = _settings.IsBackgroundExpanded;
            OverlayExpander.IsExpanded = _settings.IsExifOverlayExpanded;
            TransitionsAndTimesExpander.IsExpanded = _settings.IsTransitionsAndTimesExpanded;

            _player.UpdateSettings(_settings);
            _profileUiManager.SetCurrentSettings(_settings);
            _profileUiManager.UpdateProfileList(_settings.ProfileName);
            _profileUiManager.UpdateProfileSetList(null);
            _profileUiManager.UpdateAddProfileToSetCombo();

            UpdateUIMode();

            // While running outside set mode, the new filters are applied at once and awaited (hot
            // swap). In set mode the player keeps the per-profile lists it got at start.
            if (_player.IsRunning && !_settings.IsSetActive) // Im Set hält der Player die Playlists der Profile
            {
                LogService.LogTrace("ApplyUpdatedSettings: Player is running. Initiating hot-swap playlist update.");
                _playlistUpdateTask = UpdateAndApplyFilters();
                await _playlistUpdateTask;
                LogService.LogTrace("Hot-Swap: Playlist update complete.");
            }
            else if (isRestoring)
            {
                // A restore while stopped only requests the debounced refresh.
                RequestPlaylistUpdate();
            }

            _isLoadingSettings = false;
        }

        /// <summary>
        /// Aktualisiert den UI-Modus basierend auf Profil/Set-Aktivierung.
        /// </summary>
        public void UpdateUIMode()
        {
            // Reads the checkboxes, not the settings, so the controls follow the user's latest
            // click even before a save.
            bool profilesEnabled = profilesControl.EnableProfilesCheck.IsChecked == true;
            bool setsEnabled = profilesControl.EnableSetsCheck.IsChecked == true;

            // --- Logik für Profile ---
            // Alle Steuerelemente im Profile-Bereich aktivieren/deaktivieren
            profilesControl.ProfileCombo.IsEnabled = profilesEnabled;
            profilesControl.SaveProfileButton.IsEnabled = profilesEnabled;
            profilesControl.DeleteProfileButton.IsEnabled = profilesEnabled;
            profilesControl.LoadProfileButton.IsEnabled = profilesEnabled;
            profilesControl.UpdateQuickSaveButton.IsEnabled = profilesEnabled;
            profilesControl.ImportProfileButton.IsEnabled = profilesEnabled;
            profilesControl.FolderActionsCombo.IsEnabled = profilesEnabled;

            // --- Logik für Sets ---
            // Alle Steuerelemente im Sets-Bereich aktivieren/deaktivieren
            profilesControl.ProfileSetCombo.IsEnabled = setsEnabled;
            profilesControl.LoadSetButton.IsEnabled = setsEnabled;
            profilesControl.DeleteSetButton.IsEnabled = setsEnabled;
            profilesControl.SaveSetButton.IsEnabled = setsEnabled;
            profilesControl.ProfilesInSetList.IsEnabled = setsEnabled;
            profilesControl.RemoveFromSetButton.IsEnabled = setsEnabled;
            profilesControl.AddProfileToSetCombo.IsEnabled = setsEnabled;
            profilesControl.AddProfileToSetButton.IsEnabled = setsEnabled;
            profilesControl.UseGlobalFoldersRadio.IsEnabled = setsEnabled;
            profilesControl.UseProfileFoldersRadio.IsEnabled = setsEnabled;

            // --- Logik zum Deaktivieren der Checkboxen ---
            // Wenn ein Profil aktiv ist, ist die Sets-Checkbox deaktiviert.
            profilesControl.EnableSetsCheck.IsEnabled = !_settings.IsProfileActive;
            // Wenn ein Set aktiv ist, ist die Profil-Checkbox deaktiviert.
            profilesControl.EnableProfilesCheck.IsEnabled = !_settings.IsSetActive;
        }

        /// <summary>
        /// Erzwingt den einheitlichen Zustand für alle Expander-Controls.
        /// </summary>
        private void MenuState_Changed(object sender, RoutedEventArgs e)
        {
            // Ignored before the window is loaded and while settings are applied, so restoring
            // IsMenuExpanded does not collapse or expand every expander.
            if (this.IsLoaded && !_isLoadingSettings)
            {
                bool isExpanded = generalSettingsControl.MenuExpandedRadio.IsChecked == true;
                SetAllExpandersState(isExpanded);
                SaveSettings();
            }
        }

        /// <summary>
        /// Also covers the profile and set expanders inside the profiles control, which
        /// SaveSettings does not store.
        /// </summary>
        private void SetAllExpandersState(bool isExpanded)
        {
            // HauptMenü-Expander
            FoldersExpander.IsExpanded = isExpanded;
            FiltersExpander.IsExpanded = isExpanded;
            PlaybackExpander.IsExpanded = isExpanded;
            BackgroundExpander.IsExpanded = isExpanded;
            OverlayExpander.IsExpanded = isExpanded;
            TransitionsAndTimesExpander.IsExpanded = isExpanded;

            // Profil- und Set-Expander im Profiles-Control
            profilesControl.ProfilesExpander.IsExpanded = isExpanded;
            profilesControl.SetsExpander.IsExpanded = isExpanded;
        }

        #region EVENTS & UI LOGIC

        private void OpenSettings_Click(object sender, RoutedEventArgs e)
        {
            // Only one settings window is kept; its Closed handler clears the field so the next
            // click creates a new one.
            if (_settingsWindow != null)
            {
                _settingsWindow.Activate();
                return;
            }

            _settingsWindow = new SettingsWindow(_settings) { Owner = this };

            _settingsWindow.Closed += (s, args) => _settingsWindow = null;

            InitializeCacheDbUi(_settingsWindow);
            _settingsWindow.Show();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // A window that is still referenced but no longer visible is replaced by a new one.
            if (_helpWindow == null || !_helpWindow.IsVisible)
            {
                _helpWindow = new HelpWindow { Owner = this };
                _helpWindow.Closed += (s, args) => _helpWindow = null;
                _helpWindow.Show();
            }
            else
            {
                _helpWindow.Activate();
            }
        }

        public async void RefreshCurrentView()
        {
            // -1 means no current slide, so there is nothing to redraw.
            long currentId = _player.GetCurrentSlideId();
            if (currentId == -1) return; // Kein aktuelles Bild für eine Erneuerungsanzeige vorhanden.

            // Holt das aktuelle Slide-Element aus der Datenbank
            var currentItem = await _databaseService.GetSlideItemByIdAsync(currentId);
            if (currentItem == null) return;

            // The database lookup is awaited first, and the stage is then updated on the
            // dispatcher because it touches UI elements.
            await this.Dispatcher.InvokeAsync(async () =>
            {
                // Hintergrund der SlideStage aktualisieren
                await PreviewStage.ApplyBackground(currentItem, _settings, _loader);

                // Aktualisierung des Overlays
                PreviewStage.UpdateOverlays(currentItem,
                                            _settings,
                                            _player.PlayedCountForDisplay,
                                            _player.TotalCountForDisplay,
                                            _player.LoopCount,
                                            _player.CurrentTransition.ToString(),
                                            1);
            });
        }

        #endregion

        // =================== PROPERTIES ===================
        public PlayerService Player => _player;

        public bool IsFullscreenActive => _isFullscreenActive;

        public bool IsPreviewActive => _isPreviewActive;

        public AppSettings CurrentSettings => _settings;

        /// <summary>
        /// Never returns null, because SetCurrentSet substitutes an empty set.
        /// </summary>
        public ProfileSet GetCurrentSet()
        {
            return _currentSet;
        }

        public void SetCurrentSet(ProfileSet newSet)
        {
            _currentSet = newSet ?? new ProfileSet();
        }


        /// <summary>
        /// Zugriff auf das FoldersControl.
        /// </summary>
        public FoldersControl FoldersControl => foldersControl;

        /// <summary>
        /// Zugriff auf das ProfilesControl.
        /// </summary>
        public ProfilesControl ProfilesControl => profilesControl;

        /// <summary>
        /// Zugriff auf das FiltersControl.
        /// </summary>
        public FiltersControl FiltersControl => filtersControl;

        /// <summary>
        /// Zugriff auf das GeneralSettingsControl.
        /// </summary>
        public GeneralSettingsControl GeneralSettingsControl => generalSettingsControl;

        /// <summary>
        /// Zugriff auf das TransitionsControl.
        /// </summary>
        public TransitionsControl TransitionsControl => transitionsControl;

        /// <summary>
        /// Zugriff auf das PlaybackControl.
        /// </summary>
        public PlaybackControl PlaybackControl => playbackControl;

        /// <summary>
        /// Zugriff auf den DatabaseService.
        /// </summary>
        public DatabaseService DatabaseService => _databaseService;

        /// <summary>
        /// Zugriff auf den ImageLoader.
        /// </summary>
        public ImageLoader ImageLoaderService => _loader;

        /// <summary>
        /// Zugriff auf den PersistentGridCacheService.
        /// </summary>
        public PersistentGridCacheService PersistentGridCacheService => _persistentGridCacheService;

        /// <summary>
        /// Öffnet das Entwicklermodus-Fenster oder aktiviert es, falls bereits geöffnet.
        /// </summary>
        public void OpenDeveloperModeWindow()
        {
            // ShowDialog is modal, and the Closed handler resets the field, so a new window is
            // created on every call after the previous one closed.
            if (_developerModeWindow != null)
            {
                _developerModeWindow.Activate();
                return;
            }

            // The callback swaps in the settings object returned by the window and runs
            // SaveSettings, which writes the control values into it and pushes it to the player,
            // pipeline and profile manager.
            _developerModeWindow = new DeveloperModeWindow(_settings, updatedSettings =>
            {
                _settings = updatedSettings;
                SaveSettings();
            })
            { Owner = this };

            _developerModeWindow.Closed += (s, e) => _developerModeWindow = null;
            _developerModeWindow.ShowDialog();
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Monitors are listed while _isLoadingSettings is still true from the constructor, so
            // the SelectionChanged save is ignored.
            PopulateMonitors();
            UpdateEffectGroupsComboBox();
            await LoadSettingsAsync(fromDisk: false);
            UpdateActiveStatusInfo();

            // Player events are subscribed only after the first settings load, so status and frame
            // callbacks find populated controls.
            _player.OnShowNext += Player_OnShowNext;
            _player.OnStatus += UpdateStatus;
            _player.OnProfileInSetChanged += (profileName) =>
            {
                // Marshalled to the dispatcher, because UpdateActiveStatusInfo changes controls
                // and the event gives no thread guarantee here.
                this.Dispatcher.InvokeAsync(UpdateActiveStatusInfo);
            };

            _isLoadingSettings = false;
            UpdatePlaybackButtonStates();
            // The first full scan starts after loading, and its task is not awaited.
            RequestFullScanAndLiveUpdate();
        }

        public void StoreCurrentSettingsForRestore()
        {
            // Den gesamten aktuellen globalen Zustand als Snapshot festhalten.
            _settingsBeforeProfileOrSetLoad = new AppSettings(_settings);
            LogService.LogProfile("StoreCurrentSettingsForRestore: Aktueller globaler Zustand wurde als Sicherung gespeichert.");
        }

        /// <summary>
        /// Stellt den globalen Zustand aus der Sicherung wieder her (Wird aufgerufen, wenn ein Profil/Set deaktiviert wird).
        /// </summary>
        public async Task RestorePreviousSettings()
        {
            LogService.LogProfile("RestorePreviousSettings: Wiederherstellung des globalen Zustands angefordert.");

            // Applies with isRestoring true, which clears the profile and set flags and requests a
            // playlist refresh when the player is stopped.
            if (_settingsBeforeProfileOrSetLoad != null)
            {
                // Den globalen Settings-Zustand aus dem Snapshot wiederherstellen.
                await ApplyUpdatedSettings(_settingsBeforeProfileOrSetLoad, isRestoring: true);

                LogService.LogProfile("RestorePreviousSettings: Globaler Zustand wurde erfolgreich aus der Sicherung wiederhergestellt.");
            }
            else
            {
                LogService.LogProfile("RestorePreviousSettings FEHLER: Keine Sicherung zum Wiederherstellen vorhanden.");
            }
        }

        public AppSettings GetSettingsBeforeProfileLoad()
        {
            // Returns the live snapshot, not a copy, so changes by the caller change the global
            // state that is saved to disk.
            return _settingsBeforeProfileOrSetLoad;
        }

        /// <summary>
        /// Subscribes to 'Changed' events from all settings controls.
        /// </summary>
        private void InitializeControlEventHandlers()
        {
            // Controls that share the generic 'SaveSettings' method
            foreach (var settingsControl in _settingsControls)
            {
                // Every change event of every settings block ends in SaveSettings; during loading
                // those calls return early.
                settingsControl.SubscribeToChangeEvents(SaveSettings);
            }

            // Targeted events are routed to specific logic
            monitorCombo.SelectionChanged += (s, e) => SaveSettings();
            backgroundControl.SettingsChanged += SaveSettings;
            // The parameterless control events are adapted to the click-handler signatures with a
            // fresh RoutedEventArgs.
            foldersControl.AddFolderClicked += () => AddFolder_Click(this, new RoutedEventArgs());
            foldersControl.RemoveFolderClicked += () => RemoveFolder_Click(this, new RoutedEventArgs());
            // An explicit rescan and a RAW support change both force a full rescan rather than a
            // normal one.
            foldersControl.RescanFoldersClicked += () => RequestFullScanAndLiveUpdate(forceRescan: true);
            foldersControl.RawSupportChanged += () => RequestFullScanAndLiveUpdate(forceRescan: true);
            foldersControl.IncludeSubfoldersChanged += () =>
            {
                // Worked example: with PreIndexDebounceTimeMs = 500, two toggles 200 ms apart
                // produce one scan, 500 ms after the second toggle.
                _folderScanDebounceTimer.Stop();
                _folderScanDebounceTimer.Interval = TimeSpan.FromMilliseconds(_settings.PreIndexDebounceTimeMs);
                _folderScanDebounceTimer.Start();
            };
            profilesControl.SaveProfileClicked += _profileUiManager.SaveProfile;
            // Profile and set actions go to ProfileUIManager. Load actions are awaited inside
            // async lambdas so their exceptions surface in the lambda.
            profilesControl.LoadProfileClicked += async () => await _profileUiManager.LoadProfile();
            profilesControl.DeleteProfileClicked += _profileUiManager.DeleteProfile;
            profilesControl.UpdateQuickSaveClicked += _profileUiManager.UpdateQuickSave;
            profilesControl.ImportProfileClicked += _profileUiManager.ImportProfile;
            profilesControl.AddFoldersToProfileClicked += _profileUiManager.AddFoldersToProfile;
            profilesControl.RemoveFoldersFromProfileClicked += _profileUiManager.RemoveFoldersFromProfile;
            profilesControl.SaveSetClicked += _profileUiManager.SaveSet;
            profilesControl.LoadSetClicked += async () => await _profileUiManager.LoadSet();
            profilesControl.DeleteSetClicked += _profileUiManager.DeleteSet;
            profilesControl.AddProfileToSetClicked += _profileUiManager.AddProfileToSet;
            profilesControl.RemoveFromSetClicked += _profileUiManager.RemoveFromSet;
            profilesControl.ProfileInSetDoubleClicked += _profileUiManager.ShowProfileInSetDetails;
            profilesControl.EnableModeChanged += _profileUiManager.HandleEnableModeChange;
            profilesControl.FolderModeChanged += OnFolderModeChanged;
            filtersControl.OpenFilterWindowClicked += () => OpenFilterWindow_Click(this, new RoutedEventArgs());
            filtersControl.RemoveKeywordClicked += () => RemoveKeyword_Click(this, new RoutedEventArgs());
            filtersControl.OpenFileTypesFilterClicked += OpenFileTypesFilter;
            filtersControl.RemoveFileTypeClicked += RemoveFileType;
            filtersControl.IncludeFileNameClicked += IncludeFileNameParts;
            filtersControl.ExcludeFileNameClicked += ExcludeFileNameParts;
            filtersControl.RemoveFileNamePartClicked += RemoveFileNameParts;
            // Filter and sort changes only need a new database query, so they use the debounced
            // playlist refresh.
            filtersControl.FilterChanged += RequestPlaylistUpdate;
            playbackControl.SortOrderChanged += RequestPlaylistUpdate;
            generalSettingsControl.MoreSettingsClicked += () => OpenSettings_Click(this, new RoutedEventArgs());
            generalSettingsControl.MenuStateChanged += () => MenuState_Changed(this, new RoutedEventArgs());
            generalSettingsControl.LoadDefaultsClicked += LoadDefaultSettings_Click;
            transitionsControl.ManageEffectGroupsClicked += OnManageEffectGroupsClicked;
            transitionsControl.GridSettingsChanged += OnGridSettingsChanged;
        }

        private void OnGridSettingsChanged()
        {
            // Ignored while settings are applied; otherwise it goes through SaveSettings, which
            // also reconfigures the pipeline.
            if (_isLoadingSettings) return;

            // Einstellungen in _settings schreiben und speichern; dabei wird auch die Pipeline-Konfiguration aktualisiert.
            SaveSettings();
        }

        private void OnManageEffectGroupsClicked()
        {
            var window = new EffectGroupManagerWindow(_effectGroupService) { Owner = this };
            // The group list is rebuilt only when the manager dialog returns true, and the stored
            // group is selected again in the refreshed combo.
            if (window.ShowDialog() == true)
            {
                UpdateEffectGroupsComboBox();

                // Die (möglicherweise ungültig gewordene) Auswahl neu setzen.
                transitionsControl.SelectEffectGroup(_settings.SelectedTransitionGroup);
                this.SaveSettings();
            }
        }

        private void UpdateEffectGroupsComboBox()
        {
            List<string> groupNames = _effectGroupService.GetEffectGroupNames();

            // The "all effects" entry is inserted at index 0, ahead of the stored group names.
            groupNames.Insert(0, Strings.Option_AllEffects);

            transitionsControl.PopulateEffectGroups(groupNames);
        }

        /// <summary>
        /// Loads the default settings for the main window.
        /// </summary>
        private async void LoadDefaultSettings_Click()
        {
            // Das Default-Profil laden.
            var (defaultSettings, _) = _profileService.LoadProfile("Default");

            // If the "Default" profile cannot be loaded, nothing changes and no status is shown.
            if (defaultSettings != null)
            {
                defaultSettings.IsProfileActive = false;
                defaultSettings.IsSetActive = false;
                defaultSettings.ProfilesEnabled = false;
                defaultSettings.IsSetsEnabled = false;
                // The cache path is kept, so loading defaults does not move the grid cache.
                defaultSettings.GridCachePath = _settings.GridCachePath; // Der Cache-Ordner bleibt (wie beim Profil-Merge)
                // The snapshot is replaced before applying, so ApplyUpdatedSettings shows the
                // default folder lists and history, which it reads from the snapshot.
                _settingsBeforeProfileOrSetLoad = defaultSettings; // Ein Zurücksetzen beim Abwählen der Profile stellt die Standardwerte her

                // Wendet die geladenen Default-Einstellungen an.
                await ApplyUpdatedSettings(defaultSettings, isRestoring: true);

                // Diesen Zustand zur neuen "Sicherung" machen.
                StoreCurrentSettingsForRestore();

                // Manuell die Playlist-Aktualisierung anstoßen.
                RequestPlaylistUpdate();

                UpdateStatus("Standardeinstellungen wurden geladen.");
            }
        }

        /// <summary>
        /// Handles the FolderModeChanged event from the control.
        /// </summary>
        private void OnFolderModeChanged()
        {
            // Ignored during loading. Otherwise the mode is saved, the folder list and colour are
            // redrawn, and the playlist is re-queried.
            if (_isLoadingSettings) return;
            LogService.LogProfile("OnFolderModeChanged: Benutzer hat GOL/POL-Auswahl geändert.");

            // 1. Die neue Auswahl in _settings speichern (macht sie persistent).
            SaveSettings();

            // 2. UI-Listen und -Aussehen sofort aktualisieren.
            var (displayList, foregroundColor) = GetFolderDisplayInfo();
            foldersControl.UpdateFolderListData(displayList, foregroundColor);

            // 3. Playlist-Update anstoßen.
            RequestPlaylistUpdate();
        }

        /// <summary>
        /// Ermittelt, welche Ordnerliste und Anzeigefärbung basierend auf dem aktuellen Kontext (Profil/Global) verwendet werden soll.
        /// </summary>
        private (List<string> folders, System.Windows.Media.Brush color) GetFolderDisplayInfo()
        {
            // Standard: Liste der globalen Ordner.
            var foldersToDisplay = _settingsBeforeProfileOrSetLoad.Folders;
            // White marks the global list. Red marks profile folders, shown only when the profile
            // or set folder mode is "Profile" and the list is non-empty, the same rule
            // GetActiveScanConfiguration uses for scanning.
            var foregroundColor = Brushes.White;

            // Wenn Profil oder Set aktiv ist und Profilordner verwendet werden, die Profilordner anzeigen.
            if ((_settings.IsProfileActive && _settings.ProfileFolderMode == "Profile" && _settings.Folders.Any()) ||
                (_settings.IsSetActive && _settings.SetFolderMode == "Profile" && _settings.Folders.Any()))
            {
                foldersToDisplay = _settings.Folders;
                foregroundColor = Brushes.Red;
            }
            return (foldersToDisplay, foregroundColor);
        }

        #region DEBOUNCING

        private void InitializePlaylistDebouncer()
        {
            // 300 ms fixed debounce. The Tick lambda awaits the update, so exceptions surface in
            // the timer callback.
            _playlistDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _playlistDebounceTimer.Tick += async (s, e) => await PlaylistDebounceTimer_Tick(s, e);
        }

        private async Task PlaylistDebounceTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each burst produce one query. The task is stored so
            // StartSlideshowInternalAsync can await it.
            _playlistDebounceTimer?.Stop();

            _playlistUpdateTask = UpdateAndApplyFilters();

            await _playlistUpdateTask;
        }

        /// <summary>
        /// Requests an update of the RAM playlist with a debouncing delay.
        /// </summary>
        public void RequestPlaylistUpdate()
        {
            // Stop then Start restarts the countdown. Worked example: calls at 0, 100 and 250 ms
            // give one tick at 550 ms. Before the timer exists the null checks turn calls into
            // no-ops.
            _playlistDebounceTimer?.Stop();
            _playlistDebounceTimer?.Start();
        }

        #endregion

        #region INTERFACING

        /// <summary>
        /// Aktualisiert die RAM-Playlist.
        /// </summary>
        private async Task UpdateAndApplyFilters()
        {
            // Uses the same folder choice as the scan, so the playlist and the scanned folders
            // always agree.
            var (relevantFolders, effectiveSettings) = GetActiveScanConfiguration();

            var (newPlaylist, _) = await _databaseService.GetFilteredSlideIdsAsync(
                effectiveSettings,
                relevantFolders,
                effectiveSettings.IncludeSubfolders
            );

            // Das MainWindow hält seine eigene, einsehbare Liste.
            _playlist = newPlaylist;
            // _playlist is replaced, not edited, so a copy taken earlier by
            // StartSlideshowInternalAsync stays unchanged.
            LogService.LogProfile($"UpdateAndApplyFilters: Neue Playlist mit {newPlaylist.Count} Bildern erstellt.");

            if (_player.IsRunning)
            {
                LogService.LogProfile("UpdateAndApplyFilters: Diashow läuft. Übergebe neue Playlist an den Player (Hot-Swap).");
                // Only a running player receives the new list; a stopped player picks it up at the
                // next start.
                await _player.ReplacePlaylistAsync(newPlaylist);
            }
        }

        public void UpdateStatus(string msg)
        {
            // Every status message gets a suffix naming the active filter groups, formatted as " |
            // " plus the resource text; with no filters the suffix is empty.
            string activeFilters = GetActiveFiltersString();
            string finalMessage = msg + activeFilters;

            // Synchronous Invoke makes this usable from player and scan threads, which call it
            // through OnStatus and the folder handlers.
            Dispatcher.Invoke(() =>
            {
                // Schutz, da StatusText null sein kann, bis das MainWindow vollständig initialisiert ist.
                if (this.StatusText != null)
                {
                    this.StatusText.Text = finalMessage;
                }
            });
        }

        private string GetActiveFiltersString()
        {
            var active = new List<string>();
            if (_settings.IncludeKeywords.Any() || _settings.ExcludeKeywords.Any()) active.Add(Strings.FilterName_Keywords);
            if (_settings.IncludeFileNameParts.Any() || _settings.ExcludeFileNameParts.Any()) active.Add(Strings.FilterName_FileName);
            if (_settings.IncludeFileTypes.Any() || _settings.ExcludeFileTypes.Any()) active.Add(Strings.FilterName_FileType);
            // Any image format filter value other than "Egal" counts as an active filter.
            if (_settings.ImageFormatFilter != "Egal") active.Add(Strings.FilterName_ImageFormat);

            return active.Any() ? $" | {string.Format(Strings.Status_ActiveFilters, string.Join(", ", active))}" : string.Empty;
        }

        public void UpdatePlaybackButtonStates()
        {
            // Resources are looked up on each call. The fullscreen button falls back to the accent
            // style instead of the default one when inactive.
            PreviewButton.Style = _isPreviewActive ? (Style)FindResource("ActiveButtonStyle") : (Style)FindResource("DefaultButtonStyle");
            SyncStartButton.Style = (_isPreviewActive && _isFullscreenActive) ? (Style)FindResource("ActiveButtonStyle") : (Style)FindResource("DefaultButtonStyle");
            DiashowButton.Style = _isFullscreenActive ? (Style)FindResource("ActiveButtonStyle") : (Style)FindResource("AccentButtonStyle");
            StopButton.Style = (Style)FindResource("DefaultButtonStyle");
        }

        public void UpdateActiveStatusInfo()
        {
            // 1. Bestimmung der aktiven Zustände.
            bool isProfileActive = _settings.IsProfileActive;
            bool isSetActive = _settings.IsSetActive;

            // 2. Zurücksetzen der Labels (Standardzustand: unsichtbar).
            profilesControl.ActiveSetInfoText.Visibility = Visibility.Collapsed;
            profilesControl.ActiveProfileInSetInfoText.Visibility = Visibility.Collapsed;
            profilesControl.ActiveProfileInfoText.Visibility = Visibility.Collapsed;

            // 3. Steuerung der Sichtbarkeit der aktiven Labels
            if (isProfileActive)
            {
                // Ein Profil ist aktiv
                profilesControl.ActiveProfileInfoText.Text = Strings.Info_ActiveProfile + " " + _settings.ProfileName;
                profilesControl.ActiveProfileInfoText.Visibility = Visibility.Visible;
            }
            else if (isSetActive)
            {
                // Ein Set ist aktiv.
                profilesControl.ActiveSetInfoText.Text = Strings.Info_ActiveSet + " " + (_currentSet.Name ?? Strings.Info_None);
                profilesControl.ActiveProfileInSetInfoText.Text = Strings.Info_ActiveProfileInSet + " " + (_player.CurrentProfileNameInSet ?? Strings.Info_None);

                profilesControl.ActiveSetInfoText.Visibility = Visibility.Visible;
                profilesControl.ActiveProfileInSetInfoText.Visibility = Visibility.Visible;
            }
            else
            {
                // Weder Profil noch Set sind aktiv (ADHOC-Modus).
                profilesControl.ActiveSetInfoText.Text = Strings.Info_ActiveSet + " " + Strings.Info_None;
                profilesControl.ActiveProfileInSetInfoText.Text = Strings.Info_ActiveProfileInSet + " " + Strings.Info_None;

                // Die ADHOC-Meldung muss sichtbar bleiben.
                profilesControl.ActiveSetInfoText.Visibility = Visibility.Visible;
                profilesControl.ActiveProfileInSetInfoText.Visibility = Visibility.Visible;
            }

            // 4. Farbe der Expander-Überschriften im ProfilesControl
            profilesControl.ProfilesExpanderHeader.Foreground = isProfileActive ? Brushes.Red : _orangeBrush;
            profilesControl.SetsExpanderHeader.Foreground = isSetActive ? Brushes.Red : _orangeBrush;
        }

        public void SetActiveSetInfo(string setName, string profileName)
        {
            // Null names are shown as "none". Visibility is not changed here.
            profilesControl.ActiveSetInfoText.Text = Strings.Info_ActiveSet + " " + (setName ?? Strings.Info_None);
            profilesControl.ActiveProfileInSetInfoText.Text = Strings.Info_ActiveProfileInSet + " " + (profileName ?? Strings.Info_None);
        }
        #endregion

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // A running scan needs confirmation, and answering No cancels the close before
            // anything is saved.
            if (_scanTask != null && !_scanTask.IsCompleted)
            {
                if (MessageBox.Show(this, Strings.Warning_Message_ScanActive, Strings.Warning_Title_ConfirmClose, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // The last control values are saved first, so the snapshot copied next contains them.
            SaveSettings();

            // Den globalen Zustand als Systemprofil "LastSettings" sichern (wie QuickSave aufgebaut).
            var lastSettings = new AppSettings();
            // The global snapshot, not the active profile, is mapped into a fresh AppSettings and
            // stored as the LastSettings system profile.
            ProfileSettingsMapper.ApplyProfileSettings(_settingsBeforeProfileOrSetLoad, lastSettings);
            _profileService.SaveLastSettingsProfile(lastSettings);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The fullscreen window's Closed handler is still attached here, so closing it also
            // runs FullscreenWindow_Closed_Handler.
            base.OnClosed(e);

            if (_fullscreenWindow != null)
            {
                _fullscreenWindow.Close();
            }

            // Beenden des Grid-Cache-Dienstes
            _persistentGridCacheService.Stop();

            // The grid cache service and the image pipeline are stopped last.
            _pipelineService.Stop();
        }
    }
}
