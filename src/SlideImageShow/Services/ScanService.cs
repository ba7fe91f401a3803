/*
 * Scans folders for image files, turns each into a SlideItem with pixel size and metadata, and
 * saves the results in the database in batches. LoadSlidesAsync first tries the database cache. On
 * a hit it hands the cached list over at once. Otherwise it reads folders lazily through
 * GetAccessibleFiles and processes each batch of files in parallel: a RAW reader for RAW files,
 * otherwise a WPF size probe plus ReadMetadataSafe. It then upserts the batch, queues grid caching
 * and stores RAW previews by database Id. Metadata comes from a sidecar XMP file first, and
 * EXIF/IPTC fill whatever is still empty. The class shares static state: a lazily created
 * DatabaseService, the cached Extract MethodInfo, and a concurrent path-to-preview dictionary that
 * workers fill and the batch loop empties.
 */
using ImageMagick;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Iptc;
using MetadataExtractor.Formats.Xmp;
using SlideImageShow.Models;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using MagickGeometry = ImageMagick.MagickGeometry;
using Directory = MetadataExtractor.Directory;
using System.Linq;

namespace SlideImageShow.Services
{
    public static class ScanService
    {
        /// <summary>
        /// While fewer than 100 slides have been read, batches of 20 files are used so the first
        /// results arrive quickly; after that batches hold 250. If all files succeed, five small
        /// batches (5 × 20 = 100) lead to the large size.
        /// </summary>
        private const int QuickStartTarget = 100;
        private const int SmallBatchSize = 20;
        private const int LargeBatchSize = 250;
        /// <summary>
        /// Created on the first LoadSlidesAsync call by ??= and reused by every later scan.
        /// </summary>
        private static DatabaseService? _db;

        // ===================== Robuste XMP-Unterstützung =====================
        // Statt statisch XmpReader.Extract(file, dirs) zu referenzieren (CS0117 bei älteren Versionen),
        // ermitteln wir die passende Methode zur Laufzeit per Reflection.

        // Cached XMP Extraktions-Methode (Reflection Gecached)
        private static MethodInfo? _xmpExtractMethod;

        /// <summary>
        /// Only public instance methods named Extract are considered. Any overload whose first
        /// parameter is byte[] and that has at least three parameters is preferred. Failing that, a
        /// two-parameter overload taking a Stream first is used. Otherwise a MissingMethodException
        /// is thrown, which ExtractXmp catches before falling back to XML parsing. When several
        /// overloads match, the first one reflection returns is taken.
        /// </summary>
        private static MethodInfo GetXmpExtractMethod()
        {
            if (_xmpExtractMethod is not null)
                return _xmpExtractMethod;

            var candidates = typeof(XmpReader)
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "Extract")
                .ToList();

            // Bevorzugt: Extract(byte[], int, int, List<Directory>)
            var withDirsFromBytes = candidates.FirstOrDefault(m =>
            {
                var ps = m.GetParameters();
                // Three or more parameters pass here, but ExtractXmp only handles exactly three or
                // four and throws for any other count.
                return ps.Length >= 3 && ps[0].ParameterType == typeof(byte[]);
            });
            if (withDirsFromBytes is not null)
            {
                _xmpExtractMethod = withDirsFromBytes;
                return _xmpExtractMethod;
            }

            // Fallback: Extract(Stream, List<Directory>)
            var withDirsFromStream = candidates.FirstOrDefault(m =>
            {
                var ps = m.GetParameters();
                return ps.Length == 2 && typeof(Stream).IsAssignableFrom(ps[0].ParameterType);
            });
            if (withDirsFromStream is not null)
            {
                _xmpExtractMethod = withDirsFromStream;
                return _xmpExtractMethod;
            }

            throw new MissingMethodException("Keine passende XmpReader.Extract-Methode gefunden.");
        }

        // XML-Fallback für XMP (falls Extract() nichts liefert)
        private static Dictionary<string, string> ParseXmpXmlProperties(string xmpPath)
        {
            // Keys ignore case, so lookups such as "tiff:Model" match however the key was cased.
            var props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // XDocument.Load throws on a missing or malformed file, so every caller wraps this
            // method in try/catch.
            var doc = XDocument.Load(xmpPath);

            // Häufige Namespaces
            XNamespace rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
            XNamespace dc = "http://purl.org/dc/elements/1.1/";
            XNamespace xmp = "http://ns.adobe.com/xap/1.0/";
            XNamespace tiff = "http://ns.adobe.com/tiff/1.0/";
            XNamespace aux = "http://ns.adobe.com/exif/1.0/aux/";

            // 1) dc:subject (rdf:Bag -> rdf:li)
            var subject = doc.Descendants(dc + "subject").FirstOrDefault();
            if (subject is not null)
            {
                // All rdf:li values under the first dc:subject are trimmed, empty ones are
                // dropped, and the rest are joined with ", ". For example "Beach", " ", "Sunset "
                // give "Beach, Sunset", which ReadMetadataSafe later splits again on ',' and ';'.
                var items = subject.Descendants(rdf + "li")
                                   .Select(li => (li.Value ?? "").Trim())
                                   .Where(v => !string.IsNullOrEmpty(v))
                                   .ToList();
                if (items.Count > 0)
                    props["dc:subject"] = string.Join(", ", items);
            }

            // 2) xmp:Rating
            var rating = doc.Descendants(xmp + "Rating").FirstOrDefault()?.Value?.Trim();
            if (!string.IsNullOrEmpty(rating))
                props["xmp:Rating"] = rating;

            // 3) tiff:Model
            var model = doc.Descendants(tiff + "Model").FirstOrDefault()?.Value?.Trim();
            if (!string.IsNullOrEmpty(model))
                props["tiff:Model"] = model!;

            // 4) aux:Lens
            var lens = doc.Descendants(aux + "Lens").FirstOrDefault()?.Value?.Trim();
            if (!string.IsNullOrEmpty(lens))
                props["aux:Lens"] = lens!;

            return props;
        }

        /// <summary>
        /// Puts the dictionary into a new XmpDirectory by writing it, through reflection, into a
        /// non-public instance field named _properties. If no such field exists, the directory is
        /// still added, but without these values.
        /// </summary>
        private static void AddXmpDirectoryFromProperties(List<Directory> dirs, Dictionary<string, string> props)
        {
            var xDir = new XmpDirectory();
            // Falls Version GetXmpProperties() nicht hat, setzen wir das private Feld per Reflection:
            var fi = typeof(XmpDirectory).GetField("_properties", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fi is not null)
            {
                fi.SetValue(xDir, props);
                dirs.Add(xDir);
            }
            else
            {
                // Falls Feldname sich je geändert hätte, wird der Directory-Eintrag dennoch geliefert.
                dirs.Add(xDir);
            }
        }

        /// <summary>
        /// Liest XMP-Daten robust:
        /// 1) XmpReader.Extract (verschiedene Varianten via Reflection)
        /// 2) Fallback: XML-Parsing der XMP-Datei
        /// </summary>
        private static void ExtractXmp(string xmpPath, List<Directory> dirs)
        {
            try
            {
                var reader = new XmpReader();
                // Throws MissingMethodException when no overload fits; the catch below then logs
                // it and runs the XML fallback.
                var mi = GetXmpExtractMethod();
                var ps = mi.GetParameters();

                // Versuche Variante mit bytes + dirs
                if (ps.Length >= 3 && ps[0].ParameterType == typeof(byte[]))
                {
                    // Reads the whole sidecar into memory and passes it with start 0 and its full
                    // length.
                    var bytes = File.ReadAllBytes(xmpPath);
                    if (ps.Length == 3)
                    {
                        // Extract(byte[] data, int start, int length) liefert das gelesene XmpDirectory zurück
                        if (mi.Invoke(reader, new object[] { bytes, 0, bytes.Length }) is XmpDirectory xmpDirectory)
                            dirs.Add(xmpDirectory);
                        // XML-Fallback nur, wenn die native Extraktion nichts liefert
                        if (!dirs.OfType<XmpDirectory>().Any(d => d.GetXmpProperties().Count > 0))
                        {
                            var props = ParseXmpXmlProperties(xmpPath);
                            if (props.Count > 0)
                                AddXmpDirectoryFromProperties(dirs, props);
                        }
                    }
                    else if (ps.Length == 4)
                    {
                        // Extract(byte[] data, int start, int length, List<Directory> dirs)
                        mi.Invoke(reader, new object[] { bytes, 0, bytes.Length, dirs });
                        // Unlike the three-parameter branch, the fallback here runs only when no
                        // XmpDirectory was added at all; an added but empty directory keeps it
                        // from running.
                        var anyXmp = dirs.OfType<XmpDirectory>().Any();
                        if (!anyXmp)
                        {
                            var props = ParseXmpXmlProperties(xmpPath);
                            if (props.Count > 0)
                                AddXmpDirectoryFromProperties(dirs, props);
                        }
                    }
                    else
                    {
                        // Reached for byte[] overloads with five or more parameters; the catch
                        // below turns this into an XML parse.
                        throw new InvalidOperationException("Unbekannte Extract(byte[]) Signatur.");
                    }
                }
                else
                {
                    // Sonderfall: erste Parameter ist Stream?
                    if (ps.Length == 2 && typeof(Stream).IsAssignableFrom(ps[0].ParameterType))
                    {
                        // The stream stays open until the end of this block, after Invoke has
                        // returned.
                        using var fs = File.OpenRead(xmpPath);
                        // Exceptions thrown inside Extract arrive through MethodInfo.Invoke
                        // wrapped in a TargetInvocationException, so the logged message is the
                        // wrapper's message.
                        mi.Invoke(reader, new object[] { fs, dirs });
                        var anyXmp = dirs.OfType<XmpDirectory>().Any();
                        if (!anyXmp)
                        {
                            var props = ParseXmpXmlProperties(xmpPath);
                            if (props.Count > 0)
                                AddXmpDirectoryFromProperties(dirs, props);
                        }
                    }
                    else
                    {
                        // Unbekannte Signatur -> XML-Fallback
                        var props = ParseXmpXmlProperties(xmpPath);
                        if (props.Count > 0)
                            AddXmpDirectoryFromProperties(dirs, props);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged under the sidecar path, and one more XML parse is attempted.
                // If that also fails, a second log entry is written and the list keeps whatever
                // was added before the failure.
                LogService.WriteError($"Fehler beim Lesen der XMP-Datei '{xmpPath}': {ex.Message}", xmpPath);
                // Auch hier noch XML-Fallback versuchen:
                try
                {
                    var props = ParseXmpXmlProperties(xmpPath);
                    if (props.Count > 0)
                        AddXmpDirectoryFromProperties(dirs, props);
                }
                catch (Exception ex2)
                {
                    LogService.WriteError($"XMP-XML-Parsing fehlgeschlagen: {ex2.Message}", xmpPath);
                }
            }
        }

        /// <summary>
        /// Callbacks for a filesystem scan run on a thread-pool thread inside Task.Run. On a cache
        /// hit they run on the context that awaited the cache lookup. onScanCompleted fires on a
        /// cache hit, after a cancelled loop and after a finished scan.
        /// </summary>
        public static async Task LoadSlidesAsync(
            AppSettings settings,
            IEnumerable<string> folders,
            bool includeSubfolders,
            Action<List<SlideItem>> onBatchProcessed,
            Action onScanCompleted,
            CancellationToken token,
            PersistentGridCacheService persistentGridCacheService,
            Action<ScanProgressReport>? onProgressReported = null,
            bool forceRescan = false)
        {
            // folders is enumerated here, again for the cache lookup, for the hash and for the
            // file walk, so it must yield the same paths each time.
            LogService.LogFolderScan($"Scan gestartet für {folders.Count()} Ordner. Unterordner: {includeSubfolders}.");
            _db ??= new DatabaseService();
            // Clears previews left over from an earlier scan, such as one cancelled before its
            // batch was drained, so they cannot be written during this scan.
            _tempPreviewCache.Clear();

            // "Neu einlesen" und RAW-Umschaltung: ohne Cache-Prüfung direkt ins Dateisystem
            var (isCacheHit, cachedSlides) = forceRescan ? (false, new List<SlideItem>()) : await _db.TryLoadSlidesFromCacheAsync(folders, includeSubfolders);

            // An empty cached list counts as a miss and falls through to the filesystem scan.
            if (isCacheHit && cachedSlides.Any())
            {
                LogService.LogFolderScan($"Cache-Treffer: {cachedSlides.Count} Bilder aus der Datenbank geladen.");
                onProgressReported?.Invoke(new ScanProgressReport(ScanType.FromCache, cachedSlides.Count, cachedSlides.Count, 0, cachedSlides.Count));
                // On a cache hit the whole cached list is passed as a single batch, and all of its
                // Ids are queued for grid caching at once.
                onBatchProcessed(cachedSlides);
                persistentGridCacheService.QueueImagesForCaching(cachedSlides.Select(s => s.Id));
                onScanCompleted();
                LogService.LogFolderScan("Scan durch Cache-Treffer beendet.");
                return;
            }

            LogService.LogFolderScan("Kein gültiger Cache-Eintrag gefunden. Starte Dateisystem-Scan.");
            // If the token is already cancelled when Task.Run is called, the delegate does not
            // run, the await throws TaskCanceledException, and onScanCompleted is not called.
            await Task.Run(async () =>
            {
                if (_db == null) return;

                var totalFoundSlides = new ConcurrentBag<SlideItem>();
                int processedCount = 0;
                int totalNewlyScanned = 0;
                int totalAlreadyInDb = 0;
                // A new cache entry is created before any file is read. FinalizeCacheEntryAsync is
                // called only at the end of a scan that was not cancelled.
                string foldersHash = DatabaseService.ComputeFoldersHash(folders);
                long cacheId = await _db.CreateCacheEntryAsync(foldersHash, includeSubfolders);
                LogService.LogFolderScan($"Neuen Cache-Eintrag mit ID {cacheId} für Hash {foldersHash} erstellt.");
                onProgressReported?.Invoke(new ScanProgressReport(ScanType.FromFileSystem, -1, 0, 0, 0));

                // Lazy: folders are read only as the batch loop pulls files, so scanning starts
                // before the whole tree is known.
                var allFiles = GetAccessibleFiles(folders, includeSubfolders, token, settings.EnableRawSupport);
                // One enumerator is shared by all batches, so each batch continues where the
                // previous one stopped.
                using var fileEnumerator = allFiles.GetEnumerator();

                LogService.LogFolderScan("Dateiliste wird erstellt...");

                while (!token.IsCancellationRequested)
                {
                    // For example, after three batches of 20 processedCount is 60 and the next
                    // batch is still 20; once it reaches 100 or more, every batch takes up to 250.
                    var currentBatchSize = (processedCount < QuickStartTarget) ? SmallBatchSize : LargeBatchSize;
                    var fileBatch = new List<string>();
                    try
                    {
                        // An IO error while iterating a folder surfaces from MoveNext. The catch
                        // then drops the partly filled batch and leaves the loop, and the scan is
                        // still finalized with the earlier batches.
                        while (fileBatch.Count < currentBatchSize && fileEnumerator.MoveNext())
                        {
                            fileBatch.Add(fileEnumerator.Current);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogService.LogFolderScan($"FEHLER beim Erstellen der Dateiliste: {ex.Message}");
                        break;
                    }

                    // An empty batch means the enumerator is used up; this is the normal end of
                    // the loop.
                    if (!fileBatch.Any())
                    {
                        LogService.LogFolderScan("Keine weiteren Dateien gefunden. Beende Batch-Verarbeitung.");
                        break;
                    }

                    LogService.LogFolderScan($"Verarbeite Batch mit {fileBatch.Count} Dateien. Gesamt verarbeitet bisher: {processedCount}.");

                    // ConcurrentBag keeps no order, so items in a batch do not follow file order.
                    var slideItemBatch = new ConcurrentBag<SlideItem>();

                    // === Parallelität aus den Einstellungen (MaxScanParallelism) ===
                    var parallelOptions = new ParallelOptions()
                    {
                        CancellationToken = token,
                        MaxDegreeOfParallelism = settings.MaxScanParallelism
                    };

                    try
                    {
                        Parallel.ForEach(fileBatch, parallelOptions, file =>
                        {
                            LogService.LogFolderScan($"Beginne Verarbeitung von: {file}");
                            // Each file has its own try/catch, so a failing file is only logged
                            // and left out of the batch while the others continue.
                            try
                            {
                                SlideItem slideItem;
                                byte[]? thumbnailBytes = null;

                                string ext = Path.GetExtension(file).ToLowerInvariant();

                                var rawExts = new HashSet<string> { ".cr2", ".cr3", ".nef", ".arw", ".orf", ".raf", ".dng", ".rw2" };

                                // RAW handling applies only when RAW support is on and the
                                // lower-cased extension is in this list; otherwise even these
                                // extensions take the standard path.
                                if (settings.EnableRawSupport && rawExts.Contains(ext))
                                {
                                    LogService.LogFolderScan($" -> RAW-Modus für '{file}'.");
                                    (slideItem, thumbnailBytes) = ReadRawDataWithPreview(file);
                                }
                                else
                                {
                                    LogService.LogFolderScan($" -> Standard-Modus für '{file}'.");
                                    var fileInfo = new FileInfo(file);
                                    // Returns (0, 0) when the WPF decoder cannot read the file.
                                    var (width, height) = ReadPixelSizeFast(file);
                                    var (shotDate, camera, lens, focal, keywords, orientation) = ReadMetadataSafe(file);

                                    slideItem = new SlideItem
                                    {
                                        Path = file,
                                        FileSizeBytes = fileInfo.Length,
                                        PixelSize = (width, height),
                                        Taken = shotDate,
                                        Camera = camera,
                                        Lens = lens,
                                        FocalLength = focal,
                                        Keywords = keywords ?? new List<string>(),
                                        Orientation = orientation
                                    };
                                }

                                LogService.LogFolderScan($" -> Metadaten für '{file}' extrahiert: Kamera='{slideItem.Camera}', Datum='{slideItem.Taken}', Keywords='{string.Join(",", slideItem.Keywords)}'");

                                slideItemBatch.Add(slideItem);

                                // Only the RAW path produces preview bytes. They are kept by file
                                // path until the database Id is known further below.
                                if (thumbnailBytes != null)
                                    _tempPreviewCache.TryAdd(slideItem.Path, thumbnailBytes);
                            }
                            catch (Exception ex)
                            {
                                LogService.LogFolderScan($"FEHLER bei der Verarbeitung der Datei '{file}': {ex.Message}");
                                LogService.WriteError($"Fehler bei Datei: {ex.Message}", file);
                            }
                        });
                    }
                    catch (OperationCanceledException) { } // Abbruch während des Batches: wird direkt darunter geordnet beendet

                    if (token.IsCancellationRequested)
                    {
                        LogService.LogFolderScan("Scan wurde abgebrochen.");
                        break;
                    }

                    // Copies the bag so the same item list is used for the totals, the upsert and
                    // the callback.
                    var processedBatch = slideItemBatch.ToList();
                    foreach (var item in processedBatch) totalFoundSlides.Add(item);

                    var (newCount, updatedCount) = await _db.UpsertImageBatchAsync(processedBatch);
                    LogService.LogFolderScan($"Batch in DB geschrieben: {newCount} neu, {updatedCount} aktualisiert.");
                    totalNewlyScanned += newCount;
                    totalAlreadyInDb += updatedCount;

                    // The batch is read back by path to get the database Ids used by the grid
                    // cache and the thumbnail table.
                    var itemsWithIds = await _db.GetSlideItemsByPathsAsync(processedBatch.Select(i => i.Path));
                    persistentGridCacheService.QueueImagesForCaching(itemsWithIds.Select(i => i.Id));

                    // Previews are matched by path to the returned items and removed as they are
                    // written. A preview whose path is not returned stays until the next scan
                    // clears the dictionary.
                    if (_tempPreviewCache.Any())
                    {
                        foreach (var item in itemsWithIds)
                        {
                            if (_tempPreviewCache.TryRemove(item.Path, out var previewBytes))
                            {
                                await _db.UpsertThumbnailAsync(item.Id, previewBytes);
                            }
                        }
                    }

                    onBatchProcessed(processedBatch);
                    // Only files that were read successfully are counted, so failing files keep
                    // the small batch size in effect longer.
                    processedCount += processedBatch.Count;
                    onProgressReported?.Invoke(new ScanProgressReport(ScanType.FromFileSystem, -1, processedCount, totalNewlyScanned, totalAlreadyInDb));

                    // The pause applies only between large batches, so the quick-start batches run
                    // without delay.
                    if (currentBatchSize == LargeBatchSize && settings.ScanInterBatchDelayMs > 0)
                    {
                        // SuppressThrowing makes a cancelled delay return without an exception;
                        // the while condition then sees the token and ends the loop.
                        await Task.Delay(settings.ScanInterBatchDelayMs, token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing); // Abbruch: Schleife endet geordnet
                    }
                }

                // After cancellation the caller is still told the scan ended, but the cache entry
                // is not finalized and no final progress report is sent.
                if (token.IsCancellationRequested)
                {
                    onScanCompleted();
                    return;
                }

                LogService.LogFolderScan($"Finalisiere Cache-Eintrag {cacheId} mit insgesamt {totalFoundSlides.Count} Bildern.");
                // Finalizes the entry with every item read in this scan, across all batches.
                await _db.FinalizeCacheEntryAsync(cacheId, totalFoundSlides.ToList());

                onProgressReported?.Invoke(new ScanProgressReport(ScanType.FromFileSystem, totalFoundSlides.Count, totalFoundSlides.Count, totalNewlyScanned, totalAlreadyInDb));
                onScanCompleted();
                LogService.LogFolderScan($"Scan erfolgreich beendet.");

            }, token);
        }

        /// <summary>
        /// Lazy, depth-first walk: the matching files directly in a folder come first, then each
        /// subfolder in turn. Files are matched by comparing the lower-cased extension, dot
        /// included, with the allowed set. A folder that cannot be opened or listed is skipped.
        /// </summary>
        private static IEnumerable<string> GetAccessibleFiles(IEnumerable<string> paths, bool recurse, CancellationToken token, bool includeRaw)
        {
            var allowedExtensions = SlideImageShow.Models.ImageFormats.GetExtensionsWithDot(includeRaw);

            foreach (var path in paths)
            {
                if (token.IsCancellationRequested) yield break;

                var files = Enumerable.Empty<string>();
                // yield return may not appear inside a try block that has a catch clause, so the
                // query is built inside the try and iterated outside it. Errors raised during that
                // iteration are therefore not caught here and reach the caller's MoveNext.
                try
                {
                    files = System.IO.Directory.EnumerateFiles(path)
                                     .Where(f => allowedExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()));
                }
                catch (Exception) { continue; }

                foreach (var f in files)
                {
                    if (token.IsCancellationRequested) yield break;
                    yield return f;
                }

                if (recurse)
                {
                    var subDirs = Enumerable.Empty<string>();
                    try
                    {
                        subDirs = System.IO.Directory.EnumerateDirectories(path);
                    }
                    catch (Exception) { continue; }

                    foreach (var subDir in subDirs)
                    {
                        // Each subfolder is a new call with a single path, so its errors are
                        // skipped on their own without ending the walk of its siblings.
                        foreach (var f in GetAccessibleFiles(new[] { subDir }, true, token, includeRaw))
                        {
                            yield return f;
                        }
                    }
                }
            }
        }

        private static (int Width, int Height) ReadPixelSizeFast(string path)
        {
            try
            {
                using var fs = File.OpenRead(path);
                // BitmapCacheOption.OnLoad makes the decoder load the image while the stream is
                // still open, so disposing the stream afterwards is allowed. The size is taken
                // from the first frame only.
                var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(
                    fs,
                    System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile,
                    System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                var frame = decoder.Frames[0];
                return (frame.PixelWidth, frame.PixelHeight);
            }
            catch (Exception ex)
            {
                LogService.WriteError($"Bildgröße konnte nicht gelesen werden: {ex.Message}", path);
                // Any failure is logged and reported as (0, 0) instead of being thrown.
                return (0, 0);
            }
        }

        /// <summary>
        /// Fills values in a fixed order. The sidecar XMP supplies keywords, camera and lens. EXIF
        /// then fills only the fields still null, including the shot date, which comes only from
        /// EXIF. IPTC keywords are used only when XMP gave none. For "a/photo.jpg" the sidecar
        /// looked for is "a/photo.xmp". If anything escapes, every field, keywords included, comes
        /// back null.
        /// </summary>
        private static (DateTime? shotDate, string? camera, string? lens, string? focal, List<string> keywords, string? orientation) ReadMetadataSafe(string path)
        {
            try
            {
                DateTime? shotDate = null;
                string? camera = null;
                string? lens = null;
                string? focal = null;
                string? orientation = null;
                var keywords = new List<string>();

                // 1) XMP-Begleit-Datei lesen (falls vorhanden)
                var xmpPath = Path.ChangeExtension(path, ".xmp");
                if (File.Exists(xmpPath))
                {
                    LogService.LogFolderScan($" -> XMP-Datei gefunden: {xmpPath}");
                    var xmpDirs = new List<Directory>();
                    ExtractXmp(xmpPath, xmpDirs);

                    // Properties abholen: nativer Weg oder Fallback
                    var xmpProperties = xmpDirs.OfType<XmpDirectory>().FirstOrDefault()?.GetXmpProperties();

                    if (xmpProperties is not null && xmpProperties.Count > 0)
                    {
                        // nativ je Eintrag "dc:subject[1]", "dc:subject[2]" ...; im XML-Fallback ein Wert "dc:subject"
                        var xmpKeywords = string.Join(", ", xmpProperties.Where(p => p.Key == "dc:subject" || p.Key.StartsWith("dc:subject[")).Select(p => p.Value));
                        if (!string.IsNullOrWhiteSpace(xmpKeywords))
                        {
                            keywords.AddRange(xmpKeywords.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
                            LogService.LogFolderScan($" -> XMP-Stichwörter (via Properties): {xmpKeywords}");
                        }
                        if (string.IsNullOrEmpty(camera) && xmpProperties.TryGetValue("tiff:Model", out var model) && !string.IsNullOrWhiteSpace(model))
                            camera = model;

                        if (string.IsNullOrEmpty(lens) && xmpProperties.TryGetValue("aux:Lens", out var xmpLens) && !string.IsNullOrWhiteSpace(xmpLens))
                            lens = xmpLens;
                    }
                    else
                    {
                        // XML-Fallback (eine fehlerhafte XMP-Datei hat ExtractXmp bereits protokolliert; EXIF/IPTC werden trotzdem gelesen)
                        Dictionary<string, string> props;
                        try { props = ParseXmpXmlProperties(xmpPath); }
                        catch (Exception) { props = new Dictionary<string, string>(); }
                        if (props.TryGetValue("dc:subject", out var xmpKeywords2) && !string.IsNullOrWhiteSpace(xmpKeywords2))
                        {
                            keywords.AddRange(xmpKeywords2.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
                            LogService.LogFolderScan($" -> XMP-Stichwörter (via XML-Fallback): {xmpKeywords2}");
                        }
                        if (string.IsNullOrEmpty(camera) && props.TryGetValue("tiff:Model", out var model2) && !string.IsNullOrWhiteSpace(model2))
                            camera = model2;

                        if (string.IsNullOrEmpty(lens) && props.TryGetValue("aux:Lens", out var xmpLens2) && !string.IsNullOrWhiteSpace(xmpLens2))
                            lens = xmpLens2;
                    }
                }

                // 2) EXIF / IPTC aus dem Bild lesen
                IReadOnlyList<Directory> directories;
                // Errors here are caught separately so that XMP values already read survive an
                // image format the metadata reader rejects.
                try { directories = ImageMetadataReader.ReadMetadata(path); }
                catch (Exception ex)
                {
                    // Format vom Metadatenleser abgelehnt: die XMP-Daten bleiben erhalten
                    LogService.WriteError($"Metadatenanalyse fehlgeschlagen: {ex.Message}", path);
                    directories = new List<Directory>();
                }

                var subIfd = directories.OfType<ExifSubIfdDirectory>().FirstOrDefault();
                var ifd0 = directories.OfType<ExifIfd0Directory>().FirstOrDefault();

                if (shotDate == null && subIfd != null && subIfd.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out var dateTimeOriginal)) shotDate = dateTimeOriginal;
                // ??= keeps the XMP camera and lens over EXIF whenever the sidecar supplied them.
                camera ??= ifd0?.GetDescription(ExifDirectoryBase.TagModel);
                // Takes the description of the first tag, in directory order, whose name contains
                // "lens" in any case, whichever lens-related tag that happens to be.
                lens ??= directories.SelectMany(d => d.Tags).FirstOrDefault(t => t.Name.ToLower().Contains("lens"))?.Description;
                focal ??= subIfd?.GetDescription(ExifDirectoryBase.TagFocalLength);
                orientation ??= ifd0?.GetDescription(ExifDirectoryBase.TagOrientation);

                if (!keywords.Any())
                {
                    // IPTC keywords are added as they are, without splitting on commas or
                    // semicolons.
                    var iptcKeywords = directories.OfType<IptcDirectory>().FirstOrDefault()?.GetStringArray(IptcDirectory.TagKeywords)?.ToList();
                    if (iptcKeywords != null)
                        keywords.AddRange(iptcKeywords);
                }

                // Distinct removes only exact, case-sensitive duplicates, such as the same keyword
                // given by XMP twice.
                return (shotDate, camera, lens, focal, keywords.Distinct().ToList(), orientation);
            }
            catch (Exception ex)
            {
                LogService.WriteError($"Metadatenanalyse fehlgeschlagen: {ex.Message}", path);
                return (null, null, null, null, null, null);
            }
        }

        /// <summary>
        /// Opens the RAW file with Magick.NET to get its size, orientation and a WebP preview, then
        /// reads the other metadata through ReadMetadataSafe. If Magick.NET throws, it falls back
        /// to the same readers as the standard path.
        /// </summary>
        private static (SlideItem slideItem, byte[]? previewData) ReadRawDataWithPreview(string path)
        {
            var rawFileInfo = new FileInfo(path);
            byte[]? previewData = null;
            SlideItem slideItem;
            int width = 0, height = 0;
            string? orientation = null;

            try
            {
                LogService.LogFolderScan($" -> Lese RAW mit ImageMagick...");
                
                var readSettings = new MagickReadSettings();
                // These read options are registered under the Dng format key of the read settings.
                readSettings.SetDefine(MagickFormat.Dng, "use-preview", "true");
                readSettings.SetDefine(MagickFormat.Dng, "use-camera-wb", "true");

                using (var image = new MagickImage(path, readSettings))
                {
                    // Magick.NET reports the base size as unsigned values, which are cast to int
                    // for PixelSize.
                    width = (int)image.BaseWidth;
                    height = (int)image.BaseHeight;
                    // Orientation here is the Magick.NET enum name, while the standard path stores
                    // the MetadataExtractor description text, so the two paths produce differently
                    // worded orientation strings.
                    orientation = image.Orientation.ToString();
                    LogService.LogFolderScan($" -> ImageMagick: Dimensionen={width}x{height}, Orientierung={orientation}");

                    var exifProfile = image.GetExifProfile();
                    if (exifProfile != null)
                    {
                        // The embedded EXIF thumbnail, when there is one, is re-encoded as WebP.
                        using (var thumb = exifProfile.CreateThumbnail())
                        {
                            if (thumb != null)
                                previewData = thumb.ToByteArray(MagickFormat.WebP);
                        }
                    }

                    if (previewData == null)
                    {
                        using (var thumbImage = image.Clone())
                        {
                            // Without an embedded thumbnail, a clone is scaled to fit within
                            // 400×400 with its aspect ratio kept. For example, 6000×4000 becomes
                            // about 400×267.
                            thumbImage.Resize(new MagickGeometry(400, 400) { IgnoreAspectRatio = false });
                            previewData = thumbImage.ToByteArray(MagickFormat.WebP);
                            LogService.LogFolderScan($" -> ImageMagick: Keine eingebettete Vorschau gefunden, neue erstellt.");
                        }
                    }
                    else
                    {
                        LogService.LogFolderScan($" -> ImageMagick: Eingebettete Vorschau extrahiert.");
                    }
                }

                LogService.LogFolderScan($" -> Lese Metadaten mit MetadataExtractor...");
                // The orientation returned here is discarded in favour of the one Magick.NET
                // reported.
                var (shotDate, camera, lens, focal, keywords, _) = ReadMetadataSafe(path);

                slideItem = new SlideItem
                {
                    Path = path,
                    FileSizeBytes = rawFileInfo.Length,
                    Taken = shotDate,
                    Camera = camera,
                    Lens = lens,
                    FocalLength = focal,
                    PixelSize = (width, height),
                    Orientation = orientation,
                    Keywords = keywords ?? new List<string>()
                };
            }
            catch (Exception ex)
            {
                // previewData keeps any bytes produced before the failure, so a fallback item can
                // still come with a preview.
                LogService.LogFolderScan($" -> FEHLER bei RAW-Verarbeitung (Magick.NET): {ex.Message}. Nutze Fallback.");
                LogService.WriteError($"RAW-Verarbeitung (Magick.NET) fehlgeschlagen: {ex.Message}", path);

                var (fallbackWidth, fallbackHeight) = ReadPixelSizeFast(path);
                var (shotDate, camera, lens, focal, fallbackKeywords, fallbackOrientation) = ReadMetadataSafe(path);

                slideItem = new SlideItem
                {
                    Path = path,
                    FileSizeBytes = rawFileInfo.Length,
                    PixelSize = (fallbackWidth, fallbackHeight),
                    Taken = shotDate,
                    Camera = camera,
                    Lens = lens,
                    FocalLength = focal,
                    Keywords = fallbackKeywords ?? new List<string>(),
                    Orientation = fallbackOrientation
                };
            }

            return (slideItem, previewData);
        }

        /// <summary>
        /// Maps file path to WebP preview bytes. Parallel workers add to it, the batch loop removes
        /// entries once database Ids are known, and each scan clears it at the start. Being static,
        /// it is shared by overlapping scans.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte[]> _tempPreviewCache = new();
    }
}
