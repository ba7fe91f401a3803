/*
 * Tests the database service on a real database file. Images are entered the way a scan enters
 * them, then playlist queries, keyword lists, the scan cache and cleanup are checked by the ids
 * they return and by files on disk. Each test makes its own folders through
 * TestEnvironment.NewFolder, so folder filters see only that test's images.
 */
using System.IO;
using SlideImageShow.Models;
using SlideImageShow.Services;
using Xunit;

namespace SlideImageShow.Tests
{
    public class DatabaseServiceTests
    {
        private readonly DatabaseService _db = new(Path.Combine(TestEnvironment.NewFolder(), "test.db"));

        /// <summary>Legt eine echte Datei an und trägt sie wie der Scan per UpsertImageBatchAsync ein; gibt die Datenbank-ID zurück.</summary>
        private async Task<long> AddImage(string folder, string name, int w, int h, string[] keywords, int takenYear = 2020, DateTime? lastWrite = null)
        {
            var path = Path.Combine(folder, name);
            // The three bytes are not a decodable image; the row's pixel size and capture time
            // come from the SlideItem below, not from the file.
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            // The cleanup test uses this to make a file whose write time lies 100 days back.
            if (lastWrite != null) File.SetLastWriteTimeUtc(path, lastWrite.Value);
            // Taken is fixed within takenYear, so sorting by capture time follows the year alone.
            var item = new SlideItem
            {
                Path = path, FileSizeBytes = new FileInfo(path).Length, PixelSize = (w, h),
                Taken = new DateTime(takenYear, 6, 1, 12, 0, 0, DateTimeKind.Utc), Keywords = keywords.ToList()
            };
            await _db.UpsertImageBatchAsync(new List<SlideItem> { item });
            return (await _db.GetSlideItemByPathAsync(path))!.Id;
        }

        private async Task<List<long>> Query(List<string> folders, Action<AppSettings> filter, bool sorted = false, bool includeSubfolders = true)
        {
            var settings = new AppSettings();
            filter(settings);
            var (ids, total) = await _db.GetFilteredSlideIdsAsync(settings, folders, includeSubfolders);
            Assert.Equal(ids.Count, total);
            // Unless sorted is set, ids are put in ascending order, which matches the expected
            // arrays that list ids in the order AddImage created them.
            return sorted ? ids : ids.OrderBy(i => i).ToList();
        }

        [Fact]
        public async Task PlaylistQuery_AppliesFolderKeywordNameTypeFormatFiltersAndSorting()
        {
            // Folder a holds meer (400x300 jpg, 2020), berg (300x400 png, 2022) and fam (300x400
            // jpg, 2021); folder b holds other and the keyword-less untagged.
            var a = TestEnvironment.NewFolder();
            var b = TestEnvironment.NewFolder();
            long meer = await AddImage(a, "urlaub_meer.jpg", 400, 300, new[] { "Urlaub", "Meer" }, 2020);
            long berg = await AddImage(a, "urlaub_berg.png", 300, 400, new[] { "Urlaub", "Berg" }, 2022);
            long fam = await AddImage(a, "familie.jpg", 300, 400, new[] { "Familie" }, 2021);
            long other = await AddImage(b, "urlaub_x.jpg", 400, 300, new[] { "Urlaub" });
            long untagged = await AddImage(b, "ohne.jpg", 400, 300, new string[0]);
            var inA = new List<string> { a };

            // Stichwort-Filter unter einem Ordner: genau die passenden IDs (Ordner b bleibt außen vor)
            Assert.Equal(new[] { meer, berg }, await Query(inA, s => s.IncludeKeywords = ["Urlaub"]));
            Assert.Equal(new[] { meer, berg, fam, other, untagged }, await Query(new List<string> { a, b }, s => { }));

            // Several include keywords match if any one is present: meer through Meer, fam through
            // Familie.
            Assert.Equal(new[] { meer, fam }, await Query(inA, s => s.IncludeKeywords = ["Meer", "Familie"]));
            Assert.Equal(new[] { berg }, await Query(inA, s => { s.IncludeKeywords = ["Urlaub", "Berg"]; s.IncludeKeywordsLogic = "AND"; }));
            Assert.Equal(new[] { meer, fam }, await Query(inA, s => s.ExcludeKeywords = ["Berg"]));
            Assert.Equal(new[] { other, untagged }, await Query(new List<string> { b }, s => s.ExcludeKeywords = ["Berg"])); // ohne Stichwörter bleibt

            // Without a mode set, 'urlaub' selects urlaub_meer and urlaub_berg and leaves familie
            // out.
            Assert.Equal(new[] { meer, berg }, await Query(inA, s => s.IncludeFileNameParts = ["urlaub"]));
            Assert.Equal(new[] { fam }, await Query(inA, s => s.ExcludeFileNameParts = ["urlaub"]));
            Assert.Equal(new[] { fam }, await Query(inA, s => { s.IncludeFileNameParts = ["fam"]; s.FileNameFilterMode = "startswith"; }));
            Assert.Equal(new[] { fam }, await Query(inA, s => { s.ExcludeFileNameParts = ["urlaub"]; s.FileNameFilterMode = "startswith"; }));
            Assert.Equal(new[] { meer, berg, fam }, await Query(inA, s => { s.ExcludeFileNameParts = ["work"]; s.FileNameFilterMode = "startswith"; })); // Ordnernamen zählen nicht
            // doesnotcontain keeps names holding none of the parts: only familie contains neither
            // meer nor berg.
            Assert.Equal(new[] { fam }, await Query(inA, s => { s.IncludeFileNameParts = ["meer", "berg"]; s.FileNameFilterMode = "doesnotcontain"; }));
            // endswith is tested against the name with its extension, so 'berg.png' hits
            // urlaub_berg.png.
            Assert.Equal(new[] { berg }, await Query(inA, s => { s.IncludeFileNameParts = ["berg.png"]; s.FileNameFilterMode = "endswith"; }));
            Assert.Equal(new[] { meer, fam }, await Query(inA, s => { s.ExcludeFileNameParts = ["berg.png"]; s.FileNameFilterMode = "endswith"; }));

            // With .png both included and excluded, the asserted result is berg, so the include
            // list wins.
            Assert.Equal(new[] { berg }, await Query(inA, s => { s.IncludeFileTypes = [".png"]; s.ExcludeFileTypes = [".png"]; }));
            Assert.Equal(new[] { meer, fam }, await Query(inA, s => s.ExcludeFileTypes = [".png"]));

            // Querformat selects the 400x300 meer, Hochformat the 300x400 berg and fam.
            Assert.Equal(new[] { meer }, await Query(inA, s => s.ImageFormatFilter = "Querformat"));
            Assert.Equal(new[] { berg, fam }, await Query(inA, s => s.ImageFormatFilter = "Hochformat"));

            // sorted: true keeps the service's order: capture years 2022, 2021, 2020 descending
            // give berg, fam, meer.
            Assert.Equal(new[] { berg, fam, meer }, await Query(inA, s => { s.SortOrder = "Aufnahmezeit"; s.SortDirection = "Absteigend"; }, sorted: true));
            // All three share folder a, and the asserted order fam, berg, meer follows their file
            // names ascending.
            Assert.Equal(new[] { fam, berg, meer }, await Query(inA, s => { s.SortOrder = "Ordner"; s.SortDirection = "Aufsteigend"; }, sorted: true));
            // By file name across both folders: familie, ohne, urlaub_berg, urlaub_meer, urlaub_x,
            // regardless of folder.
            Assert.Equal(new[] { fam, untagged, berg, meer, other }, await Query(new List<string> { a, b }, s => { s.SortOrder = "Bildname"; s.SortDirection = "Aufsteigend"; }, sorted: true));

            // Ordner-Präfix: Unterordner nur mit "Unterordner einbeziehen", Nachbarordner mit gleichem Namensanfang ('_' ist kein Platzhalter) nie
            var parent = TestEnvironment.NewFolder();
            // As a one-character wildcard, '_' in bild_1 would also match the x of bildx10, so the
            // neighbour image checks that the folder prefix is taken literally.
            var c = Directory.CreateDirectory(Path.Combine(parent, "bild_1")).FullName;
            long top = await AddImage(c, "oben.jpg", 400, 300, []);
            long sub = await AddImage(Directory.CreateDirectory(Path.Combine(c, "sub")).FullName, "unten.jpg", 400, 300, []);
            await AddImage(Directory.CreateDirectory(Path.Combine(parent, "bildx10")).FullName, "nachbar.jpg", 400, 300, []);
            Assert.Equal(new[] { top, sub }, await Query(new List<string> { c }, s => { }));
            Assert.Equal(new[] { top }, await Query(new List<string> { c }, s => { }, includeSubfolders: false));
        }

        /// <summary>
        /// Keywords come only from rows passing folder, subfolder and format filters: hoch.jpg is
        /// portrait, fremd.jpg lies in another folder and unten.jpg in a subfolder, leaving Meer
        /// and Urlaub from quer.jpg.
        /// </summary>
        [Fact]
        public async Task ContextualKeywords_OnlyFromRowsMatchingTheFilters()
        {
            var a = TestEnvironment.NewFolder();
            await AddImage(a, "quer.jpg", 400, 300, new[] { "Meer", "Urlaub" });
            await AddImage(a, "hoch.jpg", 300, 400, new[] { "Berg" });
            await AddImage(TestEnvironment.NewFolder(), "fremd.jpg", 400, 300, new[] { "Fremd" });
            await AddImage(Directory.CreateDirectory(Path.Combine(a, "sub")).FullName, "unten.jpg", 400, 300, new[] { "Unten" });

            var settings = new AppSettings { ImageFormatFilter = "Querformat", IncludeSubfolders = false };
            Assert.Equal(new[] { "Meer", "Urlaub" }, await _db.GetContextualKeywordsAsync(settings, new List<string> { a }));
        }

        [Fact]
        public async Task ScanCache_HitsForSameFoldersAndMissesWhenFilesOrOptionsChange()
        {
            var folder = TestEnvironment.NewFolder();
            var folders = new List<string> { folder };
            var slides = new List<SlideItem>();

            // Wie ScanService: Cache-Eintrag anlegen, Bilder eintragen, Eintrag abschließen
            async Task Scan()
            {
                // Every scan rereads the folder, so slides reflects the files and sizes present at
                // that moment.
                slides = Directory.GetFiles(folder).Select(p => new SlideItem { Path = p, FileSizeBytes = new FileInfo(p).Length, PixelSize = (4, 3) }).ToList();
                // The entry is keyed by the folders hash with subfolders included; the lookup with
                // false below misses.
                long cacheId = await _db.CreateCacheEntryAsync(DatabaseService.ComputeFoldersHash(folders), true);
                await _db.UpsertImageBatchAsync(slides);
                await _db.FinalizeCacheEntryAsync(cacheId, slides);
            }

            File.WriteAllBytes(Path.Combine(folder, "a.jpg"), new byte[10]);
            File.WriteAllBytes(Path.Combine(folder, "b.jpg"), new byte[20]);
            await Scan();

            var (ok, cached) = await _db.TryLoadSlidesFromCacheAsync(folders, true);
            Assert.True(ok);
            Assert.Equal(slides.Select(s => s.Path).Order(), cached.Select(s => s.Path).Order());
            Assert.False((await _db.TryLoadSlidesFromCacheAsync(folders, false)).ok);
            Assert.False((await _db.TryLoadSlidesFromCacheAsync(new[] { TestEnvironment.NewFolder() }, true)).ok);

            // Appending one byte makes a.jpg 11 bytes instead of 10, and the cached entry no
            // longer counts.
            File.AppendAllText(Path.Combine(folder, "a.jpg"), "x");
            Assert.False((await _db.TryLoadSlidesFromCacheAsync(folders, true)).ok);

            // A new scan records the changed size and the cache hits again.
            await Scan();
            Assert.True((await _db.TryLoadSlidesFromCacheAsync(folders, true)).ok);
            File.Delete(Path.Combine(folder, "b.jpg"));
            Assert.False((await _db.TryLoadSlidesFromCacheAsync(folders, true)).ok);
        }

        [Fact]
        public async Task CleanupButton_RemovesRowsOfDeletedFilesWithTheirGridCacheAndRowsOlderThanRetention()
        {
            var folder = TestEnvironment.NewFolder();
            // keep stays on disk, old is back-dated 100 days, gone loses its file right after
            // being entered.
            long keep = await AddImage(folder, "keep.jpg", 4, 3, []);
            long old = await AddImage(folder, "old.jpg", 4, 3, [], lastWrite: DateTime.UtcNow.AddDays(-100));
            long gone = await AddImage(folder, "gone.jpg", 4, 3, []);
            File.Delete(Path.Combine(folder, "gone.jpg"));

            var gridPath = TestEnvironment.NewFolder();
            var grid = new PersistentGridCacheService(_db, new AppSettings { GridCachePath = gridPath });
            // One folder per width named like 240px, holding one file per image id.
            string CacheFile(int width, long id) => Path.Combine(gridPath, $"{width}px", $"{id}.jpg");
            // Cache files exist for keep and gone at all three widths, none for old.
            foreach (var w in new[] { 240, 480, 640 })
                foreach (var id in new[] { keep, gone })
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(CacheFile(w, id))!);
                    File.WriteAllBytes(CacheFile(w, id), new byte[1]);
                }

            // Ablauf von MainWindow.OnCleanupDbClicked
            var deletedIds = await _db.CleanupDatabaseAsync();
            // Only gone's file is missing, so it alone is removed; old still exists on disk.
            Assert.Equal(new[] { gone }, deletedIds);
            grid.DeleteCacheForImageIds(deletedIds);
            // A retention of 0 removes nothing here, while 30 removes old, written 100 days ago.
            Assert.Equal(0, await _db.CleanupOldEntriesAsync(0));
            Assert.Equal(1, await _db.CleanupOldEntriesAsync(30));

            var left = await _db.GetSlideItemsByIdsAsync(new[] { keep, old, gone });
            Assert.Equal(new[] { keep }, left.Keys);
            Assert.All(new[] { 240, 480, 640 }, w => Assert.False(File.Exists(CacheFile(w, gone))));
            Assert.All(new[] { 240, 480, 640 }, w => Assert.True(File.Exists(CacheFile(w, keep))));
        }
    }
}
