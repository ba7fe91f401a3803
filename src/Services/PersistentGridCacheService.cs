/*
 * Keeps a disk cache of JPEG thumbnails in three fixed widths, with one subfolder per width under
 * GridCachePath and one file per image id. Callers enqueue ids, and Start launches a single
 * background task that dequeues them and looks each one up through DatabaseService. The task
 * re-encodes only widths whose file is missing or older than the source, and raises
 * ProgressChanged after each id and once more when the queue drains. GetCachedImagePath is the
 * read side: it picks the nearest width and returns a file only if it is at least as new as the
 * given time. Stop cancels the task and waits for it, while queued ids stay for the next Start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using SlideImageShow.Models;

namespace SlideImageShow.Services
{
    public class PersistentGridCacheService
    {
        private readonly DatabaseService _databaseService;
        private AppSettings _settings;
        /// <summary>
        /// Duplicates are not removed. An id queued twice is processed twice, and the second pass
        /// skips every width because the files just written are newer than the source.
        /// </summary>
        private readonly ConcurrentQueue<long> _imageQueue = new();
        private CancellationTokenSource? _cts;
        private Task? _processingTask;
        private readonly object _lock = new();
        /// <summary>
        /// These are the only widths ever written, read or deleted, and each folder name is the
        /// number followed by "px".
        /// </summary>
        private static readonly int[] TargetWidths = new[] { 240, 480, 640 };
        /// <summary>
        /// Sum of ids enqueued since the queue last ran empty; it is reported as the total in
        /// ProgressChanged and reset to zero by the worker once the queue drains.
        /// </summary>
        private int _totalItemsQueued;

        /// <summary>
        /// Raised on the background task's thread, so UI subscribers must marshal to their own
        /// thread. The arguments are the remaining count, the total since the last drain and
        /// whether any file was written; (0, 0, false) signals that the queue has drained.
        /// </summary>
        public event Action<int /* Rest */, int /* Gesamt */, bool /* Aktualisiert */>? ProgressChanged;

        public PersistentGridCacheService(DatabaseService databaseService, AppSettings settings)
        {
            _databaseService = databaseService;
            _settings = settings;
        }

        public void UpdateSettings(AppSettings settings)
        {
            _settings = settings;
        }

        public void Start()
        {
            lock (_lock)
            {
                // A Start while the task is still running is ignored, while a finished or faulted
                // task is replaced by a new one.
                if (_processingTask != null && !_processingTask.IsCompleted)
                {
                    return;
                }
                LogService.LogGridCache("Starte Grid-Cache-Hintergrundprozess.");
                _cts = new CancellationTokenSource();
                // Because the token is also passed to Task.Run, cancelling before the task starts
                // leaves it cancelled without running.
                _processingTask = Task.Run(() => ProcessQueueAsync(_cts.Token), _cts.Token);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                LogService.LogGridCache("Stoppe Grid-Cache-Hintergrundprozess.");
                // _lock is held during the wait, so a concurrent Start blocks until the old task
                // has fully ended.
                _cts?.Cancel();
                try
                {
                    _processingTask?.Wait(); // bis der Hintergrundprozess wirklich endet: sonst liefe er neben dem nächsten Start weiter
                }
                catch (TaskCanceledException) { } // Dies ist bei der Stornierung zu erwarten
                catch (AggregateException ex) when (ex.InnerExceptions.All(e => e is TaskCanceledException)) { }
                catch (Exception) { }
                _cts?.Dispose();
                _cts = null;
                _processingTask = null;
                LogService.LogGridCache("Grid-Cache-Hintergrundprozess wurde beendet.");
            }
        }

        public void QueueImagesForCaching(IEnumerable<long> imageIds)
        {
            int count = 0;
            foreach (var id in imageIds)
            {
                _imageQueue.Enqueue(id);
                count++;
            }

            if (count > 0)
            {
                Interlocked.Add(ref _totalItemsQueued, count);
                LogService.LogGridCache($"{count} neue Bilder zur Cache-Warteschlange hinzugefügt. Gesamt in Warteschlange: {_imageQueue.Count}.");
            }
        }

        public string? GetCachedImagePath(long imageId, int targetWidth, DateTime lastModified)
        {
            if (string.IsNullOrEmpty(_settings.GridCachePath))
            {
                return null;
            }

            // Picks the nearest width by absolute distance, and OrderBy is stable, so ties go to
            // the earlier entry. For 300 the distances are 60, 180 and 340, giving 240; for 360,
            // widths 240 and 480 tie at 120 and 240 wins.
            int bestWidth = TargetWidths.OrderBy(w => Math.Abs(w - targetWidth)).First();
            var cachePath = Path.Combine(_settings.GridCachePath, $"{bestWidth}px", $"{imageId}.jpg");

            if (File.Exists(cachePath))
            {
                var cacheFileInfo = new FileInfo(cachePath);
                // DateTime comparison ignores Kind, so lastModified must be a UTC time to line up
                // with LastWriteTimeUtc; equal times count as fresh.
                if (cacheFileInfo.LastWriteTimeUtc >= lastModified)
                {
                    LogService.LogGridCache($"Cache-Treffer für Bild-ID {imageId} bei {bestWidth}px gefunden: {cachePath}");
                    return cachePath;
                }
                else
                {
                    // A stale file is only logged here and nothing queues its id, so the worker
                    // rewrites it only after the id is queued again.
                    LogService.LogGridCache($"Cache für Bild-ID {imageId} bei {bestWidth}px ist veraltet (Cache: {cacheFileInfo.LastWriteTimeUtc}, Original: {lastModified}). Wird neu erstellt.");
                }
            }
            else
            {
                LogService.LogGridCache($"Kein Cache für Bild-ID {imageId} bei {bestWidth}px gefunden.");
            }

            return null;
        }

        public void ClearCache()
        {
            if (string.IsNullOrEmpty(_settings.GridCachePath) || !Directory.Exists(_settings.GridCachePath))
            {
                return;
            }

            LogService.LogGridCache($"Leere gesamten Grid-Cache im Verzeichnis: {_settings.GridCachePath}");
            try
            {
                // The recursive delete removes everything under the folder, including files this
                // service did not write, and then recreates the empty root; the worker recreates
                // per-width folders as it needs them.
                Directory.Delete(_settings.GridCachePath, true);
                Directory.CreateDirectory(_settings.GridCachePath);
                LogService.LogGridCache("Cache erfolgreich geleert.");
            }
            catch (Exception ex)
            {
                LogService.LogGridCache($"FEHLER beim Leeren des Grid-Caches: {ex.Message}");
                LogService.WriteTextMessage($"Fehler beim Leeren des Grid-Caches: {ex.Message}");
            }
        }

        public void DeleteCacheForImageIds(IEnumerable<long> imageIds)
        {
            // imageIds is enumerated by Any, Count and the loop, so a lazy sequence runs up to
            // three times; pass a materialised collection.
            if (string.IsNullOrEmpty(_settings.GridCachePath) || !imageIds.Any())
            {
                return;
            }
            
            LogService.LogGridCache($"Lösche Cache-Dateien für {imageIds.Count()} Bild-IDs.");
            int deletedCount = 0;

            foreach (var id in imageIds)
            {
                foreach (var width in TargetWidths)
                {
                    string cachePath = Path.Combine(_settings.GridCachePath, $"{width}px", $"{id}.jpg");
                    if (File.Exists(cachePath))
                    {
                        try
                        {
                            File.Delete(cachePath);
                            // Counts files rather than ids, so each id can add up to three.
                            deletedCount++;
                        }
                        catch (Exception ex)
                        {
                            LogService.LogGridCache($"FEHLER beim Löschen der Cache-Datei {cachePath}: {ex.Message}");
                            LogService.WriteTextMessage($"Fehler beim Löschen der Cache-Datei {cachePath}: {ex.Message}");
                        }
                    }
                }
            }
            LogService.LogGridCache($"{deletedCount} Cache-Dateien wurden gelöscht.");
        }

        private async Task ProcessQueueAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (_imageQueue.IsEmpty)
                {
                    // While idle the loop polls every two seconds. Right after a batch drains, the
                    // exchange returns the old total and resets it, so the completion event fires
                    // once; later idle passes read zero and stay silent.
                    int leftItems = Interlocked.Exchange(ref _totalItemsQueued, 0);
                    if (leftItems > 0)
                    {
                        ProgressChanged?.Invoke(0, 0, false);
                        LogService.LogGridCache("Alle Bilder in der Warteschlange verarbeitet.");
                    }
                    // Cancelling during the delay throws TaskCanceledException out of the loop and
                    // ends the task, and Stop catches that exception.
                    await Task.Delay(2000, token);
                    continue;
                }

                // Covers the queue emptying between the IsEmpty check and the dequeue.
                if (!_imageQueue.TryDequeue(out var imageId)) continue;

                bool cachesUpdated = false;
                LogService.LogGridCache($"Verarbeite Bild-ID {imageId} aus der Warteschlange. Verbleibend: {_imageQueue.Count}.");

                try
                {
                    if (string.IsNullOrEmpty(_settings.GridCachePath)) continue; // ohne Cache-Ordner kein Cache (wie in GetCachedImagePath)
                    var slideItem = await _databaseService.GetSlideItemByIdAsync(imageId);
                    // Each continue inside the try still runs the finally, so skipped ids also
                    // restore the thread priority and raise ProgressChanged.
                    if (slideItem == null || !File.Exists(slideItem.Path))
                    {
                        LogService.LogGridCache($" -> Bild-ID {imageId} übersprungen: Element nicht in DB gefunden oder Datei existiert nicht.");
                        continue;
                    }

                    var originalFile = new FileInfo(slideItem.Path);
                    Thread.CurrentThread.Priority = ThreadPriority.BelowNormal; // nur das Kodieren (ohne await) läuft gedrosselt, siehe finally

                    foreach (var targetWidth in TargetWidths)
                    {
                        if (token.IsCancellationRequested)
                        {
                            // Breaking here leaves the remaining widths unwritten; the id has
                            // already been dequeued and is not put back.
                            break;
                        }

                        var widthDir = Path.Combine(_settings.GridCachePath, $"{targetWidth}px");
                        Directory.CreateDirectory(widthDir);
                        var cachePath = Path.Combine(widthDir, $"{imageId}.jpg");

                        bool createCache = true;
                        if (File.Exists(cachePath))
                        {
                            var cacheFileInfo = new FileInfo(cachePath);
                            // A file whose write time equals or follows the source's is kept, and
                            // editing the source later makes every width stale.
                            if (cacheFileInfo.LastWriteTimeUtc >= originalFile.LastWriteTimeUtc)
                            {
                                createCache = false;
                            }
                        }

                        if (createCache)
                        {
                            cachesUpdated = true;
                            LogService.LogGridCache($" -> Erstelle/Aktualisiere Cache für Bild-ID {imageId} bei {targetWidth}px.");
                            var bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.UriSource = new Uri(slideItem.Path);
                            // Decodes directly at the target width, with the height following the
                            // aspect ratio, and OnLoad releases the source file before encoding
                            // starts.
                            bitmap.DecodePixelWidth = targetWidth;
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();
                            bitmap.Freeze();

                            // Cache files use quality 85, while the error-log thumbnails use the
                            // encoder's default.
                            var encoder = new JpegBitmapEncoder { QualityLevel = 85 };
                            encoder.Frames.Add(BitmapFrame.Create(bitmap));

                            // FileMode.Create truncates a stale file in place rather than deleting
                            // it first.
                            using (var fileStream = new FileStream(cachePath, FileMode.Create))
                            {
                                encoder.Save(fileStream);
                            }
                            LogService.LogGridCache($" -> Cache für Bild-ID {imageId} bei {targetWidth}px erfolgreich erstellt: {cachePath}");
                        }
                        else
                        {
                            LogService.LogGridCache($" -> Cache für Bild-ID {imageId} bei {targetWidth}px ist aktuell. Überspringe.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure stops only the remaining widths of this id, and the loop carries
                    // on with the next queued id.
                    LogService.LogGridCache($" -> FEHLER bei der Cache-Erstellung für Bild-ID {imageId}: {ex.Message}");
                    LogService.WriteTextMessage($"Fehler beim Erstellen des Grid-Cache für Bild-ID {imageId}: {ex.Message}");
                }
                finally
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Normal; // Pool-Thread nicht gedrosselt zurückgeben
                    ProgressChanged?.Invoke(_imageQueue.Count, _totalItemsQueued, cachesUpdated);
                }
            }
        }
    }
}
