using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using SlideImageShow.Models;

namespace SlideImageShow.Services
{
    /// <summary>
    /// Bereitet die Frames der Diashow im Hintergrund vor: ein Frame sind die Bilder der Playlist ab einem
    /// Startindex, so viele wie der Player gleichzeitig zeigt. In fester Reihenfolge werden Frames vorausgeladen,
    /// bei zufälliger Reihenfolge nur der aktuelle.
    /// Alle öffentlichen Methoden außer DequeueFrameAsync sind kurz und blockieren nicht (Aufruf im Lock des Players).
    /// </summary>
    public class ImagePipelineService
    {
        private readonly ImageLoader _loader;
        private readonly DatabaseService _db;
        private readonly object _lock = new();

        // Fertige Frames, Schlüssel ist der Startindex in der Playlist.
        private readonly Dictionary<int, List<BitmapSource>> _frames = new();
        private List<long> _playlist = new();
        private int _currentIndex;
        private int _batchSize = 1;
        private int _preloadFrames = 1;
        private bool _isRandom;
        private int _decodeWidth;
        private int _decodeHeight;
        private bool _isStopped = true;

        // Eine Quelle je Vorbereitungslauf; jeder neue Lauf bricht den vorherigen ab.
        private CancellationTokenSource? _runCts;
        // Wird bei jeder Änderung ausgelöst und ersetzt, damit eine wartende Abfrage neu prüft.
        private TaskCompletionSource _changed = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public ImagePipelineService(ImageLoader loader, DatabaseService db)
        {
            _loader = loader;
            _db = db;
        }

        /// <summary>
        /// Startet einen neuen Lauf mit einer Kopie der Playlist ab startIndex; ein früherer Lauf wird verworfen.
        /// </summary>
        public void Start(List<long> playlist, int startIndex, double viewportWidth, double viewportHeight)
        {
            lock (_lock)
            {
                _playlist = new List<long>(playlist);
                _currentIndex = startIndex;
                (_decodeWidth, _decodeHeight) = GetCellSize(_batchSize, viewportWidth, viewportHeight);
                _isStopped = false;
                _frames.Clear();
                Restart();
            }
        }

        /// <summary>
        /// Übernimmt Bilder pro Frame, Vorladetiefe, Reihenfolge und Dekodiergröße.
        /// Vorbereitete Frames fallen nur weg, wenn sich Frame- oder Bildgröße ändern.
        /// </summary>
        public void UpdatePreloadConfiguration(AppSettings settings, int batchSize, double viewportWidth, double viewportHeight)
        {
            lock (_lock)
            {
                int batch = Math.Max(1, batchSize);
                int preload = Math.Max(1, settings.GridPreloadMultiplier);
                bool isRandom = settings.SortOrder == "Zufällig";
                var (width, height) = GetCellSize(batch, viewportWidth, viewportHeight);

                bool sizeChanged = batch != _batchSize || width != _decodeWidth || height != _decodeHeight;
                bool orderChanged = preload != _preloadFrames || isRandom != _isRandom;
                if (!sizeChanged && !orderChanged) return;

                _batchSize = batch;
                _preloadFrames = preload;
                _isRandom = isRandom;
                (_decodeWidth, _decodeHeight) = (width, height);
                if (sizeChanged) _frames.Clear();
                if (!_isStopped) Restart();
            }
        }

        /// <summary>
        /// Der nächste Frame beginnt bei index. Ein dafür (und für die folgenden) schon vorbereiteter Frame bleibt,
        /// die übrigen werden verworfen.
        /// </summary>
        public void Reset(int index)
        {
            lock (_lock)
            {
                if (index == _currentIndex) return;
                _currentIndex = index;
                foreach (int start in _frames.Keys.ToList())
                {
                    if (!IsNeeded(start)) _frames.Remove(start);
                }
                if (!_isStopped) Restart();
            }
        }

        /// <summary>
        /// Tauscht die Playlist (Kopie) aus, verwirft alle vorbereiteten Frames und fährt bei startIndex fort.
        /// </summary>
        public Task UpdatePlaylistAsync(List<long> ids, int startIndex)
        {
            lock (_lock)
            {
                _playlist = new List<long>(ids);
                _currentIndex = startIndex;
                _frames.Clear();
                if (!_isStopped) Restart();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Liefert die Bilder des Frames ab dem aktuellen Index, sobald sie vorbereitet sind.
        /// Null, wenn gestoppt, abgebrochen, die Playlist leer oder der Index außerhalb liegt.
        /// </summary>
        public async Task<List<BitmapSource>?> DequeueFrameAsync(CancellationToken token)
        {
            while (true)
            {
                Task changed;
                lock (_lock)
                {
                    if (_isStopped || token.IsCancellationRequested || _currentIndex < 0 || _currentIndex >= _playlist.Count)
                    {
                        return null;
                    }
                    if (_frames.TryGetValue(_currentIndex, out var frame))
                    {
                        return frame;
                    }
                    changed = _changed.Task;
                }

                try
                {
                    await changed.WaitAsync(token);
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Beendet die Vorbereitung und gibt eine wartende Abfrage mit null frei. Darf mehrfach und vor Start kommen.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _isStopped = true;
                _runCts?.Cancel();
                _runCts = null;
                _frames.Clear();
                NotifyChanged();
            }
        }

        // Nur im Lock aufrufen.
        private void Restart()
        {
            _runCts?.Cancel();
            _runCts = new CancellationTokenSource();
            var token = _runCts.Token;
            NotifyChanged();
            _ = Task.Run(() => PrepareAsync(token));
        }

        // Nur im Lock aufrufen.
        private void NotifyChanged()
        {
            _changed.TrySetResult();
            _changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        // Nur im Lock aufrufen: wird der Frame ab start vom aktuellen Index aus noch gebraucht?
        private bool IsNeeded(int start)
        {
            int offset = start - _currentIndex;
            int ahead = _isRandom ? 0 : _preloadFrames;
            return offset >= 0 && offset % _batchSize == 0 && offset / _batchSize <= ahead;
        }

        /// <summary>
        /// Bereitet der Reihe nach den aktuellen Frame und (in fester Reihenfolge) die folgenden vor.
        /// </summary>
        private async Task PrepareAsync(CancellationToken token)
        {
            try
            {
                for (int n = 0; ; n++)
                {
                    int start;
                    List<long> ids;
                    int width, height;
                    lock (_lock)
                    {
                        start = _currentIndex + n * _batchSize;
                        if (token.IsCancellationRequested || !IsNeeded(start) || start < 0 || start >= _playlist.Count) return;
                        if (_frames.ContainsKey(start)) continue;
                        ids = _playlist.GetRange(start, Math.Min(_batchSize, _playlist.Count - start));
                        (width, height) = (_decodeWidth, _decodeHeight);
                    }

                    var images = await LoadFrameAsync(ids, width, height, token);

                    lock (_lock)
                    {
                        // Ein abgebrochener Lauf darf nichts mehr ablegen: seine Werte sind womöglich veraltet.
                        if (token.IsCancellationRequested) return;
                        _frames[start] = images;
                        NotifyChanged();
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Lädt die Bilder eines Frames in Playlist-Reihenfolge. Ids ohne Datenbankeintrag und
        /// defekte Dateien (vom Loader protokolliert) fehlen im Ergebnis.
        /// </summary>
        private async Task<List<BitmapSource>> LoadFrameAsync(List<long> ids, int width, int height, CancellationToken token)
        {
            var images = new List<BitmapSource>();
            try
            {
                var items = await _db.GetSlideItemsByIdsAsync(ids);
                foreach (var id in ids)
                {
                    token.ThrowIfCancellationRequested();
                    if (!items.TryGetValue(id, out var item)) continue;
                    var image = await _loader.LoadAsync(item, width, height);
                    if (image != null) images.Add(image);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                LogService.WriteTextMessage($"Frame ab Bild-ID {ids.FirstOrDefault()} konnte nicht vorbereitet werden: {ex.Message}");
                images.Clear();
            }
            return images;
        }

        /// <summary>
        /// Ungefähre Fläche eines Bildes auf der Bühne: das ganze Bild bei einem Bild pro Frame (Single),
        /// sonst eine Zelle eines möglichst quadratischen Rasters (Split/Grid/Mosaic/Collage).
        /// 0 (noch kein Layout) heißt volle Größe.
        /// </summary>
        private static (int Width, int Height) GetCellSize(int batchSize, double viewportWidth, double viewportHeight)
        {
            // Mindestens die Pixelgröße des größten Bildschirms: die Hostgröße beim Start ist oft kleiner (Vorschau, noch nicht maximiert) und in geräteunabhängigen Einheiten.
            var largestScreen = System.Windows.Forms.Screen.AllScreens.Select(s => s.Bounds).OrderByDescending(b => (long)b.Width * b.Height).FirstOrDefault();
            viewportWidth = Math.Max(viewportWidth, largestScreen.Width);
            viewportHeight = Math.Max(viewportHeight, largestScreen.Height);
            int columns = (int)Math.Ceiling(Math.Sqrt(batchSize));
            int rows = (int)Math.Ceiling((double)batchSize / columns);
            return ((int)Math.Max(0, viewportWidth / columns), (int)Math.Max(0, viewportHeight / rows));
        }
    }
}
