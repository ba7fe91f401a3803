/*
 * Checks that the grid cache lookup picks a file by requested width and write time from a folder
 * laid out as {width}px/{id}.jpg, and that clearing keeps the folder but empties it.
 */
using System.IO;
using SlideImageShow.Models;
using SlideImageShow.Services;
using Xunit;

namespace SlideImageShow.Tests
{
    public class GridCacheTests
    {
        [Fact]
        public void CachedImagePath_PicksNearestWidthSkipsStaleFilesAndClearCacheEmptiesTheFolder()
        {
            var cacheDir = TestEnvironment.NewFolder();
            var grid = new PersistentGridCacheService(new DatabaseService(Path.Combine(TestEnvironment.NewFolder(), "g.db")),
                new AppSettings { GridCachePath = cacheDir });
            foreach (var w in new[] { 240, 480, 640 })
            {
                Directory.CreateDirectory(Path.Combine(cacheDir, $"{w}px"));
                File.WriteAllBytes(Path.Combine(cacheDir, $"{w}px", "7.jpg"), new byte[1]);
            }
            // Older than the cache files just written, so those count as current.
            var original = DateTime.UtcNow.AddHours(-1);

            // 300 gets 240 and 420 gets 480, the nearest stored width.
            Assert.Equal(Path.Combine(cacheDir, "240px", "7.jpg"), grid.GetCachedImagePath(7, 300, original));
            Assert.Equal(Path.Combine(cacheDir, "480px", "7.jpg"), grid.GetCachedImagePath(7, 420, original));
            // 1920 exceeds every width and gets the largest, 640.
            Assert.Equal(Path.Combine(cacheDir, "640px", "7.jpg"), grid.GetCachedImagePath(7, 1920, original));
            Assert.Null(grid.GetCachedImagePath(7, 640, DateTime.UtcNow.AddHours(1))); // Original neuer als Cache
            // No file exists for id 8.
            Assert.Null(grid.GetCachedImagePath(8, 640, original));

            grid.ClearCache();
            Assert.True(Directory.Exists(cacheDir));
            Assert.Empty(Directory.EnumerateFileSystemEntries(cacheDir));
        }
    }
}
