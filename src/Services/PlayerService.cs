/*
 * Runs a slideshow: callers supply slide IDs (or one playlist per profile when a profile set is
 * active), and StartAsync stores the services and settings, then awaits PlaybackLoopAsync until
 * playback ends. The loop moves _currentIndex one frame at a time, collects the IDs for that frame
 * and hands them to a playback strategy chosen from the display mode. Next, Previous,
 * ForceNextLoopIteration and TogglePlayPause only set flags, adjust the index and cancel the
 * per-image wait; the loop reads those flags and does the actual step. The ID lists, the set
 * playlists and _currentIndex are read and written under _slidesLock, while the pause and
 * navigation flags are plain fields shared with the loop. ShowNextItemAsync takes the next
 * prepared frame from the pipeline, pairs it with database metadata, picks a transition and awaits
 * every OnShowNext handler.
 */
using SlideImageShow.Models;
using SlideImageShow.Resources;
using SlideImageShow.Services.Playback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace SlideImageShow.Services
{
    /// <summary>
    /// Der zentrale Service, der die Abspiel-Logik steuert.
    /// Er ist "schlank" und delegiert die Arbeit an spezialisierte Services.
    /// </summary>
    public class PlayerService
    {


        // Die ID-Liste wird dynamisch aus der Datenbank geladen
        private List<long> _slideIds = new List<long>();
        /// <summary>
        /// Index in the current playlist of the first image of the current frame; -1 means nothing
        /// shown yet. It may hold another negative value after Previous or ReplacePlaylistAsync, so
        /// that the loop's next forward step of one frame lands on the intended index.
        /// </summary>
        private int _currentIndex = -1;
        /// <summary>
        /// Number of images shown in the current pass, increased by the size of each frame; reset
        /// by StartAsync, by ReplacePlaylistAsync and whenever a pass repeats.
        /// </summary>
        private int _playedSessionCounter;
        /// <summary>
        /// Number of completed repetitions; the status messages show _loopCounter + 1 as the number
        /// of the pass now running.
        /// </summary>
        private int _loopCounter;
        /// <summary>
        /// Decides whether GetCurrentPlaylist returns _slideIds or the playlist of the current
        /// profile in _activeSet.
        /// </summary>
        private bool _isSetMode = false;
        private ProfileSet? _activeSet;
        /// <summary>
        /// Maps each profile name of the active set to its slide IDs; looked up by name in
        /// SwitchToNextProfileInSetAsync and GetCurrentPlaylist.
        /// </summary>
        private Dictionary<string, List<long>> _setPlaylistIds = new Dictionary<string, List<long>>();
        /// <summary>
        /// Position in _activeSet.ProfileNames; -1 means no profile is selected yet, and
        /// SwitchToNextProfileInSetAsync increments it before use, so the first switch lands on 0.
        /// </summary>
        private int _currentProfileIndexInSet = -1;
        /// <summary>
        /// Counters for sequential transition order in GetNextTransition; the group counter
        /// restarts whenever the selected group name differs from _lastUsedEffectGroup.
        /// </summary>
        private int _currentGlobalEffectIndex = -1;
        private int _currentGroupEffectIndex = -1;
        private string _lastUsedEffectGroup = string.Empty;
        private readonly Random _random = new Random();
        /// <summary>
        /// Auto-reset, so each Set releases a single wait in GetSlideIdsWithWait, including one
        /// that begins after the Set.
        /// </summary>
        private readonly AutoResetEvent _newItemsEvent = new AutoResetEvent(false);
        private readonly object _slidesLock = new object();
        /// <summary>
        /// Cancels the whole playback loop; StartAsync replaces it for each run.
        /// </summary>
        private CancellationTokenSource? _cts;
        private bool _isRunning;
        private bool _isPaused;
        /// <summary>
        /// Set by Next, Previous and ForceNextLoopIteration. The loop then skips the image wait and
        /// steps even before the first frame; it is cleared once a frame has been animated or when
        /// the playlist turns out empty.
        /// </summary>
        private bool _isManualNavigation = false;
        private AppSettings? _currentSettings;
        private double _hostWidth;
        private double _hostHeight;
        private DatabaseService? _databaseService;
        private ImagePipelineService? _pipelineService;
        private EffectGroupService? _effectGroupService;
        private ProfileService? _profileService;
        private IPlaybackStrategy? _currentPlaybackStrategy;
        public int CurrentIndexForDisplay => _currentIndex;
        /// <summary>
        /// Reads the current playlist without taking _slidesLock.
        /// </summary>
        public int TotalCountForDisplay => GetCurrentPlaylist().Count; 
        public int PlayedCountForDisplay => _playedSessionCounter;
        public int LoopCount => _loopCounter;
        public string? CurrentProfileNameInSet { get; private set; }
        /// <summary>
        /// Exists only while WaitImageDuration runs; cancelling it ends that wait early without
        /// stopping the loop.
        /// </summary>
        private CancellationTokenSource? _loopDelayCts;
        /// <summary>
        /// ShowNextItemAsync calls every handler and awaits all of their tasks together.
        /// </summary>
        public event Func<ReadyFrame, CancellationToken, Task>? OnShowNext;
        public event Action<string>? OnStatus;
        public event Action<string>? OnProfileInSetChanged;

        public TransitionType CurrentTransition { get; private set; }

        /// <summary>
        /// Without stored settings a fresh default object is returned each time, and it is not
        /// kept.
        /// </summary>
        public AppSettings GetCurrentSettings() => _currentSettings ?? new AppSettings();

        /// <summary>
        /// Checks only the plain list _slideIds, not the playlist of a set profile.
        /// </summary>
        public bool HasSlides()
        {
            lock (_slidesLock)
            {
                return _slideIds.Any();
            }
        }

        /// <summary>
        /// Leaves set mode and stores the given list object itself, so later AddSlideIds calls
        /// append to the caller's list. The index goes back to -1 and a thread blocked in
        /// GetSlideIdsWithWait is woken. A null argument throws before any field changes.
        /// </summary>
        public void SetSlideIds(List<long> slideIds)
        {
            lock (_slidesLock)
            {
                _isSetMode = false;
                CurrentProfileNameInSet = null;
                this._slideIds = slideIds ?? throw new ArgumentNullException(nameof(slideIds));
                this._currentIndex = -1;
                this._newItemsEvent.Set();
            }
        }

        /// <summary>
        /// The emptiness check runs outside the lock and enumerates newIds once before AddRange
        /// enumerates it again. The index is not touched, so a running pass continues and only
        /// gains more images at its end.
        /// </summary>
        public void AddSlideIds(IEnumerable<long> newIds)
        {
            if (!newIds.Any()) return;
            lock (_slidesLock)
            {
                this._slideIds.AddRange(newIds);
                this._newItemsEvent.Set();
            }
        }

        /// <summary>
        /// Switches to set mode with a new playlist dictionary. The profile index goes back to -1
        /// so the next SwitchToNextProfileInSetAsync call starts with the first profile. Unlike
        /// SetSlideIds, this does not signal _newItemsEvent.
        /// </summary>
        public void SetProfileSetPlaylists(ProfileSet set, Dictionary<string, List<long>> playlistIds)
        {
            lock (_slidesLock)
            {
                _isSetMode = true;
                _activeSet = set;
                _setPlaylistIds = playlistIds;
                _currentProfileIndexInSet = -1;
                _currentIndex = -1;
            }
        }

        /// <summary>
        /// Replaces the plain playlist while playback continues. In set mode only the list is
        /// stored, because the set's own playlists are playing. Otherwise the index becomes minus
        /// one frame, so the loop's next step lands on 0: with Grid "2x2" the cell count is 4, the
        /// index becomes -4, and -4 + 4 = 0.
        /// </summary>
        public async Task ReplacePlaylistAsync(List<long> newSlideIds)
        {
            Task updateTask;
            lock (_slidesLock)
            {
                _slideIds = newSlideIds;
                // Returning from inside the lock block releases the lock; no pipeline update
                // happens in set mode.
                if (_isSetMode) return; // Im Set spielen die Playlists des Sets: Index und Pipeline bleiben
                _currentIndex = -GetCellCountFromLayout(_currentSettings); // Start am Anfang: der nächste Schritt landet auf Index 0
                _playedSessionCounter = 0;
                // Der Pipeline mitteilen, dass die Playlist neu ist.
                updateTask = _pipelineService?.UpdatePlaylistAsync(_slideIds, 0) ?? Task.CompletedTask;
            }
            // The update is awaited after leaving the lock, because C# does not allow await inside
            // a lock body; the waiting loop is woken only once the pipeline has the new list.
            await updateTask;
            _newItemsEvent.Set();
        }

        /// <summary>
        /// Replaces the settings reference and the set-mode flag without the lock; the loop reads
        /// the new values the next time it calls GetCurrentSettings.
        /// </summary>
        public void UpdateSettings(AppSettings settings)
        {
            this._currentSettings = settings;
            this._isSetMode = settings.IsSetActive;
        }
        /// <summary>
        /// Eine schreibgeschützte Eigenschaft, die signalisiert, ob die Wiedergabe aktuell läuft.
        /// </summary>
        public bool IsRunning => _isRunning;

        /// <summary>
        /// Gibt die ID des aktuell angezeigten Slides zurück.
        /// Gibt -1 zurück, wenn kein Slide angezeigt wird.
        /// </summary>
        public long GetCurrentSlideId()
        {
            // Any index outside the playlist, including the negative values left by Previous or
            // ReplacePlaylistAsync, gives -1. In multi-image modes this is the ID of the frame's
            // first cell.
            lock (_slidesLock)
            {
                var currentPlaylist = GetCurrentPlaylist();
                if (_currentIndex >= 0 && _currentIndex < currentPlaylist.Count)
                {
                    return currentPlaylist[_currentIndex];
                }
            }
            return -1;
        }
        /// <summary>
        /// Stores the services and host size, cancels any earlier run, resets the counters and
        /// effect indices, then awaits the loop. The returned task therefore completes only when
        /// playback ends or is cancelled.
        /// </summary>
        public async Task StartAsync(AppSettings settings, ProfileService profileService, DatabaseService dbService, ImagePipelineService pipelineService, List<string> globalFolders, EffectGroupService effectGroupService, double hostWidth, double hostHeight)
        {
            LogService.LogTrace($"Player starting. SetMode: {_isSetMode}.");
            _currentSettings = settings;
            _isSetMode = settings.IsSetActive;
            _profileService = profileService;
            _databaseService = dbService;
            _pipelineService = pipelineService;
            _effectGroupService = effectGroupService;
            _hostWidth = hostWidth;
            _hostHeight = hostHeight;

            // Cancelling the previous source makes an earlier loop still running with its token
            // leave and run its finally block.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            _isRunning = true;
            this._isPaused = false;
            _currentGlobalEffectIndex = -1; // Zurücksetzen
            _currentGroupEffectIndex = -1;  // Zurücksetzen
            _lastUsedEffectGroup = string.Empty; // Zurücksetzen
            _playedSessionCounter = 0;
            _loopCounter = 0; // Am Anfang auf 0 setzen
            OnStatus?.Invoke(Strings.Status_SlideshowStarting);

            await PlaybackLoopAsync(_cts.Token);
        }


        /// <summary>
        /// The outer loop is one pass through a playlist, which in set mode is one profile; the
        /// inner loop shows one frame per iteration. Playback ends on cancellation, when a set
        /// cannot switch to another profile, or at the end of a plain list without Loop.
        /// </summary>
        private async Task PlaybackLoopAsync(CancellationToken cancellationToken)
        {
            int imageCountInLoop;

            

            try
            {
                _loopCounter = 0; // Loop-Zähler ist hier eine Art Phasen-Zähler

                while (!cancellationToken.IsCancellationRequested)
                {

                    // In set mode every outer pass first switches to the next profile and plays
                    // with that profile's settings; a failed switch ends playback.
                    if (_isSetMode)
                    {
                        var (switchedSettings, success) = await SwitchToNextProfileInSetAsync();

                        if (!success) break;
                        _currentSettings = switchedSettings;
                    }
                    // GetSlideIdsWithWait blocks this thread without awaiting until IDs arrive or
                    // the token is cancelled. If it still finds none, the loop waits 500 ms and
                    // tries again.
                    if (!GetCurrentPlaylist().Any() && !GetSlideIdsWithWait(cancellationToken))
                    {
                        await Task.Delay(500, cancellationToken);
                        continue;
                    }
                    // Wir sperren kurz, um den Player-Status (Index) sicher zurückzusetzen.
                    lock (_slidesLock)
                    {
                        var currentPlaylist = GetCurrentPlaylist();
                        // Sort order "Zufällig" starts the pass at a random index, any other value
                        // at 0; the pipeline is reset to the same start so it prepares the
                        // matching frame.
                        if (GetCurrentSettings().SortOrder == "Zufällig" && currentPlaylist.Any())
                        {
                            _currentIndex = _random.Next(currentPlaylist.Count);
                        }
                        else
                        {
                            _currentIndex = 0;
                        }
                        _pipelineService?.Reset(_currentIndex);
                    }
                    // Counts the frames shown in this pass; 0 means the next frame is the pass's
                    // first, which gets no wait and no step.
                    imageCountInLoop = 0;
                    bool endOfListReached = false;

                    while (!cancellationToken.IsCancellationRequested && !endOfListReached)
                    {
                        // While paused, the loop polls every 100 ms and neither waits for the
                        // image duration nor steps the index.
                        if (_isPaused)
                        {
                            await Task.Delay(100, cancellationToken);
                            continue;
                        }

                        var activeSettings = GetCurrentSettings();
                        // The strategy is rebuilt for every frame, so a change of display mode
                        // takes effect on the next frame: Grid, Split, Mosaic and Collage use the
                        // multi-image strategy, and any other value uses the single-image one.
                        this._currentPlaybackStrategy = (activeSettings.DisplayMode == "Grid" || activeSettings.DisplayMode == "Split" || activeSettings.DisplayMode == "Mosaic" || activeSettings.DisplayMode == "Collage")
                            ? new MultiImagePlaybackStrategy(this)
                            : new SingleImagePlaybackStrategy(this);

                        // The image duration passes only between frames, never before a pass's
                        // first frame, and is skipped when a navigation request is pending.
                        if (imageCountInLoop > 0 && !_isManualNavigation)
                        {
                            await WaitImageDuration(activeSettings, cancellationToken);
                            if (cancellationToken.IsCancellationRequested) continue;
                            if (_isPaused) continue; // Pause während der Wartezeit: kein weiteres Bild
                        }
                        
                        // Index-Logik
                        List<long> idsForFrame;
                        // Index logic runs under the lock because Previous, SetSlideIds and
                        // ReplacePlaylistAsync change the index and lists from other threads.
                        lock (_slidesLock)
                        {
                            var playlist = GetCurrentPlaylist();
                            int playlistCount = playlist.Count;
                            // Leaving the block by continue releases the lock; the manual flag is
                            // dropped because there is no frame to move to.
                            if (playlistCount == 0) { _isManualNavigation = false; continue; }

                            var cellCount = GetCellCountFromLayout(activeSettings);

                            // Sequential order steps by a whole frame: a 3x3 grid moves 0, 9, 18.
                            // Random order picks a new random start for every frame. In set mode
                            // it ends the pass once frames times cells reach the playlist size:
                            // with 10 IDs and 4 cells, 3 frames give 12 >= 10.
                            if (imageCountInLoop > 0 || _isManualNavigation)
                            {
                                if (activeSettings.SortOrder == "Zufällig")
                                {
                                    // Im Set endet der Durchlauf nach so vielen Bildern, wie die Playlist hat (dann kommt das nächste Profil).
                                    _currentIndex = _isSetMode && imageCountInLoop * cellCount >= playlistCount ? playlistCount : _random.Next(playlistCount);
                                }
                                else
                                {
                                    _currentIndex += cellCount;
                                }
                            }
                            else
                            {
                                // Only the first frame of a pass reaches this branch. A negative
                                // index such as the -1 set on a repetition becomes 0, and a start
                                // already chosen by the outer loop is kept.
                                if (imageCountInLoop == 0 && _currentIndex < 0)
                                {
                                    _currentIndex = 0;
                                }
                            }

                            // Passing the last index ends the pass and leaves the frame empty so
                            // that the end-of-list handling below runs.
                            if (_currentIndex >= playlistCount)
                            {
                                endOfListReached = true;
                                idsForFrame = new List<long>();
                            }
                            else
                            {
                                // The pipeline gets the current layout and host size and is reset
                                // to the frame's start. Then the frame's IDs are copied, stopping
                                // at the list end: with 10 IDs, a 2x2 grid and index 8, the frame
                                // holds only IDs 8 and 9.
                                _pipelineService?.UpdatePreloadConfiguration(activeSettings, cellCount, _hostWidth, _hostHeight);
                                _pipelineService?.Reset(_currentIndex);
                                idsForFrame = new List<long>();
                                for (int i = 0; i < cellCount; i++)
                                {
                                    int currentTargetIndex = _currentIndex + i;
                                    if (currentTargetIndex < playlist.Count)
                                    {
                                        idsForFrame.Add(playlist[currentTargetIndex]);
                                    }
                                }
                            }
                        }

                        // In set mode break leaves the inner loop so the outer loop switches
                        // profile. With Loop on, continue re-checks the inner condition: at the
                        // list end it leaves for the outer loop, which picks a new start and
                        // resets the pipeline, while an empty frame without list end restarts the
                        // pass at -1, which is raised to 0.
                        if (endOfListReached || !idsForFrame.Any())
                        {
                            //Im Profile Set Modus wird ein und dieselbe Schleife wiederholt.
                            if (_isSetMode) break;
                            //Wenn es kein Set ist, prüfe ob die Loop aktiv ist
                            if (GetCurrentSettings().Loop)
                            {
                                _loopCounter = _loopCounter + 1; // Zähler erhöhen
                                _playedSessionCounter = 0; // Zähler für neuen Durchlauf zurücksetzen
                                OnStatus?.Invoke(string.Format(Strings.Status_SetRepetitionStarted, _loopCounter + 1));
                                imageCountInLoop = 0;
                                lock (_slidesLock) { _currentIndex = -1; }
                                continue;
                            }
                            else
                            {
                                // Return still runs the finally block below, which reports the
                                // end.
                                return; // Wenn nicht, Playback beenden
                            }
                        }

                        // Counts the IDs actually in the frame, so a partial last frame adds fewer
                        // than the cell count.
                        _playedSessionCounter += idsForFrame.Count; // Anzahl gezeigter Bilder erhöhen
                        OnStatus?.Invoke(string.Format(Strings.Status_SlideshowRunning, _playedSessionCounter, GetCurrentPlaylist().Count));

                        // Awaited, so the next image wait starts only after this frame's animation
                        // has finished.
                        await this._currentPlaybackStrategy.AnimateFrameAsync(idsForFrame, cancellationToken);

                        // Continue re-checks the inner condition, which is false once cancelled,
                        // so the loop ends without counting the frame.
                        if (cancellationToken.IsCancellationRequested) continue;

                        // The navigation flag is cleared only after a frame was shown, so a
                        // request made during the wait or the animation affects exactly the next
                        // step.
                        this._isManualNavigation = false;
                        imageCountInLoop++;

                        
                    }
                }
            }
            catch (OperationCanceledException) { }
            finally
            {
                // Runs however the loop ends. The message depends on _isSetMode at that moment,
                // and Stop clears that flag before cancelling, so a stopped set run reports the
                // plain slideshow end.
                this._isRunning = false;
                this.CurrentProfileNameInSet = null;
                OnStatus?.Invoke(_isSetMode ? Strings.Status_SetPlaybackEnded : Strings.Status_SlideshowEnded);
            }
        }

        /// <summary>
        /// Moves to the next profile of the active set and returns its settings, with success false
        /// when playback should end. The Loop check uses _currentSettings, which the loop has
        /// already replaced with the previous profile's settings. Profiles without IDs are skipped:
        /// with A, B, C and B empty, B is still announced and then C is loaded.
        /// </summary>
        private async Task<(AppSettings settings, bool success)> SwitchToNextProfileInSetAsync()
        {
            var currentSet = _activeSet;
            if (currentSet == null || !currentSet.ProfileNames.Any() || _profileService == null)
                return (new AppSettings(), false);

            _currentProfileIndexInSet++;
            // --- Ende der Profilliste: Wiederholung ---
            if (_currentProfileIndexInSet >= currentSet.ProfileNames.Count)
            {
                // Das Ende der Liste wurde erreicht. Prüfe, ob der Loop-Modus aktiv ist.
                if (_currentSettings?.Loop == true)
                {
                    // Wraps to the first profile and counts a repetition of the whole set; the
                    // played counter starts over.
                    _loopCounter++; // Zähler erhöhen
                    _playedSessionCounter = 0;
                    _currentProfileIndexInSet = 0; // Zurück zum Anfang der Liste
                    OnStatus?.Invoke(string.Format(Strings.Status_SetRepetitionStarted, _loopCounter + 1));
                }
                else
                {
                    // Wenn nicht, das Set-Playback beenden
                    return (new AppSettings(), false);
                }
            }
            // Name and change event are set before the emptiness check, so an empty profile is
            // announced briefly even though it is then skipped.
            var nextProfileName = currentSet.ProfileNames[_currentProfileIndexInSet];

            CurrentProfileNameInSet = nextProfileName;
            OnProfileInSetChanged?.Invoke(nextProfileName);

            // The second value returned by LoadProfile is ignored; missing profile settings fall
            // back to the current settings, then to defaults.
            var (nextSettings, _) = _profileService.LoadProfile(nextProfileName);
            var settingsForProfile = nextSettings ?? _currentSettings ?? new AppSettings();

            // Hole die Playlist IDs für das neue Profil
            List<long> ids;
            // Looked up under the lock because SetProfileSetPlaylists can replace the dictionary
            // from another thread.
            lock (_slidesLock)
            {
                ids = _setPlaylistIds.TryGetValue(nextProfileName, out var list) ? list : new List<long>();
            }
            // An empty profile is skipped by a recursive call on the thread pool. Recursion ends
            // because a set with no images at all fails at once, and reaching the end of the list
            // without Loop also fails.
            if (!ids.Any())
            {
                OnStatus?.Invoke(string.Format(Strings.Status_SetNoImagesAfterFilter, currentSet.Name, nextProfileName));
                // Hat kein Profil des Sets Bilder, endet die Set-Wiedergabe (sonst sucht die Wiederholung endlos).
                if (_setPlaylistIds.Values.All(list => !list.Any())) return (new AppSettings(), false);
                // Anstatt zu starten, überspringen wir direkt das nächste Profil
                return await Task.Run(() => SwitchToNextProfileInSetAsync());
            }
            // --- Pipeline mit den Profil-spezifischen IDs initialisieren ---
            if (_pipelineService != null)
            {
                // The pipeline is loaded with this profile's IDs from position 0 before the loop
                // picks the pass's start index and resets the pipeline again.
                await _pipelineService.UpdatePlaylistAsync(ids, 0);
            }

            OnStatus?.Invoke(string.Format(
                       Strings.Status_SetProfileActive,
                      currentSet.Name, nextProfileName, ids.Count));
            return (settingsForProfile, true);
        }

        /// <summary>
        /// Returns true at once if _slideIds has entries; otherwise it reports the waiting status
        /// and blocks the calling thread until the event or the cancellation handle is signalled,
        /// then checks again.
        /// </summary>
        private bool GetSlideIdsWithWait(CancellationToken cancellationToken)
        {
            if (this.HasSlides()) return true;
            OnStatus?.Invoke(Strings.Status_WaitingForImages);
            WaitHandle.WaitAny(new[] { this._newItemsEvent, cancellationToken.WaitHandle });
            return HasSlides();
        }

        /// <summary>
        /// Nothing happens without the pipeline, the database or any IDs. The images come from the
        /// pipeline's queue, and the IDs are used only to fetch metadata, so images and items are
        /// matched by position and count alone.
        /// </summary>
        public async Task ShowNextItemAsync(AppSettings settings, List<long> idsForFrame, CancellationToken stopToken)
        {
            if (_pipelineService == null || _databaseService == null || !idsForFrame.Any())
            {
                return;
            }
            LogService.LogTrace($"Requesting frame from pipeline for {idsForFrame.Count} specific IDs.", "ShowNextItemAsync");
            // Takes the next frame the pipeline has queued; whether it belongs to idsForFrame
            // depends on the loop having reset the pipeline to the same index.
            var images = await _pipelineService.DequeueFrameAsync(stopToken);
            if (stopToken.IsCancellationRequested || images == null)
            {
                return;
            }

            // Items the database does not return are dropped and the rest keep the order of
            // idsForFrame. Any mismatch in count with the images aborts the frame.
            var itemsForFrame = await _databaseService.GetSlideItemsByIdsAsync(idsForFrame);
            var allItems = idsForFrame.Select(id => itemsForFrame.TryGetValue(id, out var item) ? item : null)
                                     .Where(item => item != null)
                                     .Cast<SlideItem>()
                                     .ToList();
            if (!images.Any() || !allItems.Any() || images.Count != allItems.Count)
            {
                LogService.LogTrace("ShowNextItemAsync aborted: failed to dequeue frame, get metadata, or counts do not match.", "ShowNextItemAsync");
                return;
            }
            // The transition is chosen only for a frame that will be shown, so the sequential
            // counters advance once per shown frame.
            CurrentTransition = GetNextTransition(settings);

            var frame = new ReadyFrame() { Images = images, FirstItem = allItems.First(), AllItems = allItems, ActiveSettings = settings, Transition = CurrentTransition };
            if (OnShowNext != null)
            {
                LogService.LogTrace($"Invoking OnShowNext with {images.Count} images. Transition: {CurrentTransition}", "ShowNextItemAsync");
                // Each handler is called on its own and all their tasks are awaited, because
                // invoking the event directly would hand back only the last handler's task.
                var handlers = OnShowNext.GetInvocationList();
                var tasks = new List<Task>();
                foreach (var handler in handlers)
                {
                    if (handler is Func<ReadyFrame, CancellationToken, Task> func)
                    {
                        tasks.Add(func(frame, stopToken));
                    }
                }
                await Task.WhenAll(tasks);
                LogService.LogTrace("OnShowNext completed.", "ShowNextItemAsync");
            }
        }

        /// <summary>
        /// Creates _loopDelayCts for this one wait and links it with the stop token, so Next,
        /// Previous, ForceNextLoopIteration or stopping can end it. Cancellation is caught and the
        /// method returns normally, so callers must check the stop token themselves afterwards.
        /// </summary>
        public async Task WaitImageDuration(AppSettings settings, CancellationToken stopToken)
        {
            _loopDelayCts = new CancellationTokenSource();
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(stopToken, _loopDelayCts.Token);
            try
            {
                // The loop calls this only while the flag is clear, so this branch applies when
                // the flag is already set on entry; the delay then lasts until one of the linked
                // tokens is cancelled.
                if (_isManualNavigation)
                {
                    // --- Gegen den Deadlock durch Prioritätsinversion ---
                    // Task.Delay(-1) (unendlich lang), wenn ein Slide manuell übersprungen wird.
                    // Dies erzwingt, dass der Loop hier "hängen bleibt" und von der GUI-Navigation abgebrochen wird.
                    await Task.Delay(-1, linkedCts.Token);
                    return;
                }
                var imageDuration = settings.ImageDuration;
                // Durations up to 0.1 s are raised to 0.1 s, so 0 or a negative value still waits
                // 100 ms.
                if (imageDuration <= 0.1)
                {
                    imageDuration = 0.1;
                }
                LogService.LogTrace($"Waiting for image duration: {imageDuration} seconds.", "WaitImageDuration");
                await Task.Delay(TimeSpan.FromSeconds(imageDuration), linkedCts.Token);
                LogService.LogTrace("Image duration wait completed.", "WaitImageDuration");
            }
            catch (TaskCanceledException)
            {
                LogService.LogTrace("Image duration wait was cancelled (manual navigation or stop).", "WaitImageDuration");
                // Bei manueller Navigation ist dies erwartet und verhindert eine Runtime-Ausnahme.
            }
            finally
            {
                // Disposed and cleared so that later Cancel calls from navigation find no stale
                // source.
                _loopDelayCts?.Dispose();
                _loopDelayCts = null;
            }
        }

        /// <summary>
        /// Does what Next does: while running, the pending wait is cancelled and the loop steps one
        /// frame at once, using whatever settings are current by then.
        /// </summary>
        public void ForceNextLoopIteration()
        {
            if (!_isRunning) return;

            LogService.LogTrace("Forcing next loop iteration to apply new settings immediately.", "ForceNextLoopIteration");
            _isManualNavigation = true; // Erzwingt das Überspringen der Wartezeit
            _loopDelayCts?.Cancel();   // Bricht die aktuelle Wartezeit ab, falls vorhanden
        }


      
        /// <summary>
        /// Without CombineEffects the fixed transition is used. Otherwise the candidates are the
        /// chosen group's names that parse as TransitionType, or all enum values when no group, the
        /// all-effects option, a missing group or no parseable names apply. Multi-image modes then
        /// drop blocked names, an empty result gives CrossFade, and "Random" picks randomly while
        /// any other order cycles.
        /// </summary>
        private TransitionType GetNextTransition(AppSettings settings)
        {
            if (!settings.CombineEffects)
            {
                return settings.Transition;
            }

            List<TransitionType> availableTransitions;
            string alleEffekteOption = Strings.Option_AllEffects;
            bool isUsingGroup = false;

            // 1. Prüfe, ob eine spezifische Effekt-Gruppe ausgewählt ist
            if (this._effectGroupService != null &&
                !string.IsNullOrEmpty(settings.SelectedTransitionGroup) &&
                settings.SelectedTransitionGroup != alleEffekteOption)
            {
                var selectedGroup = this._effectGroupService.LoadEffectGroup(settings.SelectedTransitionGroup);
                if (selectedGroup != null && selectedGroup.TransitionNames.Any())
                {
                    var groupTransitions = selectedGroup.TransitionNames
                        .Select(name => Enum.TryParse<TransitionType>(name, out var type) ? type : (TransitionType?)null)
                        .Where(type => type.HasValue)
                        .Select(type => type.Value)
                        .ToList();

                    if (groupTransitions.Any())
                    {
                        availableTransitions = groupTransitions;
                        isUsingGroup = true; // Markiere, dass wir eine Gruppe verwenden
                    }
                    else
                    {
                        availableTransitions = Enum.GetValues(typeof(TransitionType)).Cast<TransitionType>().ToList();
                    }
                }
                else
                {
                    availableTransitions = Enum.GetValues(typeof(TransitionType)).Cast<TransitionType>().ToList();
                }
            }
            else
            {
                availableTransitions = Enum.GetValues(typeof(TransitionType)).Cast<TransitionType>().ToList();
            }

            // 2. Wende den Filter für den Grid-Modus an
            if (settings.DisplayMode == "Grid" || settings.DisplayMode == "Split" || settings.DisplayMode == "Mosaic" || settings.DisplayMode == "Collage")
            {
                if (settings.GridModeBlockedTransitions.Any())
                {
                    var blockedSet = settings.GridModeBlockedTransitions.ToHashSet();
                    // Blocked entries are compared with the enum member's name as text, so they
                    // match only when spelled exactly as that name.
                    availableTransitions = availableTransitions.Where(t => !blockedSet.Contains(t.ToString())).ToList();
                }
            }

            if (!availableTransitions.Any())
            {
                return TransitionType.CrossFade;
            }

            // 3. Wähle den Effekt basierend auf der Reihenfolge
            if (settings.EffectOrder == "Random")
            {
                return availableTransitions[_random.Next(availableTransitions.Count)];
            }
            else // Nacheinander (Sequential)
            {
                // Group and global orders keep separate counters; with a group of 3, the counter
                // 0, 1, 2, 3 gives transitions 0, 1, 2, 0. Switching to another group restarts at
                // its first effect, and the global counter continues where it stopped.
                if (isUsingGroup)
                {
                    // Gruppe: Prüfe, ob die Gruppe gewechselt hat, um den Index zurückzusetzen
                    if (this._lastUsedEffectGroup != settings.SelectedTransitionGroup)
                    {
                        this._currentGroupEffectIndex = -1; // Auf den ersten Effekt der neuen Gruppe resetten
                        this._lastUsedEffectGroup = settings.SelectedTransitionGroup;
                    }
                    _currentGroupEffectIndex++;
                    // Index läuft 0, 1, 2... und wird mit dem Modulo-Operator zurückgesetzt.
                    var index = _currentGroupEffectIndex % availableTransitions.Count;
                    return availableTransitions[index];
                }
                else
                {
                    // Global: Einfach fortlaufend
                    _currentGlobalEffectIndex++;
                    var index = _currentGlobalEffectIndex % availableTransitions.Count;
                    return availableTransitions[index];
                }
            }
        }

        /// <summary>
        /// Leaves set mode, drops the set state and cancels both the loop and the pipeline;
        /// _slideIds is kept, so the plain playlist is still there for the next start. Clearing the
        /// dictionary empties the object passed to SetProfileSetPlaylists.
        /// </summary>
        public void Stop()
        {
            LogService.LogTrace("Player stopping.");
            this._isPaused = false;
            this._isRunning = false;
            this._isSetMode = false;
            this._cts?.Cancel();
            _pipelineService?.Stop();


            _activeSet = null;
            _setPlaylistIds.Clear();
            _currentProfileIndexInSet = -1;
            CurrentProfileNameInSet = null; // Wichtig: Den Titel zurücksetzen
            OnStatus?.Invoke(Strings.Status_SlideshowStopped);
        }

        /// <summary>
        /// Only flips the flag; the loop polls it, and a pause during the image wait stops the next
        /// frame from being shown.
        /// </summary>
        public void TogglePlayPause()
        {
            if (!_isRunning) return;

            // Den Zustand nur umschalten, den Rest macht die Schleife
            this._isPaused = !_isPaused;

            LogService.LogTrace($"Toggling play/pause. IsPaused is now: {_isPaused}", "TogglePlayPause");
            OnStatus?.Invoke(_isPaused ? Strings.Status_Paused : Strings.Status_Resuming);
        }

        /// <summary>
        /// The index is not changed here: the loop's next step moves forward one frame in
        /// sequential order or to a new random start in random order.
        /// </summary>
        public void Next()
        {
            if (!_isRunning) return;
            LogService.LogTrace("Manual navigation: Next()", "Next");

            this._isManualNavigation = true;

            // WICHTIG: Den Loop-Wait 'stoppen', um sofortige Navigation zu erlauben
            _loopDelayCts?.Cancel();
        }
        /// <summary>
        /// Computes the start of the previous frame, wrapping from the first frame to the end, then
        /// stores it minus one frame because the loop steps forward before showing. With 10 IDs and
        /// one cell, index 0 gives target 9, stored as 8, and the loop shows 9. In random order the
        /// loop ignores the stored index.
        /// </summary>
        public void Previous()
        {
            if (!_isRunning) return;
            LogService.LogTrace("Manual navigation: Previous()", "Previous");

            lock (_slidesLock)
            {
                var currentPlaylist = GetCurrentPlaylist();
                if (!currentPlaylist.Any()) return;

                // Berechne, wie viele Bilder rückwärts gesprungen werden muss
                var cellCount = GetCellCountFromLayout(_currentSettings);

                // Reduziere den Index um die Anzahl der Zellen
                var target = (_currentIndex - cellCount + currentPlaylist.Count) % currentPlaylist.Count; // ein Frame zurück, vom ersten auf das letzte

                // Stelle sicher, dass der Index nicht negativ ist (wichtig bei Modulo mit negativen Zahlen)
                if (target < 0)
                {
                    target += currentPlaylist.Count;
                }
                _currentIndex = target - cellCount; // der Loop geht einen Frame vor (ein negativer Index ist erlaubt)

                // Die Pipeline hat noch ein Frame (das des alten Index) vorbereitet.
                // Wir müssen die Pipeline zurücksetzen, um sofort das korrekte neue Frame zu laden.
                _pipelineService?.Reset(target);
            }
            this._isManualNavigation = true; // Setzt den Zustand, damit WaitImageDuration im nächsten Loop-Logik übersprungen wird
            _loopDelayCts?.Cancel();      // Bricht die aktuelle Wartezeit (im Grid die längste Wartezeit) ab
        }

        /// <summary>
        /// Returns the stored list object, not a copy. In set mode an empty new list is returned
        /// while no profile is selected (index -1) or the current profile has no entry.
        /// </summary>
        private List<long> GetCurrentPlaylist()
        {
            if (this._isSetMode)
            {
                var set = this._activeSet;
                if (set?.ProfileNames == null || _currentProfileIndexInSet < 0 || _currentProfileIndexInSet >= set.ProfileNames.Count)
                {
                    return new List<long>();
                }
                var currentProfileName = set.ProfileNames[_currentProfileIndexInSet];
                if (!_setPlaylistIds.TryGetValue(currentProfileName, out var playlist) || playlist == null)
                {
                    return new List<long>();
                }
                return playlist;
            }
            return _slideIds; // Rückgabe der Slide-Bloc-Liste im Normalfall
        }

        /// <summary>
        /// Gives the number of images per frame. Grid and Split read a "columns x rows" text such
        /// as "3x2", which gives 6. Mosaic uses DynamicLayoutImageCount, and Collage estimates how
        /// many images fill the host area. Single, unknown modes, missing settings and layouts that
        /// cannot be read all give 1.
        /// </summary>
        private int GetCellCountFromLayout(AppSettings? settings)
        {
            if (settings == null)
            {
                settings = _currentSettings;
            }
            if (settings == null) return 1;
            string? layout = null;

            switch (settings.DisplayMode) 
            {
                case "Grid":
                    layout = settings.GridLayoutStyle;
                    break;
                case "Split":
                    layout = settings.SplitLayoutStyle;
                    break;
                case "Mosaic":
                    return settings.DynamicLayoutImageCount;
                case "Collage":
                    // Without a known host size or a positive row height no estimate is possible,
                    // so the configured image count is used.
                    if (this._hostWidth <= 0 || this._hostHeight <= 0 || settings.CollageRowHeight <= 0)
                    {
                        // Die Berechnung kann nicht durchgeführt werden, also auf den manuellen Wert als Fallback zurückgreifen.
                        return settings.DynamicLayoutImageCount;
                    }

                    // Dies ist eine gute Heuristik, die verhindert, dass wir zu viele Bilder abrufen.
                    var averageAspectRatioInRow = 1.5;

                    // Worked example: host 1920x1080 with row height 200 gives width 300 per
                    // image, floor(6.4) = 6 per row, ceil(5.4) = 6 rows, so 36 images.
                    var averageWidthPerImage = settings.CollageRowHeight * averageAspectRatioInRow;
                    if (averageWidthPerImage <= 0) return settings.DynamicLayoutImageCount;

                    // Wie viele Bilder passen horizontal in die breite der gesamten Zeile?
                    var imagesPerRow = (int)Math.Max(1, Math.Floor(this._hostWidth / averageWidthPerImage));

                    // Wie viele Bilder passen in die vertikale Höhe des Hosts?
                    // (CollageRowHeight - RowSpacing) wird nicht berücksichtigt für die Anzahl, um sicherzustellen, dass die Zeile voll ist.
                    var numberOfRows = (int)Math.Max(1, Math.Ceiling(this._hostHeight / settings.CollageRowHeight));

                    // Die Gesamtzahl der benötigten Bilder ist das Produkt aus beidem.
                    var totalImagesNeeded = imagesPerRow * numberOfRows;
                    LogService.LogTrace($"Collage mode: Calculated {totalImagesNeeded} images needed to fill {this._hostWidth}x{this._hostHeight} with row height ~{settings.CollageRowHeight}.");

                    return totalImagesNeeded;

                case "Single":
                default:
                    return 1;
            }

            // Needs exactly two parts that both parse as integers; "3x2" gives 6, and "3x", "abc"
            // or an empty layout give 1.
            if (string.IsNullOrEmpty(layout)) return 1;
            var parts = layout.Split('x');
            if (parts.Length == 2 && int.TryParse(parts[0], out int columns) && int.TryParse(parts[1], out int rows))
            {
                return columns * rows;
            }
            return 1;
        }

    }
}
