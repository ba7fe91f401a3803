/*
 * Stores image metadata, folder-scan caches and thumbnails in a local SQLite file and answers the
 * slideshow's queries against it. The constructor creates the folder, file and schema; after that,
 * each public method opens its own pooled connection inside Task.Run, so the only state shared
 * between calls is the immutable path and connection string. FinalizeCacheEntryAsync links paths
 * that UpsertImageBatchAsync has written into the cache row that CreateCacheEntryAsync made. Only
 * after that can TryLoadSlidesFromCacheAsync restore the same folder set by its hash, and only if
 * every file is unchanged. For filtered playback, GetFilteredSlideIdsAsync turns AppSettings into
 * a parameterized WHERE and ORDER BY and returns ids whose rows are loaded by id later, while
 * keyword pools come from splitting the pipe-delimited Keywords column.
 */
using Microsoft.Data.Sqlite;
using SlideImageShow.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace SlideImageShow.Services
{
    /// <summary>
    /// Keeps no connection open between calls, so an instance can be used from several tasks at
    /// once; each method works on its own connection.
    /// </summary>
    public sealed class DatabaseService
    {
        /// <summary>
        /// Full path of the SQLite file; EnsureDatabase creates its directory.
        /// </summary>
        private readonly string _dbPath;
        /// <summary>
        /// Built once from _dbPath; Pooling=True lets the many short open and close cycles below
        /// reuse underlying connections instead of reopening the file every time.
        /// </summary>
        private readonly string _connString;

        /// <summary>
        /// With no argument, the database lives in a SlideImageShow subfolder of the user's roaming
        /// application data folder. Schema creation runs synchronously here, so constructing the
        /// service touches the disk and throws if the file can't be created or opened.
        /// </summary>
        public DatabaseService(string? dbPath = null)
        {
            _dbPath = dbPath ??
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlideImageShow", "SlideImageShow.db");
            _connString = $"Data Source={_dbPath};Pooling=True";
            EnsureDatabase();
        }

        /// <summary>
        /// Stellt sicher, dass die SQLite-Datenbank und alle benötigten Tabellen vorhanden sind.
        /// </summary>
        private void EnsureDatabase()
        {
            // GetDirectoryName returns an empty string for a bare file name, and CreateDirectory
            // rejects that, so a custom dbPath needs a directory part. CreateDirectory does
            // nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(_dbPath)!);
            using var conn = new SqliteConnection(_connString);
            conn.Open();

            // Every statement uses IF NOT EXISTS, so running this on an existing database leaves
            // its tables, indexes and data untouched; it does not alter a table whose columns
            // differ from these definitions.
            ExecuteNonQuery(conn, "CREATE TABLE IF NOT EXISTS Meta(Key TEXT PRIMARY KEY, Value TEXT);");

            // Path is UNIQUE, and UpsertImageBatchAsync relies on that to find a row by path.
            // Taken holds a round-trip ("o") UTC string, LastModified holds the file's last-write
            // time in UTC ticks, and Keywords holds the keywords with a pipe before and after each
            // one, e.g. |Berg|See|.
            ExecuteNonQuery(conn, @"
                CREATE TABLE IF NOT EXISTS Images(
                  Id INTEGER PRIMARY KEY AUTOINCREMENT,
                  Path TEXT NOT NULL UNIQUE,
                  Taken TEXT NULL,
                  Camera TEXT NULL,
                  Lens TEXT NULL,
                  FocalLength TEXT NULL,
                  FileSizeBytes INTEGER NOT NULL,
                  Width INTEGER NOT NULL,
                  Height INTEGER NOT NULL,
                  LastModified INTEGER NOT NULL,
                  Orientation TEXT NULL,
                  Keywords TEXT NULL 
                );");
            ExecuteNonQuery(conn, "CREATE INDEX IF NOT EXISTS idx_images_path ON Images(Path);");
            // Taken is compared as text; UTC round-trip strings all have the same fixed layout, so
            // text order equals time order for ORDER BY Taken.
            ExecuteNonQuery(conn, "CREATE INDEX IF NOT EXISTS idx_images_taken ON Images(Taken);");
            ExecuteNonQuery(conn, "CREATE INDEX IF NOT EXISTS idx_images_keywords ON Images(Keywords);");

            // One row per folder set, keyed by the hash from ComputeFoldersHash. LastScan is a
            // round-trip UTC string, and KeywordsJson is a JSON array of strings written by
            // FinalizeCacheEntryAsync.
            ExecuteNonQuery(conn, @"
                CREATE TABLE IF NOT EXISTS Caches(
                  Id INTEGER PRIMARY KEY AUTOINCREMENT,
                  FoldersHash TEXT NOT NULL UNIQUE,
                  IncludeSubfolders INTEGER NOT NULL,
                  LastScan TEXT NOT NULL,
                  TotalImages INTEGER NOT NULL,
                  KeywordsJson TEXT NULL
                );");

            ExecuteNonQuery(conn, "CREATE INDEX IF NOT EXISTS idx_caches_hash ON Caches(FoldersHash);");

            // Join table between a cache and its images; the composite key lets each link exist
            // once, which FinalizeCacheEntryAsync relies on with INSERT OR IGNORE.
            ExecuteNonQuery(conn, @"
                CREATE TABLE IF NOT EXISTS CacheImages(
                  CacheId INTEGER NOT NULL,
                  ImageId INTEGER NOT NULL,
                  PRIMARY KEY(CacheId, ImageId),
                   FOREIGN KEY(CacheId) REFERENCES Caches(Id) ON DELETE CASCADE,
                  FOREIGN KEY(ImageId) REFERENCES Images(Id) ON DELETE CASCADE
                );");

            // ImageId is the primary key, so there is at most one thumbnail per image;
            // UpsertThumbnailAsync replaces the existing blob.
            ExecuteNonQuery(conn, @"
                CREATE TABLE IF NOT EXISTS Thumbs(
                  ImageId INTEGER NOT NULL PRIMARY KEY,
                  Thumb BLOB NOT NULL,
                  FOREIGN KEY(ImageId) REFERENCES Images(Id) ON DELETE CASCADE
               );");
        }

        /// <summary>
        /// Runs parameterless DDL on the caller's open connection; the command is disposed here,
        /// the connection is not.
        /// </summary>
        private static void ExecuteNonQuery(SqliteConnection conn, string sql)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        // === Cache Helper ===

        public static string ComputeFoldersHash(IEnumerable<string> folders)
        {
            // Identifies a folder set independently of the order in which the folders are passed.
            // The list is sorted, joined with '|', hashed with SHA-256 and written as 64 uppercase
            // hex characters. Example: {"D:\B", "C:\A"} and {"C:\A", "D:\B"} both hash the string
            // C:\A|D:\B. Paths are not otherwise normalized, so a trailing separator, different
            // letter case or a duplicate entry gives a different hash.
            using var sha = SHA256.Create();
            var normalized = folders.OrderBy(f => f).ToList();
            var data = Encoding.UTF8.GetBytes(string.Join("|", normalized));
            return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
        }

        /// <summary>
        /// LIKE-Muster für alle Pfade unterhalb eines Ordners: Präfix mit abschließendem Trennzeichen
        /// (kein Treffer in Nachbarordnern gleichen Namensanfangs), '%' und '_' im Ordnernamen maskiert (ESCAPE '!').
        /// </summary>
        private static string FolderLikePattern(string folder) =>
            (folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).Replace("!", "!!").Replace("%", "!%").Replace("_", "!_") + "%";

        /// <summary>Ordner-Bedingung zum Muster aus <see cref="FolderLikePattern"/>; ohne Unterordner nur Pfade ohne weiteres Trennzeichen nach dem Präfix.</summary>
        private static string FolderClause(string pName, bool includeSubfolders) => includeSubfolders
            ? $"Path LIKE {pName} ESCAPE '!'"
            : $"(Path LIKE {pName} ESCAPE '!' AND Path NOT LIKE {pName} || '{Path.DirectorySeparatorChar}%' ESCAPE '!')";

        /// <summary>SQL-Ausdruck für den Dateinamen (Teil von Path nach dem letzten Trennzeichen).</summary>
        private static readonly string FileNameColumn = $"substr(Path, length(rtrim(Path, replace(Path, '{Path.DirectorySeparatorChar}', ''))) + 1)";

        /// <summary>
        /// Prüft, ob zu den angegebenen Ordnern ein Cache existiert.
        /// Wenn ja, wird jedes einzelne Bild aus dem Cache gegen das Dateisystem (Existenz, Größe, Änderungszeit) geprüft.
        /// Nur wenn ALLE Bilder im Cache noch exakt so im System existieren, wird der Cache akzeptiert.
        /// </summary>
        public Task<(bool ok, List<SlideItem> slides)> TryLoadSlidesFromCacheAsync(IEnumerable<string> folders, bool includeSubfolders)
        {
            // Runs on the thread pool; the whole check, including one FileInfo per cached image,
            // finishes before the task completes.
            return Task.Run(() =>
            {
                // The hash does not include includeSubfolders; the query below matches that flag
                // separately.
                string hash = ComputeFoldersHash(folders);

                using var conn = new SqliteConnection(_connString);
                conn.Open();

                long? cacheId;
                using (var cmdCache = conn.CreateCommand())
                {
                    // FoldersHash is UNIQUE, so at most one row exists per hash. If that row was
                    // written with the other IncludeSubfolders value, nothing matches and the
                    // method reports a cold start.
                    cmdCache.CommandText = "SELECT Id FROM Caches WHERE FoldersHash = $h AND IncludeSubfolders = $inc;";
                    cmdCache.Parameters.AddWithValue("$h", hash);
                    cmdCache.Parameters.AddWithValue("$inc", includeSubfolders ? 1 : 0);
                    var scalar = cmdCache.ExecuteScalar();
                    // ExecuteScalar yields null when no row matches; the INTEGER Id arrives as a
                    // long.
                    cacheId = scalar is long l ? l : null;
                }

                if (cacheId == null)
                {
                    // Kein Eintrag für diese Ordner/Optionen → Kaltstart
                    return (false, new List<SlideItem>());
                }

                // Alle Bilder laden, die in diesem Cache verlinkt sind
                var slides = new List<SlideItem>();
                using (var cmdSlides = conn.CreateCommand())
                {
                    // Column order must match the indexes read in MapReaderToSlideItem;
                    // LastModified sits at index 10 and is read here only for the staleness check.
                    cmdSlides.CommandText = @"
                        SELECT i.Id, i.Path, i.Taken, i.Camera, i.Lens, i.FocalLength, i.FileSizeBytes, i.Width, i.Height, i.Keywords, i.LastModified, i.Orientation
                         FROM CacheImages ci
                        JOIN Images i ON ci.ImageId = i.Id
                        WHERE ci.CacheId = $cid;";
                    cmdSlides.Parameters.AddWithValue("$cid", cacheId.Value);

                    using var rdr = cmdSlides.ExecuteReader();
                    while (rdr.Read())
                    {
                        var path = rdr.GetString(1);
                        var dbSize = rdr.GetInt64(6);
                        var dbLastModifiedTicks = rdr.GetInt64(10);

                        var fi = new FileInfo(path);

                        // One missing, resized or rewritten file rejects the whole cache and
                        // discards the slides collected so far. LastModified was stored by
                        // UpsertImageBatchAsync from the same LastWriteTimeUtc.Ticks, so an
                        // untouched file compares equal. FileSizeBytes comes from the scanned
                        // SlideItem, so it must hold the file's byte length for this check to
                        // pass. Each call touches every cached file on disk.
                        if (!fi.Exists || fi.Length != dbSize || fi.LastWriteTimeUtc.Ticks != dbLastModifiedTicks)
                        {
                            return (false, new List<SlideItem>());
                        }

                        // An item is mapped only after its row passes the check; items come in
                        // whatever order SQLite returns, since the query has no ORDER BY.
                        slides.Add(MapReaderToSlideItem(rdr));
                    }
                }

                // A cache row that has no linked images also ends here, giving true with an empty
                // list.
                return (true, slides);
            });
        }

        /// <summary>
        /// Holt asynchron eine Liste von Bild-IDs aus der Datenbank, die exakt den aktuellen Filter- und Sortierregeln entsprechen,
        /// sowie die Gesamtanzahl der Treffer.
        /// </summary>
        public async Task<(List<long> Ids, long TotalCount)> GetFilteredSlideIdsAsync(AppSettings settings, List<string> folders, bool includeSubfolders)
        {
            // Builds one parameterized WHERE from the folders and settings, then runs it twice:
            // once for COUNT and once for the ordered Id list. Groups are joined with AND, while
            // the operator inside a group depends on the filter. Keyword filters apply here but
            // not in GetContextualKeywordsAsync.
            return await Task.Run(() =>
            {
                var result = new List<long>();
                // No folders means no results; without this return, the query would have no folder
                // restriction at all.
                if (!folders.Any()) return (result, 0L);

                using var conn = new SqliteConnection(_connString);
                conn.Open();

                // 1. DYNAMISCHE QUERY-GENERIERUNG
                var whereClauses = new List<string>();
                // Shared by the COUNT and the list query, so both bind the same values. Each name
                // carries a prefix for its filter ($p, $incFn, $exFn, $incKw, $exKw, $incFt,
                // $exFt) plus an index, which keeps names unique across groups.
                var parameters = new Dictionary<string, object>();

                // Basis-Pfadfilter (Ordner)
                var folderClauses = new List<string>();
                for (int i = 0; i < folders.Count; i++)
                {
                    string pName = $"$p{i}";
                    // With subfolders, the clause is only a prefix LIKE. Without them, it also
                    // requires Path NOT LIKE pattern || separator || '%'. For C:\Pics\ that second
                    // pattern is C:\Pics\%\%, so C:\Pics\a.jpg passes and C:\Pics\sub\a.jpg is
                    // dropped. '!' is the escape character in both patterns.
                    folderClauses.Add(FolderClause(pName, includeSubfolders));
                    // The pattern always ends in exactly one separator plus %, so C:\Pics and
                    // C:\Pics\ both become C:\Pics\%, and C:\Pictures\x.jpg does not match. A
                    // folder named My_Pics becomes My!_Pics, so its underscore is matched
                    // literally.
                    parameters[pName] = FolderLikePattern(folders[i]); // Ordner-Pfad-Präfix
                }
                // Folders are alternatives, so they are ORed and wrapped in parentheses before
                // being ANDed with the other filters.
                if (folderClauses.Any()) whereClauses.Add($"({string.Join(" OR ", folderClauses)})");

                // Dateinamen-Filter (SQL-Heuristik für schnelles Filtern vor C#-Regex)
                Action<List<string>, bool> addFilenameWhere = (parts, isInclude) =>
                {
                    // An empty list adds no clause at all.
                    if (!parts.Any()) return;
                    // The result of isInclude != isNegated decides both operators. Include parts
                    // in a normal mode give LIKE joined by OR (the name matches any part). Include
                    // parts in doesnotcontain mode give NOT LIKE joined by AND (the name matches
                    // none). Exclude parts in a normal mode give NOT LIKE with AND, and exclude
                    // parts in doesnotcontain mode flip back to LIKE with OR.
                    bool isNegated = settings.FileNameFilterMode == "doesnotcontain"; // "enthält nicht": LIKE/NOT LIKE und OR/AND getauscht
                    // "beginnt mit": nur der Dateiname (Teil nach dem letzten Trennzeichen) wird verglichen
                    string column = settings.FileNameFilterMode == "startswith" ? FileNameColumn : "Path";
                    var fileClauses = new List<string>();
                    for (int i = 0; i < parts.Count; i++)
                    {
                        // Include and exclude lists get separate prefixes, so both can be active
                        // in one query without name clashes.
                        string pName = isInclude ? $"$incFn{i}" : $"$exFn{i}";
                        // Parts are not escaped, so a % or _ in a part acts as a LIKE wildcard.
                        // SQLite's LIKE also ignores ASCII case by default, so JPG matches jpg.
                        // Modes not listed, including doesnotcontain, use the contains pattern
                        // %part%.
                        string pattern = settings.FileNameFilterMode switch
                        {
                            "startswith" => $"{parts[i]}%",
                            "endswith" => $"%{parts[i]}",
                            _ => $"%{parts[i]}%"
                        };
                        fileClauses.Add($"{column} {(isInclude != isNegated ? "LIKE" : "NOT LIKE")} {pName}");
                        parameters[pName] = pattern;
                    }
                    string op = isInclude != isNegated ? " OR " : " AND ";
                    whereClauses.Add($"({string.Join(op, fileClauses)})");
                };

                // Both lists are applied and each adds its own ANDed group, so a path must satisfy
                // the include group and the exclude group.
                addFilenameWhere(settings.IncludeFileNameParts, true);
                addFilenameWhere(settings.ExcludeFileNameParts, false);

                // Keywords-Filter (Pipe-separierter String-Check)
                if (settings.IncludeKeywords.Any())
                {
                    // Keywords are stored as |a|b|, so wrapping each term in pipes matches whole
                    // keywords only: |Berg|See| matches %|See|% but not %|Se|%. Any
                    // IncludeKeywordsLogic other than AND means one keyword suffices. Rows with
                    // NULL Keywords never satisfy LIKE and drop out.
                    var kwClauses = new List<string>();
                    for (int i = 0; i < settings.IncludeKeywords.Count; i++)
                    {
                        string pName = $"$incKw{i}";
                        kwClauses.Add($"Keywords LIKE {pName}");
                        parameters[pName] = $"%|{settings.IncludeKeywords[i]}|%";
                    }
                    string logicalOp = settings.IncludeKeywordsLogic == "AND" ? " AND " : " OR ";
                    whereClauses.Add($"({string.Join(logicalOp, kwClauses)})");
                }

                if (settings.ExcludeKeywords.Any())
                {
                    var kwClauses = new List<string>();
                    for (int i = 0; i < settings.ExcludeKeywords.Count; i++)
                    {
                        string pName = $"$exKw{i}";
                        // The IS NULL branch is needed because NOT LIKE on NULL yields NULL, which
                        // WHERE treats as false; without it, images with no keywords would vanish
                        // whenever an exclusion is set.
                        kwClauses.Add($"(Keywords IS NULL OR Keywords NOT LIKE {pName})");
                        parameters[pName] = $"%|{settings.ExcludeKeywords[i]}|%";
                    }
                    // Every exclusion must hold, so they are ANDed.
                    whereClauses.Add($"({string.Join(" AND ", kwClauses)})");
                }

                // Dateityp-Filter
                if (settings.IncludeFileTypes.Any())
                {
                    // A type such as .jpg becomes %.jpg and is matched against the end of Path.
                    // When include types are set, the exclude list is ignored entirely.
                    var fileTypeClauses = new List<string>();
                    for (int i = 0; i < settings.IncludeFileTypes.Count; i++)
                    {
                        string pName = $"$incFt{i}";
                        fileTypeClauses.Add($"Path LIKE {pName}");
                        parameters[pName] = $"%{settings.IncludeFileTypes[i]}";
                    }
                    whereClauses.Add($"({string.Join(" OR ", fileTypeClauses)})");
                }
                else if (settings.ExcludeFileTypes.Any())
                {
                    // Reached only when no include types are set; every NOT LIKE must hold, so an
                    // image is kept only if its path ends in none of the listed types.
                    var fileTypeClauses = new List<string>();
                    for (int i = 0; i < settings.ExcludeFileTypes.Count; i++)
                    {
                        string pName = $"$exFt{i}";
                        fileTypeClauses.Add($"Path NOT LIKE {pName}");
                        parameters[pName] = $"%{settings.ExcludeFileTypes[i]}";
                    }
                    whereClauses.Add($"({string.Join(" AND ", fileTypeClauses)})");
                }

                // Bildformat-Filter in SQL
                switch (settings.ImageFormatFilter)
                {
                    // Querformat keeps landscape images and Hochformat keeps portrait ones; square
                    // images match neither, and any other value adds no condition.
                    case "Querformat":
                        whereClauses.Add("Width > Height");
                        break;
                    case "Hochformat":
                        whereClauses.Add("Height > Width");
                        break;
                }

                // Zusammenbauen der WHERE-Klausel
                string whereClause = whereClauses.Any() ? "WHERE " + string.Join(" AND ", whereClauses) : "";

                // 2. GESAMTANZAHL DER TREFFER ZÄHLEN
                long totalCount = 0;
                using (var cmdCount = conn.CreateCommand())
                {
                    // COUNT uses the same WHERE text and parameter values as the Id query, so both
                    // apply the same condition; COUNT(Id) returns a long even when no row matches.
                    cmdCount.CommandText = $"SELECT COUNT(Id) FROM Images {whereClause}";
                    foreach (var kvp in parameters)
                    {
                        cmdCount.Parameters.AddWithValue(kvp.Key, kvp.Value);
                    }
                    totalCount = (long)(cmdCount.ExecuteScalar() ?? 0L);
                }

                // 3. ORDER BY KLAUSEL FÜR DIE SORTIERUNG AUFBAUEN
                string orderByClause = settings.SortOrder switch
                {
                    "Aufnahmezeit" => settings.SortDirection == "Absteigend" ? "ORDER BY Taken DESC" : "ORDER BY Taken ASC",
                    "Ordner" => settings.SortDirection == "Absteigend" ? "ORDER BY Path DESC" : "ORDER BY Path ASC",
                    "Bildname" => settings.SortDirection == "Absteigend"
                        ? $"ORDER BY {FileNameColumn} DESC"
                        : $"ORDER BY {FileNameColumn} ASC",
                    "Zufällig" => "ORDER BY RANDOM()",
                    _ => "ORDER BY LastModified " + (settings.SortDirection == "Absteigend" ? "DESC" : "ASC") // Erstelldatum
                };

                // 4. ID-LISTEN ABRUF
                using (var cmdList = conn.CreateCommand())
                {
                    // Aufnahmezeit sorts the Taken text, which is chronological for the stored UTC
                    // strings; SQLite puts NULL Taken first in ascending and last in descending
                    // order. Ordner sorts the full Path, Bildname sorts only the file name via
                    // FileNameColumn, and the default sorts LastModified ticks. Any direction
                    // other than Absteigend is ascending, and Zufällig ignores the direction and
                    // gives a new order on each call.
                    cmdList.CommandText = $"SELECT Id FROM Images {whereClause} {orderByClause};";

                    foreach (var kvp in parameters)
                    {
                        cmdList.Parameters.AddWithValue(kvp.Key, kvp.Value);
                    }

                    using var rdr = cmdList.ExecuteReader();
                    while (rdr.Read())
                    {
                        // Ids arrive in ORDER BY order and carry no metadata;
                        // GetSlideItemByIdAsync or GetSlideItemsByIdsAsync load the rows.
                        result.Add(rdr.GetInt64(0));
                    }
                }

                return (result, totalCount);
            });
        }

        /// <summary>
        /// Holt asynchron ein einzelnes SlideItem aus der Datenbank anhand seiner ID.
        /// Überspringt jegliche Datei-System-Aufrufe für absolute Geschwindigkeit.
        /// </summary>
        public async Task<SlideItem?> GetSlideItemByIdAsync(long id)
        {
            // Reads the row only, so the returned item may point to a file that no longer exists;
            // an unknown id yields null.
            return await Task.Run(() =>
            {
                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                // Same column order as every SELECT that feeds MapReaderToSlideItem.
                cmd.CommandText = "SELECT Id, Path, Taken, Camera, Lens, FocalLength, FileSizeBytes, Width, Height, Keywords, LastModified, Orientation FROM Images WHERE Id = $id";
                cmd.Parameters.AddWithValue("$id", id);

                using var rdr = cmd.ExecuteReader();
                return rdr.Read() ? MapReaderToSlideItem(rdr) : null;
            });
        }

        /// <summary>
        /// Holt asynchron mehrere SlideItems in einem einzigen Batch aus der Datenbank anhand ihrer IDs.
        /// </summary>
        public async Task<Dictionary<long, SlideItem>> GetSlideItemsByIdsAsync(IEnumerable<long> ids)
        {
            var results = new Dictionary<long, SlideItem>();
            // An empty sequence returns before any connection is opened.
            if (!ids.Any()) return results;

            return await Task.Run(() =>
            {
                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var cmd = conn.CreateCommand();

                // Parameter-Platzhalter für den WHERE IN (...) Block generieren
                var paramNames = new List<string>();
                int i = 0;
                // Each distinct id becomes one numbered parameter inside a single IN list, so all
                // rows come back from one statement; ids not in the table are simply absent from
                // the dictionary.
                foreach (var id in ids.Distinct())
                {
                    string pName = $"$id{i++}";
                    cmd.Parameters.AddWithValue(pName, id);
                    paramNames.Add(pName);
                }

                cmd.CommandText = $"SELECT Id, Path, Taken, Camera, Lens, FocalLength, FileSizeBytes, Width, Height, Keywords, LastModified, Orientation FROM Images WHERE Id IN ({string.Join(", ", paramNames)})";

                using var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var item = MapReaderToSlideItem(rdr);
                    // Keyed by Id, so the dictionary's order means nothing; to keep the filtered
                    // order, walk the id list and look each item up here.
                    results[item.Id] = item;
                }

                return results;
            });
        }

        /// <summary>
        /// Holt asynchron mehrere SlideItems anhand ihrer absoluten Dateipfade in einem einzigen Massenabruf.
        /// Liefert nur Pfade, die in der Datenbank vorhanden sind, samt Keywords und Metadaten.
        /// </summary>
        public async Task<List<SlideItem>> GetSlideItemsByPathsAsync(IEnumerable<string> paths)
        {
            var results = new List<SlideItem>();
            // Empty input returns an empty list without opening a connection.
            if (!paths.Any()) return results;

            return await Task.Run(() =>
            {
                using var conn = new SqliteConnection(_connString);
                conn.Open();

                // Wir verarbeiten die Pfade in Chunks, um das Limit von SQLITE_MAX_VARIABLE_NUMBER (meist 999) nicht zu sprengen
                const int chunkSize = 100;
                // Chunks of 100 keep each IN list at 100 parameters. Results are appended chunk by
                // chunk in the order SQLite returns them, not in input order, and a path that
                // appears in two different chunks yields two items.
                foreach (var chunk in paths.Chunk(chunkSize))
                {
                    using var cmd = conn.CreateCommand();

                    // Parameter-Platzhalter für den WHERE IN (...) Block generieren
                    var paramNames = new List<string>();
                    int i = 0;
                    foreach (var path in chunk)
                    {
                        // Parameter names restart at $path0 in each chunk because every chunk uses
                        // a fresh command.
                        string pName = $"$path{i++}";
                        cmd.Parameters.AddWithValue(pName, path);
                        paramNames.Add(pName);
                    }

                    // Path comparison uses SQLite's default binary collation, so a path that
                    // differs only in letter case is not found.
                    cmd.CommandText = $"SELECT Id, Path, Taken, Camera, Lens, FocalLength, FileSizeBytes, Width, Height, Keywords, LastModified, Orientation FROM Images WHERE Path IN ({string.Join(", ", paramNames)})";

                    using var rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        results.Add(MapReaderToSlideItem(rdr));
                    }
                }

                return results;
            });
        }

        /// <summary>
        /// Holt ein einzelnes SlideItem anhand des absoluten Dateipfads direkt aus der SQLite-Datenbank.
        /// Überspringt jegliche Datei-System-Heuristiken (wie Größen- oder Timestamp-Vergleiche),
        /// um Cloud-Laufwerke nicht wach zu schütteln.
        /// </summary>
        public async Task<SlideItem?> GetSlideItemByPathAsync(string path)
        {
            // Path is UNIQUE, so at most one row exists; a path that isn't stored yields null, and
            // no file is touched.
            return await Task.Run(() =>
            {
                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT Id, Path, Taken, Camera, Lens, FocalLength, FileSizeBytes, Width, Height, Keywords, LastModified, Orientation FROM Images WHERE Path = $path LIMIT 1";
                cmd.Parameters.AddWithValue("$path", path);

                using var rdr = cmd.ExecuteReader();
                return rdr.Read() ? MapReaderToSlideItem(rdr) : null;
            });
        }

        /// <summary>
        /// Ruft asynchron alle eindeutigen Keywords für die angegebenen Ordnerpräfixe ab.
        /// Zerlegt die pipe-separierten String-Felder in der Datenbank in einen sortierten Keyword-Pool.
        /// </summary>
        public async Task<List<string>> GetKeywordsFromFoldersAsync(List<string> folders)
        {
            // Unlike GetContextualKeywordsAsync, this always includes subfolders and applies no
            // other filter.
            return await Task.Run(() =>
            {
                // An empty folder list returns an empty pool.
                if (!folders.Any()) return new List<string>();

                var uniqueKeywords = new HashSet<string>();

                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                var folderClauses = new List<string>();
                for (int i = 0; i < folders.Count; i++)
                {
                    string pName = $"$p{i}";
                    // Passing true makes every image below each folder count, whatever the
                    // subfolder setting is.
                    folderClauses.Add(FolderClause(pName, true));
                    cmd.Parameters.AddWithValue(pName, FolderLikePattern(folders[i]));
                }

                // NULL Keywords are excluded in SQL, so the reader below only sees keyword
                // strings.
                cmd.CommandText = $"SELECT Keywords FROM Images WHERE ({string.Join(" OR ", folderClauses)}) AND Keywords IS NOT NULL";

                using var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var kw = rdr.GetString(0);
                    if (!string.IsNullOrEmpty(kw))
                    {
                        // RemoveEmptyEntries drops the empty pieces produced by the leading and
                        // trailing pipes: |Berg|See| splits into Berg and See.
                        var split = kw.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var s in split)
                        {
                            // The HashSet uses ordinal, case-sensitive equality, so Berg and berg
                            // stay separate entries.
                            uniqueKeywords.Add(s);
                        }
                    }
                }

                // OrderBy uses the current culture's string comparison for the final order.
                return uniqueKeywords.OrderBy(k => k).ToList();
            });
        }

        /// <summary>
        /// Ruft asynchron alle Keywords der Bilder ab, die zu den Ordnern sowie den aktuell
        /// konfigurierten Dateinamen-, Dateityp- und Bildformat-Filtern passen.
        /// </summary>
        public async Task<List<string>> GetContextualKeywordsAsync(AppSettings settings, List<string> folders)
        {
            // Builds the same folder, file-name, file-type and format conditions as
            // GetFilteredSlideIdsAsync but leaves out the keyword filters, so the pool lists every
            // keyword still reachable under the other filters. Whether subfolders count comes from
            // settings.IncludeSubfolders, not from a separate argument.
            return await Task.Run(() =>
            {
                var uniqueKeywords = new HashSet<string>();
                // No folders yields an empty list.
                if (!folders.Any()) return uniqueKeywords.ToList();

                using var conn = new SqliteConnection(_connString);
                conn.Open();

                var whereClauses = new List<string>();
                var parameters = new Dictionary<string, object>();

                // 1. Ordner-Filter anwenden
                var folderClauses = new List<string>();
                for (int i = 0; i < folders.Count; i++)
                {
                    string pName = $"$p{i}";
                    // Same prefix patterns as in GetFilteredSlideIdsAsync, with
                    // settings.IncludeSubfolders deciding whether nested folders count.
                    folderClauses.Add(FolderClause(pName, settings.IncludeSubfolders));
                    parameters[pName] = FolderLikePattern(folders[i]);
                }
                if (folderClauses.Any()) whereClauses.Add($"({string.Join(" OR ", folderClauses)})");

                // 2. Dateinamen-Filter anwenden
                Action<List<string>, bool> addFilenameWhere = (parts, isInclude) =>
                {
                    if (!parts.Any()) return;
                    // Same LIKE or NOT LIKE and OR or AND choice as in GetFilteredSlideIdsAsync; a
                    // change to one copy has to be made in the other, or the keyword pool stops
                    // matching the slide list.
                    bool isNegated = settings.FileNameFilterMode == "doesnotcontain"; // "enthält nicht": LIKE/NOT LIKE und OR/AND getauscht
                    // "beginnt mit": nur der Dateiname (Teil nach dem letzten Trennzeichen) wird verglichen
                    string column = settings.FileNameFilterMode == "startswith" ? FileNameColumn : "Path";
                    var fileClauses = new List<string>();
                    for (int i = 0; i < parts.Count; i++)
                    {
                        string pName = isInclude ? $"$incFn{i}" : $"$exFn{i}";
                        string pattern = settings.FileNameFilterMode switch
                        {
                            "startswith" => $"{parts[i]}%",
                            "endswith" => $"%{parts[i]}",
                            _ => $"%{parts[i]}%"
                        };
                        fileClauses.Add($"{column} {(isInclude != isNegated ? "LIKE" : "NOT LIKE")} {pName}");
                        parameters[pName] = pattern;
                    }
                    string op = isInclude != isNegated ? " OR " : " AND ";
                    whereClauses.Add($"({string.Join(op, fileClauses)})");
                };
                addFilenameWhere(settings.IncludeFileNameParts, true);
                addFilenameWhere(settings.ExcludeFileNameParts, false);

                // 3. Dateityp-Filter anwenden
                if (settings.IncludeFileTypes.Any())
                {
                    // Include types win over exclude types here as well.
                    var fileTypeClauses = new List<string>();
                    for (int i = 0; i < settings.IncludeFileTypes.Count; i++)
                    {
                        string pName = $"$incFt{i}";
                        fileTypeClauses.Add($"Path LIKE {pName}");
                        parameters[pName] = $"%{settings.IncludeFileTypes[i]}";
                    }
                    whereClauses.Add($"({string.Join(" OR ", fileTypeClauses)})");
                }
                else if (settings.ExcludeFileTypes.Any())
                {
                    var fileTypeClauses = new List<string>();
                    for (int i = 0; i < settings.ExcludeFileTypes.Count; i++)
                    {
                        string pName = $"$exFt{i}";
                        fileTypeClauses.Add($"Path NOT LIKE {pName}");
                        parameters[pName] = $"%{settings.ExcludeFileTypes[i]}";
                    }
                    whereClauses.Add($"({string.Join(" AND ", fileTypeClauses)})");
                }

                // 4. Bildformat-Filter anwenden
                switch (settings.ImageFormatFilter)
                {
                    case "Querformat":
                        whereClauses.Add("Width > Height");
                        break;
                    case "Hochformat":
                        whereClauses.Add("Height > Width");
                        break;
                }

                // Always added, so the WHERE is never empty and the reader below only sees
                // non-null keyword strings.
                whereClauses.Add("Keywords IS NOT NULL");

                string whereClause = whereClauses.Any() ? "WHERE " + string.Join(" AND ", whereClauses) : "WHERE Keywords IS NOT NULL";

                using var cmd = conn.CreateCommand();
                cmd.CommandText = $"SELECT Keywords FROM Images {whereClause};";

                foreach (var kvp in parameters)
                {
                    cmd.Parameters.AddWithValue(kvp.Key, kvp.Value);
                }

                using var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var kw = rdr.GetString(0);
                    if (!string.IsNullOrEmpty(kw))
                    {
                        // Same splitting as in GetKeywordsFromFoldersAsync; duplicates across
                        // images collapse in the HashSet.
                        var split = kw.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var s in split)
                        {
                            uniqueKeywords.Add(s);
                        }
                    }
                }

                return uniqueKeywords.OrderBy(k => k).ToList();
            });
        }

        /// <summary>
        /// Ruft asynchron ALLE existierenden Keywords in der gesamten Datenbank ab.
        /// </summary>
        public async Task<List<string>> GetAllKeywordsAsync()
        {
            // Scans every row that has keywords, whatever its folder or filters, so the cost grows
            // with the whole table.
            return await Task.Run(() =>
            {
                var uniqueKeywords = new HashSet<string>();

                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT Keywords FROM Images WHERE Keywords IS NOT NULL";

                using var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var kw = rdr.GetString(0);
                    if (!string.IsNullOrEmpty(kw))
                    {
                        var split = kw.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var s in split)
                        {
                            uniqueKeywords.Add(s);
                        }
                    }
                }

                return uniqueKeywords.OrderBy(k => k).ToList();
            });
        }

        /// <summary>
        /// Hilfsmethode zum Mapping eines SQLite-Datenleserzeilenobjekts (SqliteDataReader) auf ein SlideItem-Modell.
        /// Wandelt die Aufnahmezeit sowie den pipe-separierten Keyword-String automatisch um.
        /// </summary>
        private SlideItem MapReaderToSlideItem(SqliteDataReader rd)
        {
            // Reads by fixed index, so every SELECT passed here must list Id, Path, Taken, Camera,
            // Lens, FocalLength, FileSizeBytes, Width, Height, Keywords, LastModified and
            // Orientation in that order; LastModified at index 10 is not copied into the item.
            DateTime? takenUtc = null;
            var taken = rd.IsDBNull(2) ? null : rd.GetString(2);
            // Taken was written with ToString("o") after ToUniversalTime, so it ends in Z, and
            // RoundtripKind parses it back as a UTC DateTime. A string not in that exact format
            // leaves Taken null instead of throwing.
            if (taken != null && DateTime.TryParseExact(taken, "o", System.Globalization.CultureInfo.InvariantCulture,
                                                     System.Globalization.DateTimeStyles.RoundtripKind, out var parsed))
            {
                takenUtc = parsed;
            }

            var keywordsStr = rd.IsDBNull(9) ? null : rd.GetString(9);
            var orientation = rd.IsDBNull(11) ? null : rd.GetString(11);

            // Width and Height become the PixelSize tuple, and a NULL Keywords column becomes an
            // empty list, never null.
            return new SlideItem
            {
                Id = rd.GetInt64(0),
                Path = rd.GetString(1),
                Taken = takenUtc,
                Camera = rd.IsDBNull(3) ? null : rd.GetString(3),
                Lens = rd.IsDBNull(4) ? null : rd.GetString(4),
                FocalLength = rd.IsDBNull(5) ? null : rd.GetString(5),
                FileSizeBytes = rd.GetInt64(6),
                PixelSize = (rd.GetInt32(7), rd.GetInt32(8)),
                Keywords = keywordsStr?.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>(),
                Orientation = orientation
            };
        }

        /// <summary>
        /// Erstellt einen neuen Ordner-Cache für den Ordner-Hash und ersetzt dabei einen bestehenden Eintrag mit demselben Hash.
        /// Die zugehörigen Einträge in 'CacheImages' werden per ON DELETE CASCADE entfernt.
        /// Gibt die ID des neu angelegten Cache-Eintrags zurück.
        /// </summary>
        public async Task<long> CreateCacheEntryAsync(string foldersHash, bool includeSubfolders)
        {
            // The delete and the insert share one transaction, so a failure leaves the previous
            // cache row in place rather than none.
            return await Task.Run(() =>
            {
                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var tx = conn.BeginTransaction();

                // Vorhandenen Eintrag und verknüpfte CacheImages löschen (ON DELETE CASCADE).
                using (var cmdDel = conn.CreateCommand())
                {
                    // Matches on the hash only, so a cache for the same folders with the other
                    // IncludeSubfolders value is removed too; otherwise the UNIQUE FoldersHash
                    // column would reject the insert below.
                    cmdDel.CommandText = "DELETE FROM Caches WHERE FoldersHash = $h;";
                    cmdDel.Parameters.AddWithValue("$h", foldersHash);
                    cmdDel.ExecuteNonQuery();
                }

                // Neuen Cache anlegen
                long newCacheId;
                using (var cmdIns = conn.CreateCommand())
                {
                    // The new row starts with TotalImages 0 and no KeywordsJson.
                    // FinalizeCacheEntryAsync fills both and links the images; until then,
                    // TryLoadSlidesFromCacheAsync finds this cache with no images.
                    cmdIns.CommandText = @"
                        INSERT INTO Caches(FoldersHash, IncludeSubfolders, LastScan, TotalImages) 
                        VALUES($h, $inc, $ls, 0)
                        RETURNING Id;";
                    cmdIns.Parameters.AddWithValue("$h", foldersHash);
                    cmdIns.Parameters.AddWithValue("$inc", includeSubfolders ? 1 : 0);
                    cmdIns.Parameters.AddWithValue("$ls", DateTime.UtcNow.ToString("o"));
                    // RETURNING Id hands back the AUTOINCREMENT key in the same statement, and
                    // Convert unboxes the long from ExecuteScalar.
                    newCacheId = Convert.ToInt64(cmdIns.ExecuteScalar());
                }

                tx.Commit();
                return newCacheId;
            });
        }

        /// <summary>
        /// Führt in einer abgeschlossenen Transaction ein Upsert (Update oder Insert) für einen Batch an Bildern aus.
        /// Versucht zuerst ein UPDATE der Metadaten; falls das Bild den Pfad noch nicht kennt, wird es per INSERT neu angelegt.
        /// Gibt die Anzahl der eingefügten und aktualisierten Datensätze zurück.
        /// </summary>
        public async Task<(int newCount, int updCount)> UpsertImageBatchAsync(List<SlideItem> slideBatch)
        {
            // The whole batch commits once at the end. An exception on any image disposes the
            // transaction without a commit, so none of the batch is written.
            return await Task.Run(() =>
            {
                int insertedCount = 0;
                int updatedCount = 0;

                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var tx = conn.BeginTransaction();

                // Both commands are set up once and reused for every image; only the parameter
                // values change per row.
                using var cmdUpd = conn.CreateCommand();
                cmdUpd.CommandText = @"
                    UPDATE Images SET 
                      Taken=$t, Camera=$c, Lens=$l, FocalLength=$f, FileSizeBytes=$sz, 
                      Width=$w, Height=$h, LastModified=$lm, Keywords=$kw, Orientation=$o
                    WHERE Path = $p;";

                using var cmdIns = conn.CreateCommand();
                cmdIns.CommandText = @"
                    INSERT INTO Images(Path, Taken, Camera, Lens, FocalLength, FileSizeBytes, Width, Height, LastModified, Keywords, Orientation)
                    VALUES($p, $t, $c, $l, $f, $sz, $w, $h, $lm, $kw, $o);";

                // Both commands get the same eleven named parameters, and the UPDATE uses $p only
                // in its WHERE.
                var paramNames = new[] { "$p", "$t", "$c", "$l", "$f", "$sz", "$w", "$h", "$lm", "$kw", "$o" };
                foreach (var pn in paramNames)
                {
                    // Null placeholders, each overwritten before the first execution.
                    cmdUpd.Parameters.Add(new SqliteParameter(pn, null));
                    cmdIns.Parameters.Add(new SqliteParameter(pn, null));
                }

                foreach (var img in slideBatch)
                {
                    // LastModified comes from the file system here, not from the SlideItem, so it
                    // matches what TryLoadSlidesFromCacheAsync reads later. For a missing file,
                    // FileInfo does not throw but reports a fixed placeholder time.
                    var fi = new FileInfo(img.Path);
                    // ToUniversalTime treats a DateTime of Unspecified kind as local time; the
                    // round-trip string then ends in Z, which MapReaderToSlideItem expects.
                    var takenStr = img.Taken?.ToUniversalTime().ToString("o");
                    // Example: keywords Berg and See become |Berg|See|, and the surrounding pipes
                    // let the keyword filters match whole words with %|See|%. An empty or null
                    // list stores NULL.
                    var kwStr = (img.Keywords != null && img.Keywords.Any())
                        ? "|" + string.Join("|", img.Keywords) + "|"
                        : null;

                    // Null optional values are sent as DBNull, so the column gets SQL NULL.
                    var cmdParams = new Dictionary<string, object>
                    {
                        { "$p", img.Path },
                        { "$t", (object?)takenStr ?? DBNull.Value },
                        { "$c", (object?)img.Camera ?? DBNull.Value },
                        { "$l", (object?)img.Lens ?? DBNull.Value },
                        { "$f", (object?)img.FocalLength ?? DBNull.Value },
                        { "$sz", img.FileSizeBytes },
                        { "$w", img.PixelSize.Width },
                        { "$h", img.PixelSize.Height },
                        { "$lm", fi.LastWriteTimeUtc.Ticks },
                        { "$kw", (object?)kwStr ?? DBNull.Value },
                        { "$o", (object?)img.Orientation ?? DBNull.Value }
                    };

                    // Parameter dynamisch setzen
                    foreach (var param in cmdParams)
                    {
                        cmdUpd.Parameters[param.Key].Value = param.Value;
                        cmdIns.Parameters[param.Key].Value = param.Value;
                    }

                    // The UPDATE runs first. A count above zero means the path already existed,
                    // and since Path is UNIQUE it is at most one row; otherwise the INSERT adds
                    // it. The counters record which of the two happened.
                    int affected = cmdUpd.ExecuteNonQuery();
                    if (affected > 0)
                    {
                        updatedCount++;
                    }
                    else
                    {
                        cmdIns.ExecuteNonQuery();
                        insertedCount++;
                    }
                }

                tx.Commit();
                // Returned as (inserted, updated), matching the tuple names newCount and updCount.
                return (insertedCount, updatedCount);
            });
        }

        /// <summary>
        /// Speichert oder ersetzt eine Vorschaubild-Miniatur (BLOB) asynchron in der SQLite-Datenbank.
        /// </summary>
        public async Task UpsertThumbnailAsync(long imageId, byte[] thumbnailData)
        {
            // Replaces any existing blob for the image, because ImageId is the primary key of
            // Thumbs.
            await Task.Run(() =>
            {
                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                cmd.CommandText = "INSERT OR REPLACE INTO Thumbs (ImageId, Thumb) VALUES ($id, $thumb);";
                cmd.Parameters.AddWithValue("$id", imageId);
                cmd.Parameters.AddWithValue("$thumb", thumbnailData);

                cmd.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Ruft asynchron die gespeicherten Miniaturdaten (BLOB) zur angegebenen Bild-ID aus der Datenbank ab.
        /// </summary>
        public async Task<byte[]?> GetThumbnailAsync(long imageId)
        {
            return await Task.Run(() =>
            {
                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT Thumb FROM Thumbs WHERE ImageId = $id;";
                cmd.Parameters.AddWithValue("$id", imageId);

                // ExecuteScalar returns null when no thumbnail row exists, and the as-cast keeps
                // the result null in that case.
                return cmd.ExecuteScalar() as byte[];
            });
        }

        /// <summary>
        /// Finalisiert den Cache-Eintrag nach der Metadatenerfassung:
        /// 1) serialisiert alle im Batch gefundenen Keywords aus allSlides als JSON,
        /// 2) aktualisiert TotalImages und LastScan in 'Caches',
        /// 3) schreibt alle verarbeiteten Bild-IDs (allSlides) in die Join-Tabelle 'CacheImages',
        ///    sodass der Cache beim nächsten Start direkt aus der Datenbank geladen werden kann.
        /// </summary>
        public async Task FinalizeCacheEntryAsync(long cacheId, List<SlideItem> allSlides)
        {
            // An empty list returns before any write, so the cache row keeps TotalImages 0 and has
            // no links.
            if (!allSlides.Any()) return;

            await Task.Run(() =>
            {
                // 1. Sortierten & einzigartigen JSON-Array für die Gesamt-Keywords bauen
                var keywordsList = allSlides.SelectMany(s => s.Keywords)
                                        .Distinct()
                                        .OrderBy(k => k)
                                        .ToList();
                // Keywords from all slides, deduplicated and sorted, become a JSON array such as
                // ["Berg","See"] in KeywordsJson.
                string json = JsonSerializer.Serialize(keywordsList);

                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var tx = conn.BeginTransaction();

                // 2. Caches-Zeile aktualisieren
                using (var cmdU = conn.CreateCommand())
                {
                    // TotalImages counts all of allSlides, including slides whose path is not
                    // found in Images below and so gets no link.
                    cmdU.CommandText = "UPDATE Caches SET TotalImages = $ti, KeywordsJson = $kwj, LastScan = $ls WHERE Id = $id;";
                    cmdU.Parameters.AddWithValue("$ti", allSlides.Count);
                    cmdU.Parameters.AddWithValue("$kwj", (object?)json ?? DBNull.Value);
                    cmdU.Parameters.AddWithValue("$ls", DateTime.UtcNow.ToString("o"));
                    cmdU.Parameters.AddWithValue("$id", cacheId);
                    cmdU.ExecuteNonQuery();
                }

                // 3. Alle verarbeiteten Bilder für diesen Cache verlinken
                // Wir machen einen Massenabruf der DB-IDs zu den Pfaden (Chunking)
                var pathToIdMap = new Dictionary<string, long>();
                // Paths are looked up 300 at a time, each chunk as one IN query with parameters
                // $p0 to $p299.
                const int chunkSize = 300;

                foreach (var chunk in allSlides.Select(s => s.Path).Chunk(chunkSize))
                {
                    using var cmdIds = conn.CreateCommand();
                    var paramNames = chunk.Select((p, i) => $"$p{i}").ToArray();
                    cmdIds.CommandText = $"SELECT Id, Path FROM Images WHERE Path IN ({string.Join(",", paramNames)})";
                    for (int i = 0; i < chunk.Length; i++) cmdIds.Parameters.AddWithValue(paramNames[i], chunk[i]);

                    using var rdr = cmdIds.ExecuteReader();
                    while (rdr.Read())
                    {
                        // A path read twice just overwrites the same key with the same id; keys
                        // compare ordinally, like SQL's binary Path match.
                        pathToIdMap[rdr.GetString(1)] = rdr.GetInt64(0);
                    }
                }

                // Mapping in CacheImages speichern
                foreach (var slide in allSlides)
                {
                    // Slides with no stored row are skipped, so UpsertImageBatchAsync must have
                    // written them before this call.
                    if (pathToIdMap.TryGetValue(slide.Path, out long imgId))
                    {
                        using var cmdCi = conn.CreateCommand();
                        // OR IGNORE absorbs repeated paths in allSlides and links left from an
                        // earlier finalize of the same cache id; one insert runs per slide inside
                        // the single transaction.
                        cmdCi.CommandText = "INSERT OR IGNORE INTO CacheImages(CacheId, ImageId) VALUES($cid,$iid);";
                        cmdCi.Parameters.AddWithValue("$cid", cacheId);
                        cmdCi.Parameters.AddWithValue("$iid", imgId);
                        cmdCi.ExecuteNonQuery();
                    }
                }

                // The Caches update and every link become visible together at commit.
                tx.Commit();
            });
        }

        /// <summary>
        /// Durchsucht die Datenbank asynchron nach Bildern, deren Dateien physikalisch nicht mehr existieren,
        /// und löscht die veralteten Einträge endgültig (Self-Healing).
        /// Gibt die Liste der gelöschten Datenbank-IDs zurück.
        /// </summary>
        public async Task<List<long>> CleanupDatabaseAsync()
        {
            // Returns the ids of the deleted rows; an empty list means nothing was removed and no
            // transaction was opened.
            return await Task.Run(() =>
            {
                var toDelete = new List<(long Id, string Path)>();

                // 1. Alle Pfade lesen und auf physische Existenz prüfen
                using (var conn = new SqliteConnection(_connString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT Id, Path FROM Images;";
                        using (var rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                long id = rdr.GetInt64(0);
                                string path = rdr.GetString(1);

                                // File.Exists also returns false for paths that can't be reached
                                // or accessed, so entries on an unavailable drive are deleted as
                                // well. Each row costs one file-system check.
                                if (!System.IO.File.Exists(path))
                                {
                                    toDelete.Add((id, path));
                                }
                            }
                        }
                    }

                    if (!toDelete.Any()) return new List<long>();

                    var deletedIds = toDelete.Select(i => i.Id).ToList();

                    // 2. Veraltete Einträge in einer Transaktion löschen
                    using (var tx = conn.BeginTransaction())
                    {
                        // The reader was disposed when its using block ended, so the deletes run
                        // only after the full scan. They go out one statement per id and commit
                        // together.
                        foreach (var item in toDelete)
                        {
                            using var cmdDel = conn.CreateCommand();
                            cmdDel.CommandText = "DELETE FROM Images WHERE Id = $id;";
                            cmdDel.Parameters.AddWithValue("$id", item.Id);
                            cmdDel.ExecuteNonQuery();
                        }
                        tx.Commit();
                    }

                    return deletedIds;
                }
            });
        }

        /// <summary>
        /// Löscht Datenbank-Einträge, die aufgrund der Aufbewahrungsdauer (LastModified älter als retentionDays) 
        /// als nicht mehr relevant angesehen werden. Gibt die Anzahl der gelöschten Einträge zurück.
        /// </summary>
        public async Task<int> CleanupOldEntriesAsync(int retentionDays)
        {
            // A retention of zero or less disables cleanup and returns 0 without opening the
            // database.
            if (retentionDays <= 0) return 0;

            return await Task.Run(() =>
            {
                // Example: retentionDays 30 sets the cutoff 30 days before now in UTC ticks, and
                // rows whose file was last written before it are deleted. LastModified is the
                // file's write time, not the time it was scanned, so an old photo is removed even
                // if it was indexed recently. A very large value makes AddDays throw
                // ArgumentOutOfRangeException.
                long cutoffTicks = DateTime.UtcNow.AddDays(-retentionDays).Ticks;
                using var conn = new SqliteConnection(_connString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM Images WHERE LastModified < $cutoff;";
                cmd.Parameters.AddWithValue("$cutoff", cutoffTicks);
                // Returns the number of Images rows deleted.
                return cmd.ExecuteNonQuery();
            });
        }
    }
}
