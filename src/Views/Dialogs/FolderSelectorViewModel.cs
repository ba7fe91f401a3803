/*
 * Backs a folder-picker dialog. It builds a list of root entries from special user folders, cloud
 * folders and ready drives. Selecting a directory, either through SelectedDirectory or
 * SelectAndExpandPath, starts LoadThumbnailsAsync. That method uses the shared _thumbnailCts to
 * cancel any earlier load, decodes thumbnails with limited concurrency and adds them to
 * ThumbnailPreviews on the dispatcher in batches. Each thumbnail comes from the database if
 * present, then from a disk cache named by a SHA-256 hash of the file path, and otherwise is
 * decoded from the image and written to that cache.
 */
using SlideImageShow.Models;
using SlideImageShow.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SlideImageShow.Views.Dialogs
{
    public class FolderSelectorViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<DirectoryItemViewModel> RootDirectories { get; } = new ObservableCollection<DirectoryItemViewModel>();
        public ObservableCollection<ThumbnailViewModel> ThumbnailPreviews { get; } = new ObservableCollection<ThumbnailViewModel>();
        public ObservableCollection<string> FoldersToImport { get; } = new ObservableCollection<string>();

        private bool _isLoading;
        private DirectoryItemViewModel _selectedDirectory;
        /// <summary>
        /// Replaced on every LoadThumbnailsAsync call, after the previous source is cancelled, so
        /// the earlier load is told to stop its waits and UI updates.
        /// </summary>
        private CancellationTokenSource _thumbnailCts;
        private readonly string _cacheDirectory;
        private readonly bool _enableRawSupport;
        private readonly DatabaseService _databaseService;

        public bool IsLoading
        {
            get => _isLoading;
            set { if (_isLoading != value) { _isLoading = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading))); } }
        }

        private string _imageCountStatus = string.Empty;
        public string ImageCountStatus
        {
            get => _imageCountStatus;
            set
            {
                if (_imageCountStatus != value)
                {
                    _imageCountStatus = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageCountStatus)));
                }
            }
        }

        public DirectoryItemViewModel SelectedDirectory
        {
            get => _selectedDirectory;
            set
            {
                // Keeps IsSelected on the items in step with this property by clearing the old
                // item before marking the new one.
                if (_selectedDirectory != value)
                {
                    if (_selectedDirectory != null) _selectedDirectory.IsSelected = false;
                    _selectedDirectory = value;
                    if (_selectedDirectory != null) _selectedDirectory.IsSelected = true;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedDirectory)));
                    // Not awaited, so the setter returns at once while loading continues. Setting
                    // null deselects but leaves the current thumbnails in place.
                    if (_selectedDirectory != null) LoadThumbnailsAsync(_selectedDirectory.FullPath);
                }
            }
        }

        public FolderSelectorViewModel(bool enableRawSupport, DatabaseService databaseService)
        {
            _enableRawSupport = enableRawSupport;
            _databaseService = databaseService;

            // Cache und alle Festplatten initialisieren
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string appFolder = Path.Combine(appData, "SlideImageShow");
            _cacheDirectory = Path.Combine(appFolder, "ThumbCache");
            // CreateDirectory does nothing if the cache folder already exists.
            Directory.CreateDirectory(_cacheDirectory);

            // Roots appear in call order: special folders first, then cloud folders, then drives.
            // SelectAndExpandPath relies on this order because it takes the first root that
            // matches.
            AddSpecialFolder(Environment.SpecialFolder.Desktop);
            AddSpecialFolder(Environment.SpecialFolder.MyDocuments);
            AddSpecialFolder(Environment.SpecialFolder.MyPictures);
            AddSpecialFolder(Environment.SpecialFolder.MyVideos);
            AddSpecialFolder(Environment.SpecialFolder.MyMusic);
            AddSpecialFolder(Environment.SpecialFolder.UserProfile, "Downloads");
            // A null path makes AddCloudStorage look for a folder with this name inside the user
            // profile.
            AddCloudStorage("OneDrive", null);
            AddCloudStorage("Google Drive", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Google Drive"));
            // Drives that are not ready are skipped, for example an empty optical drive.
            foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady))
            {
                // A drive "D:\" labelled "Data" is shown as "D:\ (Data)". A drive without a label
                // shows just its name.
                string displayName = string.IsNullOrWhiteSpace(drive.VolumeLabel) ? drive.Name : $"{drive.Name} ({drive.VolumeLabel})";
                RootDirectories.Add(new DirectoryItemViewModel(drive.Name, displayName));
            }
        }

        // Hilfsmethoden
        private void AddSpecialFolder(Environment.SpecialFolder folder, string subfolder = null)
        {
            // Any exception is swallowed, and a folder that does not exist is simply not added.
            // The display name is the last path segment, for example "Downloads".
            try
            {
                string path = Environment.GetFolderPath(folder);
                if (subfolder != null) path = Path.Combine(path, subfolder);
                if (Directory.Exists(path)) RootDirectories.Add(new DirectoryItemViewModel(path, Path.GetFileName(path)));
            }
            catch { }
        }

        private void AddCloudStorage(string name, string specificPath = null)
        {
            string path = specificPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), name);
            if (Directory.Exists(path)) RootDirectories.Add(new DirectoryItemViewModel(path, name));
        }

        public async Task SelectAndExpandPath(string path, Action<DirectoryItemViewModel> bringIntoViewAction)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) return;
            // Both sides end in a separator before the prefix test, so a root "C:\Dat" does not
            // match "C:\Data". A drive root "C:\" is trimmed to "C:" and gets its separator back.
            // The first match wins, so a path under Pictures resolves under that entry rather than
            // under its drive.
            var rootDir = RootDirectories.FirstOrDefault(d => (path + Path.DirectorySeparatorChar).StartsWith(d.FullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
            if (rootDir == null) return;

            // For path "C:\Photos\2020" and root "C:\", this gives "Photos\2020", which splits
            // into ["Photos", "2020"]. RemoveEmptyEntries drops the leading separator left when
            // the root has no trailing one.
            var relativeParts = path.Substring(rootDir.FullPath.Length)
                                    .Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);

            DirectoryItemViewModel currentItem = rootDir;
            bringIntoViewAction(currentItem);

            foreach (var part in relativeParts)
            {
                currentItem.IsExpanded = true;
                await Task.Delay(50); // Kurze Pause, damit die UI reagieren kann

                // Each child is searched for only after its parent has been expanded and the delay
                // has passed. Names are compared ignoring case.
                var child = currentItem.Children.FirstOrDefault(c => c.Name.Equals(part, StringComparison.OrdinalIgnoreCase));
                if (child == null) return; // Pfad endet hier

                currentItem = child;
                bringIntoViewAction(currentItem);
            }

            // Letztes Element auswählen
            currentItem.IsExpanded = true;
            // Selecting the deepest item goes through the setter, which starts the thumbnail load.
            SelectedDirectory = currentItem;
        }

        public async Task LoadThumbnailsAsync(string folderPath)
        {
            // The cancel happens before the empty-path check, so even an empty path stops a
            // running load. IsLoading is then left as it was.
            _thumbnailCts?.Cancel();
            _thumbnailCts = new CancellationTokenSource();
            var token = _thumbnailCts.Token;

            if (string.IsNullOrEmpty(folderPath))
                return;

            IsLoading = true;

            // Initialisierung im UI-Thread
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ThumbnailPreviews.Clear();
                ImageCountStatus = "Lese Ordner...";
            });

            // If the token is already cancelled when Task.Run is reached, awaiting it throws
            // OperationCanceledException out of this method.
            await Task.Run(async () =>
            {
                try
                {
                    // 1. Dateien im Ordner sammeln
                    var imageFiles = Directory.EnumerateFiles(folderPath)
                        .Where(f => ImageFormats.GetExtensionsWithDot(_enableRawSupport).Contains(Path.GetExtension(f).ToLowerInvariant()))
                        .ToList();

                    if (token.IsCancellationRequested) return;

                    // The count includes every matching file, even files whose thumbnail later
                    // fails.
                    await Application.Current.Dispatcher.InvokeAsync(() => ImageCountStatus = $"{imageFiles.Count} Bilder gefunden");

                    // 2. CPU-Drosselung & Batching
                    int maxConcurrency = Math.Max(1, Environment.ProcessorCount / 2);
                    var semaphore = new SemaphoreSlim(maxConcurrency);

                    const int BATCH_SIZE = 20;
                    var thumbnailBuffer = new List<ThumbnailViewModel>();
                    var bufferLock = new object();

                    // Select is lazy. Task.WhenAll enumerates it and starts every task, and the
                    // semaphore then limits how many pass the wait.
                    var tasks = imageFiles.Select(async file =>
                    {
                        // This sits outside the try because a cancelled wait throws without
                        // acquiring a slot, so Release must not run for it.
                        await semaphore.WaitAsync(token);
                        try
                        {
                            if (token.IsCancellationRequested) return;

                            var bitmap = await GetOrCreateThumbnailAsync(file, token);
                            if (bitmap != null)
                            {
                                var vm = new ThumbnailViewModel { ImageSource = bitmap, OriginalFilePath = file };

                                List<ThumbnailViewModel> batchToDispatch = null;

                                // Tasks resume on thread-pool threads at the same time, so the
                                // buffer is only touched under the lock. A full batch is copied
                                // and cleared inside the lock, and the UI call happens after the
                                // lock is released.
                                lock (bufferLock)
                                {
                                    thumbnailBuffer.Add(vm);
                                    if (thumbnailBuffer.Count >= BATCH_SIZE)
                                    {
                                        // With 45 images, two batches of 20 are sent as they fill,
                                        // and the last 5 are flushed after WhenAll.
                                        batchToDispatch = new List<ThumbnailViewModel>(thumbnailBuffer);
                                        thumbnailBuffer.Clear();
                                    }
                                }

                                if (batchToDispatch != null)
                                {
                                    // Order is kept only within a batch. Batches arrive in the
                                    // order they fill.
                                    await Application.Current.Dispatcher.InvokeAsync(() =>
                                    {
                                        // OrderBy beibehalten, um Bilder im Batch sortiert zu halten
                                        foreach (var item in batchToDispatch.OrderBy(i => i.OriginalFilePath))
                                            ThumbnailPreviews.Add(item);
                                    }, DispatcherPriority.Background, token);
                                }
                            }
                        }
                        finally { semaphore.Release(); }
                    });

                    await Task.WhenAll(tasks);

                    // All tasks have finished by this point, so the remaining buffer is read
                    // without the lock.
                    if (thumbnailBuffer.Any())
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            foreach (var item in thumbnailBuffer.OrderBy(i => i.OriginalFilePath))
                                ThumbnailPreviews.Add(item);
                            thumbnailBuffer.Clear();
                        }, DispatcherPriority.Background, token);
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception)
                {
                    // Other failures, such as the folder being unreadable, show a status message.
                    // The message is suppressed once a newer load has cancelled this one.
                    if (!token.IsCancellationRequested)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() => ImageCountStatus = "Zugriff verweigert");
                    }
                }
            }, token);

            // Only a load that was not superseded clears IsLoading, so an older load cannot turn
            // off the indicator for a newer one.
            if (!token.IsCancellationRequested)
                IsLoading = false;
        }

        /// <summary>
        /// Tries the database first, then the disk cache, then decodes the source file. A result of
        /// null means no thumbnail.
        /// </summary>
        private async Task<BitmapImage> GetOrCreateThumbnailAsync(string filePath, CancellationToken token)
        {
            // Zuerst aus der Datenbank laden
            var slideItem = await _databaseService.GetSlideItemByPathAsync(filePath);
            if (slideItem != null)
            {
                var thumbnailData = await _databaseService.GetThumbnailAsync(slideItem.Id);
                if (thumbnailData != null)
                {
                    return await CreateBitmapFromBytes(thumbnailData);
                }
            }

            // Falls nicht in DB, Hash-basiertes Caching
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(filePath)));
            var thumbPath = Path.Combine(_cacheDirectory, hash + ".jpg");
            BitmapImage bitmap = null;

            try
            {
                var fileInfo = new FileInfo(filePath);
                // The cached file counts only if it was created at or after the source's last
                // write. A source edited later is decoded again.
                if (File.Exists(thumbPath) && new FileInfo(thumbPath).CreationTimeUtc >= fileInfo.LastWriteTimeUtc)
                {
                    return await LoadBitmapFromPath(thumbPath);
                }

                if (token.IsCancellationRequested) return null;

                // The bitmap is already decoded at 150 px wide, so the cache stores the reduced
                // image.
                bitmap = await CreateBitmapFromPath(filePath);

                if (bitmap != null)
                {
                    var encoder = new JpegBitmapEncoder { QualityLevel = 85 };
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var fs = new FileStream(thumbPath, FileMode.Create))
                    {
                        encoder.Save(fs);
                    }
                    return bitmap;
                }
            }
            catch
            {
                // Ignorieren, wenn Thumbnail-Generierung oder -Laden fehlschlägt
            }

            // This is null when decoding failed. It is non-null when decoding succeeded but
            // writing the cache file threw.
            return bitmap;
        }
        /// <summary>
        /// Cached files go through the same 150 px decode as source images.
        /// </summary>
        private Task<BitmapImage> LoadBitmapFromPath(string path)
        {
            return CreateBitmapFromPath(path);
        }

        private async Task<BitmapImage> CreateBitmapFromPath(string path)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(path, UriKind.Absolute);
                    // Only the width is set, so the height follows the aspect ratio. OnLoad reads
                    // the file fully during EndInit, so the file is not held open. Freeze lets the
                    // bitmap, built on a pool thread, be used on the UI thread. Any failure yields
                    // null.
                    bitmap.DecodePixelWidth = 150;
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    return bitmap;
                }
                catch { return null; }
            });
        }

        private async Task<BitmapImage> CreateBitmapFromBytes(byte[] data)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // No decode width is set, so stored bytes load at their own size. OnLoad is
                    // required because the stream is disposed when the lambda returns.
                    using var ms = new System.IO.MemoryStream(data);
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = ms;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    return bitmap;
                }
                catch { return null; }
            });
        }

        public void AddSelectedFolderToImportList()
        {
            // Duplicates are detected by exact, case-sensitive string comparison.
            if (SelectedDirectory != null && !FoldersToImport.Contains(SelectedDirectory.FullPath)) FoldersToImport.Add(SelectedDirectory.FullPath);
        }

        public void RemoveFoldersFromImportList(IList folderPaths)
        {
            // The paths are copied first so removal never happens while folderPaths is being
            // enumerated, which matters if it is a view over FoldersToImport. Paths not in the
            // list are ignored.
            var pathsToRemove = folderPaths.Cast<string>().ToList();
            foreach (var path in pathsToRemove) if (FoldersToImport.Contains(path)) FoldersToImport.Remove(path);
        }
    }
}
