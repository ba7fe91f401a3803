using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using SlideImageShow.Models;

namespace SlideImageShow.Services
{
    /// <summary>
    /// Lädt Bilder im Hintergrund, verkleinert sie schon beim Dekodieren auf die Zielgröße,
    /// stellt sie nach ihrer Orientierung aufrecht und hält die zuletzt benutzten Bilder im Speicher (LRU).
    /// Alle Ergebnisse sind eingefroren und damit auf jedem Thread verwendbar.
    /// </summary>
    public class ImageLoader
    {
        private const int MaxGridCacheWidth = 640;

        private readonly int _maxItems;
        private readonly long _maxBytes;
        private readonly PersistentGridCacheService _gridCache;
        private readonly object _cacheLock = new();
        private readonly LinkedList<(string Key, BitmapSource Image, long Bytes)> _lru = new();
        private readonly Dictionary<string, LinkedListNode<(string Key, BitmapSource Image, long Bytes)>> _cache = new();
        private long _cachedBytes;

        public ImageLoader(int maxItems, long maxBytes, PersistentGridCacheService gridCache)
        {
            _maxItems = maxItems;
            _maxBytes = maxBytes;
            _gridCache = gridCache;
        }

        /// <summary>
        /// Lädt eine Bilddatei ohne Datenbankeintrag (Hintergrundbild, statisches Blur-Bild).
        /// Breite/Höhe 0 (noch kein Layout) bedeutet volle Größe. Liefert null, wenn die Datei nicht lesbar ist.
        /// </summary>
        public Task<BitmapSource?> LoadAsync(string path, int width, int height)
        {
            return Task.Run(() => Load(path, null, width, height, Rotation.Rotate0));
        }

        /// <summary>
        /// Lädt ein Bild der Datenbank aufrecht gedreht; kleine Ziele kommen aus dem Grid-Cache.
        /// </summary>
        public Task<BitmapSource?> LoadAsync(SlideItem item, int width, int height)
        {
            return Task.Run(() => Load(item.Path, item.Id, width, height, GetRotation(item.Orientation)));
        }

        private BitmapSource? Load(string path, long? id, int width, int height, Rotation rotation)
        {
            string key = $"{path}|{width}x{height}|{rotation}";
            lock (_cacheLock)
            {
                if (_cache.TryGetValue(key, out var node))
                {
                    _lru.Remove(node);
                    _lru.AddFirst(node);
                    return node.Value.Image;
                }
            }

            try
            {
                // Bei 90/270 Grad liegt das Bild in der Datei quer: Zielbox in Dateiausrichtung umrechnen.
                if (rotation == Rotation.Rotate90 || rotation == Rotation.Rotate270)
                {
                    (width, height) = (height, width);
                }

                // Kleine Ziele aus dem Grid-Cache (240/480/640 px, ungedreht gespeichert), sofern er aktuell ist.
                string file = path;
                if (id.HasValue && width > 0 && width <= MaxGridCacheWidth)
                {
                    file = _gridCache.GetCachedImagePath(id.Value, width, File.GetLastWriteTimeUtc(path)) ?? path;
                }

                var image = Decode(file, width, height, rotation);
                long bytes = (long)image.PixelWidth * image.PixelHeight * 4;
                lock (_cacheLock)
                {
                    if (!_cache.ContainsKey(key))
                    {
                        _cache[key] = _lru.AddFirst((key, image, bytes));
                        _cachedBytes += bytes;
                        // Älteste Bilder verwerfen, bis Anzahl und Speicher wieder in den Grenzen liegen.
                        while (_lru.Last != null && (_lru.Count > _maxItems || _cachedBytes > _maxBytes))
                        {
                            var last = _lru.Last.Value;
                            _lru.RemoveLast();
                            _cache.Remove(last.Key);
                            _cachedBytes -= last.Bytes;
                        }
                    }
                }
                return image;
            }
            catch (Exception ex)
            {
                LogService.LogDefectiveImagePath(path);
                LogService.WriteError($"Bild konnte nicht geladen werden: {ex.Message}", path);
                return null;
            }
        }

        /// <summary>
        /// Dekodiert die Datei vollständig (OnLoad), nur verkleinernd, so dass das Bild die Zielbox gerade füllt.
        /// </summary>
        private static BitmapSource Decode(string file, int width, int height, Rotation rotation)
        {
            int decodeWidth = 0;
            int decodeHeight = 0;
            if (width > 0 && height > 0)
            {
                using var header = File.OpenRead(file);
                var frame = BitmapDecoder.Create(header, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0];
                double scaleX = (double)width / frame.PixelWidth;
                double scaleY = (double)height / frame.PixelHeight;
                if (scaleX >= scaleY && scaleX < 1) decodeWidth = width;
                else if (scaleY > scaleX && scaleY < 1) decodeHeight = height;
            }

            using var stream = File.OpenRead(file);
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.DecodePixelWidth = decodeWidth;
            bitmap.DecodePixelHeight = decodeHeight;
            bitmap.Rotation = rotation;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Die Orientierung beginnt bei MetadataExtractor ("Right side, top (Rotate 90 CW)") wie bei
        /// ImageMagick ("RightTop") mit der Seite, auf der die erste Pixelzeile liegt; daraus folgt die Drehung.
        /// </summary>
        private static Rotation GetRotation(string? orientation)
        {
            if (orientation == null) return Rotation.Rotate0;
            if (orientation.StartsWith("Right", StringComparison.Ordinal)) return Rotation.Rotate90;
            if (orientation.StartsWith("Bottom", StringComparison.Ordinal)) return Rotation.Rotate180;
            if (orientation.StartsWith("Left", StringComparison.Ordinal)) return Rotation.Rotate270;
            return Rotation.Rotate0;
        }
    }
}
