using SlideImageShow.Services;
using SlideImageShow.Services.DisplayStrategies;
using SlideImageShow.Services.Transitions;
using SlideImageShow.Models;
using SlideImageShow.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace SlideImageShow.Views.Controls;

public partial class SlideStage : UserControl, ITransitionHost
{
    /// <summary>
    /// Holds the grid, mosaic or collage view while one is shown; null in single-image mode.
    /// </summary>
    private FrameworkElement? _multiImageContainer;
    private List<GridCellControl> _activeCells = new List<GridCellControl>();
    private CancellationTokenSource? _animationCts;
    /// <summary>
    /// Empty means no container is built, so the next layout request always rebuilds.
    /// </summary>
    private string _currentLayoutKey = string.Empty;

    private readonly IDisplayStrategy _singleImageViewStrategy;
    private readonly IDisplayStrategy _splitViewStrategy;
    private readonly IDisplayStrategy _gridViewStrategy;
    private readonly IDisplayStrategy _collageViewStrategy;
    private IDisplayStrategy? _currentStrategy;

    private ImageLoader? _loader;
    private PlayerService? _player;

    /// <summary>
    /// The two background images swap roles after each crossfade: the active one is on screen, the
    /// inactive one receives the next picture.
    /// </summary>
    private Image _activeBackgroundImage;
    private Image _inactiveBackgroundImage;

    public SlideStage()
    {
        InitializeComponent();
        _singleImageViewStrategy = new SingleImageViewStrategy(this);
        _splitViewStrategy = new SplitViewStrategy(this);
        _gridViewStrategy = new GridViewStrategy(this);
        _collageViewStrategy = new CollageViewStrategy(this);
        _activeBackgroundImage = BackgroundImage1;
        _inactiveBackgroundImage = BackgroundImage2;
    }

    /// <summary>
    /// Teach the UserControl about the services it needs.
    /// This must be called by the parent window before any other method.
    /// </summary>
    /// <param name="loader">An instance of the ImageLoader service.</param>
    /// <param name="player">An instance of the PlayerService.</param>
    public void Initialize(ImageLoader loader, PlayerService player)
    {
        _loader = loader;
        _player = player;
    }

    // These properties explicitly implement the ITransitionHost interface
    Image ITransitionHost.CurrentImage => this.CurrentImage;
    Image ITransitionHost.NextImage => this.NextImage;

    public void AddVisualChild(UIElement child) => StageRoot.Children.Add(child);
    public void RemoveVisualChild(UIElement child) => StageRoot.Children.Remove(child);

    /// <summary>
    /// High-level method called by MainWindow to update the entire stage with a new frame.
    /// This method coordinates overlays and delegates the actual image updates to the active strategy.
    /// It acts as the central dispatcher for all visual changes.
    /// </summary>
    /// <param name="frame">The frame to display.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public async Task UpdateWithFrameAsync(ReadyFrame frame, CancellationToken token)
    {
        // Until Initialize has been called, frames are logged as an error and dropped.
        if (_loader == null || _player == null)
        {
            LogService.LogTrace("ERROR: SlideStage was not initialized with required services.");
            return;
        }

        // Cancels the previous frame's animations first. The new source is linked, so cancelling
        // the outer token also stops this frame.
        _animationCts?.Cancel();
        _animationCts = CancellationTokenSource.CreateLinkedTokenSource(token);
        var linkedToken = _animationCts.Token;

        // Apply background once for the entire frame
        await ApplyBackground(frame.FirstItem, frame.ActiveSettings, _loader);

        // Update overlays
        var item = frame.FirstItem;
        var settings = frame.ActiveSettings;
        var played = _player.PlayedCountForDisplay;
        var total = _player.TotalCountForDisplay;
        var loops = _player.LoopCount;

        // Dynamische Umschaltung der Strategie basierend auf den Einstellungen.
        IDisplayStrategy newStrategy;
        // "Mosaic" shares the grid strategy. Any other value, "Single" included, uses the
        // single-image strategy.
        switch (frame.ActiveSettings.DisplayMode)
        {
            case "Grid":
                newStrategy = _gridViewStrategy;
                break;
            case "Mosaic":
                newStrategy = _gridViewStrategy;
                break;
            case "Collage":
                newStrategy = _collageViewStrategy;
                break;
            case "Split":
                newStrategy = _splitViewStrategy;
                break;
            default:
                newStrategy = _singleImageViewStrategy;
                break;
        }
        var transitionName = frame.Transition.ToString();
        UpdateOverlays(item, settings, played, total, loops, transitionName, frame.Images.Count);

        // Check if the active strategy has changed and clear the old one to prevent artifacts
        if (newStrategy != _currentStrategy && _currentStrategy != null)
        {
            // Clearing runs only on a real change of strategy. On the very first frame there is
            // nothing to clear.
            _currentStrategy.Clear();
        }

        // Jetzt die neue Strategie aktualisieren
        _currentStrategy = newStrategy; // Set the new strategy as the current one
        // Assigned before the await, so a frame that arrives meanwhile compares against the new
        // strategy.
        await _currentStrategy.UpdateAsync(frame, linkedToken);
    }

    /// <summary>
    /// Applies or removes the background effects for the entire stage.
    /// It handles the internal crossfade between the two background elements.
    /// </summary>
    /// <param name="item">The currently displayed SlideItem.</param>
    /// <param name="settings">Active settings.</param>
    /// <param name="loader">An instance of the ImageLoader.</param>
    public async Task ApplyBackground(SlideItem item, AppSettings settings, ImageLoader loader)
    {
        await Task.Yield(); //Ensures the background is always applied on the UI thread.
        StageRoot.Background = Brushes.Transparent;

        // Exact string matches. An unknown mode falls through to a black background.
        bool isSolid = settings.BackgroundMode == "Solid";
        bool isImage = settings.BackgroundMode == "Image";
        bool isBlur = settings.BackgroundMode == "Blur";

        // Wenn der Blur-Effekt NICHT aktiv ist UND aktuell ein aktives Hintergrundbild angezeigt wird,
        // blenden wir es aus, bevor der neue Hintergrund angewendet wird.
        if (!isBlur && _activeBackgroundImage.Source != null)
        {
            // The source is cleared only once the fade completes, so the image stays visible while
            // it fades.
            var fadeOut = new DoubleAnimation(0, TimeSpan.FromSeconds(0.5));
            fadeOut.Completed += (s, e) =>
            {
                _activeBackgroundImage.Source = null;
                _activeBackgroundImage.Visibility = Visibility.Collapsed;
            };
            _activeBackgroundImage.BeginAnimation(Image.OpacityProperty, fadeOut);
        }
        else if (!isBlur)
        {
            // Wenn nicht blur und nichts angezeigt wird, direkt ausblenden
            _activeBackgroundImage.Visibility = Visibility.Collapsed;
            _inactiveBackgroundImage.Visibility = Visibility.Collapsed;
        }

        if (isSolid)
        {
            try
            {
                // The colour is stored without '#'. Example: "336699" becomes "#336699".
                // Unparseable values fall back to black.
                StageRoot.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + settings.BackgroundColor));
            }
            catch
            {
                StageRoot.Background = Brushes.Black;
            }
        }
        else if (isImage && !string.IsNullOrWhiteSpace(settings.BackgroundImagePath))
        {
            try
            {
                var bgImage = await loader.LoadAsync(settings.BackgroundImagePath, (int)ActualWidth, (int)ActualHeight);
                if (bgImage != null)
                {
                    StageRoot.Background = new ImageBrush(bgImage) { Stretch = Stretch.UniformToFill };
                }
                else
                {
                    StageRoot.Background = Brushes.Black;
                }
            }
            catch
            {
                StageRoot.Background = Brushes.Black;
            }
        }
        else if (isBlur)
        {
            try
            {
                BitmapSource bmp;
                // "Static" uses a fixed file; any other BlurType blurs the current slide.
                if (settings.BlurType == "Static")
                {
                    if (string.IsNullOrWhiteSpace(settings.BlurStaticPath))
                    {
                        throw new Exception("Kein statisches Bild für Blur ausgewählt");
                    }
                    bmp = await loader.LoadAsync(settings.BlurStaticPath, (int)ActualWidth, (int)ActualHeight);
                }
                else
                {
                    bmp = await loader.LoadAsync(item, (int)ActualWidth, (int)ActualHeight);
                }

                if (bmp == null)
                {
                    throw new Exception("Bild für Blur-Effekt konnte nicht geladen werden.");
                }

                // Cropped before blurring, so the blur spreads one segment across the whole stage.
                var finalBmp = ApplyCrop(bmp, settings);

                // Uniform can leave bars around the blurred image; they show black.
                if (settings.BackgroundStretch == "Uniform")
                {
                    StageRoot.Background = Brushes.Black;
                }
                // The new picture always goes into the inactive slot, so the visible one is
                // untouched until the fade.
                ApplyImageProperties(_inactiveBackgroundImage, finalBmp, settings);
                // No previous blur image: fade in alone and swap right away so this one becomes
                // active.
                if (_activeBackgroundImage.Source == null)
                {
                    // Kein aktives Hintergrundbild → direkt einblenden ohne Überblendung
                    _inactiveBackgroundImage.BeginAnimation(Image.OpacityProperty, new DoubleAnimation(1, TimeSpan.FromSeconds(0.5)));
                    SwapBackgroundImages();
                }
                else
                {
                    // Crossfade zwischen aktivem und neuem Hintergrundbild
                    var fadeOutIn = new Storyboard();
                    var fadeInAnimation = new DoubleAnimation(1, TimeSpan.FromSeconds(0.5));
                    Storyboard.SetTarget(fadeInAnimation, _inactiveBackgroundImage);
                    Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath(Image.OpacityProperty));
                    var fadeOutAnimation = new DoubleAnimation(0, TimeSpan.FromSeconds(0.5));
                    Storyboard.SetTarget(fadeOutAnimation, _activeBackgroundImage);
                    Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(Image.OpacityProperty));
                    fadeOutIn.Children.Add(fadeInAnimation);
                    fadeOutIn.Children.Add(fadeOutAnimation);
                    var fadingOut = _activeBackgroundImage; // Bild, das diese Überblendung ausblendet
                    fadeOutIn.Completed += (s, e) =>
                    {
                        if (_activeBackgroundImage != fadingOut) return; // eine spätere Überblendung hat schon getauscht
                        // Altes aktives Bild aufräumen
                        _activeBackgroundImage.Source = null;
                        _activeBackgroundImage.Visibility = Visibility.Collapsed;
                        SwapBackgroundImages();
                    };
                    // Both fades share one storyboard, so they start together and complete
                    // together.
                    fadeOutIn.Begin();
                }
            }
            catch
            {
                StageRoot.Background = Brushes.Black;
            }
        }
        else
        {
            StageRoot.Background = Brushes.Black;
        }
    }

    /// <summary>
    /// Vertauscht die Rollen der aktiven und inaktiven Hintergrundbilder
    /// </summary>
    private void SwapBackgroundImages()
    {
        var temp = _activeBackgroundImage;
        _activeBackgroundImage = _inactiveBackgroundImage;
        _inactiveBackgroundImage = temp;
    }

    /// <summary>
    /// Wendet alle Bildeigenschaften auf das Zielbild an (ohne Deckkraft)
    /// </summary>
    private void ApplyImageProperties(System.Windows.Controls.Image target, BitmapSource bmp, AppSettings settings)
    {
        target.Source = bmp;
        // Throws on an unknown stretch name; every current caller is inside a try that falls back
        // to black.
        target.Stretch = Enum.Parse<Stretch>(settings.BackgroundStretch);
        target.RenderTransformOrigin = new Point(0.5, 0.5);
        // BlurZoomPercent 10 gives a scale of 1.1 about the centre.
        var zoomFactor = 1.0 + (settings.BlurZoomPercent / 100.0);
        target.RenderTransform = new ScaleTransform(zoomFactor, zoomFactor);
        target.Effect = new BlurEffect { Radius = settings.BlurStrength, RenderingBias = RenderingBias.Performance };
        target.Visibility = Visibility.Visible;
    }

    public void ShowImmediate(BitmapSource bmp)
    {
        // The multi-image container is removed first so it cannot cover the single image.
        ClearMultiImageViews();
        CurrentImage.BeginAnimation(Image.OpacityProperty, null); // gehaltene Ausblendung aus PrepareMultiImageContainer entfernen
        CurrentImage.Source = bmp;
        CurrentImage.Opacity = 1.0;
        NextImage.Source = null;
        NextImage.Opacity = 0.0;
    }

    /// <summary>
    /// Updates the content of the image count overlay with the total, played, and remaining image counts,
    /// based on the current settings.
    /// </summary>
    /// <param name="playedCount">The total number of images played so far.</param>
    /// <param name="totalCount">The total number of images in the current list.</param>
    /// <param name="loopCount">The number of times the current list has looped.</param>
    /// <param name="gridImageCount">The number of images currently displayed on the stage.</param>
    /// <param name="settings">Active settings.</param>
    /// <param name="activeEffectName">Der Name des aktuell aktiven Effekts (z.B. ein Übergang oder Deckblatt).</param>
    public void UpdateOverlays(SlideItem item, AppSettings settings, int playedCount, int totalCount, int loopCount,
                              string activeEffectName, int gridImageCount = 1)
    {
        // EXIF and file-name overlays only show in "Single" mode. The effect name and the counters
        // show in every mode.
        var isSingleMode = settings.DisplayMode == "Single";

        // --- EXIF-Overlay ---
        var showExifOverlay = settings.ShowExif && isSingleMode;
        ExifOverlay.Visibility = showExifOverlay ? Visibility.Visible : Visibility.Collapsed;
        if (showExifOverlay)
        {
            ExifDateText.Text = settings.ShowDate && item.Taken.HasValue ? $"Datum: {item.Taken.Value.ToLocalTime():yyyy-MM-dd HH:mm:ss}" : "";
            ExifCameraText.Text = settings.ShowCamera && !string.IsNullOrEmpty(item.Camera) ? $"Kamera: {item.Camera}" : "";
            ExifLensText.Text = settings.ShowLens && !string.IsNullOrWhiteSpace(item.Lens) ? $"Objektiv: {item.Lens}" : "";
            ExifFocalText.Text = settings.ShowFocal && !string.IsNullOrEmpty(item.FocalLength) ? $"Brennweite: {item.FocalLength}" : "";
            ExifResText.Text = (settings.ShowResolution && (item.PixelSize.Width != 0 || item.PixelSize.Height != 0)) ? $"Auflösung: {item.PixelSize.Width}x{item.PixelSize.Height}" : "";
            // 1 KB is 1024 bytes. Example: 2,560,000 bytes shows as 2500.0 KB, with the current
            // culture's decimal separator.
            ExifSizeText.Text = (settings.ShowFileSize && item.FileSizeBytes > 0) ? $"Größe: {(item.FileSizeBytes / 1024.0):F1} KB" : "";
        }

        // --- Dateiname-Overlay ---
        var showFileOverlay = settings.ShowFileName && isSingleMode;
        FileNameOverlay.Visibility = showFileOverlay ? Visibility.Visible : Visibility.Collapsed;
        if (showFileOverlay)
        {
            FileNameText.Text = Path.GetFileName(item.Path);
        }

        // --- Effektname-Overlay ---
        EffectNameOverlay.Visibility = settings.ShowActiveEffect ? Visibility.Visible : Visibility.Collapsed;
        if (settings.ShowActiveEffect)
        {
            EffectNameText.Text = string.Format(Strings.Overlay_EffectName, activeEffectName);
        }

        // --- Bildzähler-Overlay ---
        var isAnyCountVisible = settings.ShowTotalCount || settings.ShowPlayedCount || settings.ShowRemainingCount ||
                                (settings.ShowLoopCount && loopCount > 0);

        // With a total of 0 the counter stays hidden whatever flags are set.
        ImageCountOverlay.Visibility = (isAnyCountVisible && totalCount > 0) ? Visibility.Visible : Visibility.Collapsed;

        if (isAnyCountVisible && totalCount > 0)
        {
            var countParts = new List<string>();

            if (settings.ShowPlayedCount)
            {
                if (gridImageCount > 1)
                {
                    // In multi-image views the counter shows the range on screen. Example: played
                    // 12 with 4 images gives "9 - 12"; the start never drops below 1.
                    var endNumber = playedCount; // higher index equals later in playback
                    var startNumber = Math.Max(1, endNumber - gridImageCount + 1);
                    countParts.Add($"Bilder: {startNumber} - {endNumber}");
                }
                else
                {
                    countParts.Add($"Abgespielt: {playedCount}");
                }
            }
            if (settings.ShowTotalCount)
            {
                countParts.Add($"Gesamt: {totalCount}");
            }
            if (settings.ShowRemainingCount)
            {
                // Clamped so it never shows a negative count.
                var remaining = totalCount - playedCount;
                countParts.Add($"Verbleibend: {Math.Max(0, remaining)}");
            }
            if (settings.ShowLoopCount && loopCount > 0)
            {
                countParts.Add($"Wiederholungen: {loopCount}");
            }
            ImageCountText.Text = string.Join(" / ", countParts);
        }
    }

    /// <summary>
    /// Animates multiple grid cells in parallel (simultaneously).
    /// First creates/updates the container, then starts all cell animations simultaneously.
    /// </summary>
    public async Task AnimateCellsParallelAsync(List<BitmapSource> bmps, List<SlideItem> items, AppSettings settings,
                                               TransitionType transition, string newLayoutKey, Func<FrameworkElement> viewFactory,
                                               Stretch? stretchOverride, CancellationToken token)
    {
        LogService.LogTrace($"Executing parallel cell animation. New Layout: {newLayoutKey}. Transition: {transition}.");

        PrepareMultiImageContainer(newLayoutKey, viewFactory);

        // Guards against a factory that returns null.
        if (_multiImageContainer == null) return;

        try
        {
            var animationTasks = new List<Task>();
            LogService.LogTrace($"Container ready with {_activeCells.Count} cells. Starting parallel animation loop.");

            // Start ALL cell animations simultaneously (delay = TimeSpan.Zero)
            for (int i = 0; i < _activeCells.Count; i++)
            {
                // Cells beyond the supplied bitmaps or items are not animated and keep their
                // previous content.
                if (i < bmps.Count && i < items.Count)
                {
                    animationTasks.Add(_activeCells[i].TransitionAsync(bmps[i], settings, transition, TimeSpan.Zero, token, stretchOverride));
                }
            }

            await Task.WhenAll(animationTasks);
            LogService.LogTrace("Parallel cell animation finished.");
        }
        catch (TaskCanceledException)
        {
            LogService.LogTrace("Parallel cell animation was cancelled.");
        }
    }

    /// <summary>
    /// Animiert mehrere Grid-Zellen nacheinander (zeitlich versetzt).
    /// Zuerst wird der Container erstellt/aktualisiert, dann die einzelnen Zellanimationen gestartet.
    /// </summary>
    /// <param name="bmps">Die vorgeladenen Bilder für alle Zellen</param>
    /// <param name="items">Die zugehörigen SlideItems</param>
    /// <param name="settings">Aktuelle App-Einstellungen</param>
    /// <param name="transition">Übergangstyp für alle Zellen</param>
    /// <param name="newLayoutKey">Key string identifying the layout (e.g. '3x3').</param>
    /// <param name="viewFactory">Factory method to create a new container instance for the specified layout.</param>
    /// <param name="stretchOverride">Optional override for the Stretch property of the Image element within each grid cell.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public async Task AnimateCellsSequentiallyAsync(List<BitmapSource> bmps, List<SlideItem> items, AppSettings settings,
                                               TransitionType transition, string newLayoutKey, Func<FrameworkElement> viewFactory,
                                               Stretch? stretchOverride, CancellationToken token)
    {
        LogService.LogTrace($"Executing sequential cell animation. New Layout: {newLayoutKey}. Transition: {transition}, Duration: {settings.TransitionDuration}s, Delay: {settings.GridFadeDelayMs}ms.");

        PrepareMultiImageContainer(newLayoutKey, viewFactory);

        if (_multiImageContainer == null) return;

        try
        {
            var animationTasks = new List<Task>();
            LogService.LogTrace($"Container ready with {_activeCells.Count} cells. Starting animation loop.");

            // Start all cell animations with a calculated delay.
            for (int i = 0; i < _activeCells.Count; i++)
            {
                if (i < bmps.Count && i < items.Count)
                {
                    // Cell i starts i times the delay later. Example: 150 ms puts cell 3 at 450
                    // ms.
                    var delay = TimeSpan.FromMilliseconds(i * settings.GridFadeDelayMs);
                    animationTasks.Add(_activeCells[i].TransitionAsync(bmps[i], settings, transition, delay, token, stretchOverride));
                }
            }

            // Only TaskCanceledException is handled below; any other exception reaches the caller.
            await Task.WhenAll(animationTasks);
            LogService.LogTrace("Sequential cell animation finished.");
        }
        catch (TaskCanceledException)
        {
            LogService.LogTrace("Sequential cell animation was cancelled.");
        }
    }

    /// <summary>
    /// Private helper method that manages the multi-image container state.
    /// It ensures that when the layout changes, the container is rebuilt,
    /// preventing the frame from being recreated for every new image.
    /// </summary>
    /// <param name="newLayoutKey">Key string identifying the layout (e.g. '3x3').</param>
    /// <param name="viewFactory">Factory method to create a new instance of the Mosaic/Collage container.</param>
    private void PrepareMultiImageContainer(string newLayoutKey, Func<FrameworkElement> viewFactory)
    {
        // If the layout has changed, or if the container doesn't exist yet
        if (newLayoutKey != _currentLayoutKey || _multiImageContainer is null)
        {
            LogService.LogTrace($"Layout has changed or is new. Rebuilding container.");

            // 1. Clean up the old container
            ClearMultiImageViews();

            // 2. Create the new container
            _currentLayoutKey = newLayoutKey;
            // The key is set after clearing because ClearMultiImageViews resets it to empty. An
            // unchanged key keeps the container, so its cells animate in place.
            _multiImageContainer = viewFactory.Invoke();

            // 3. Find and cache the cells of the new container
            // The container is either a Border wrapping a Panel, or a Panel itself
            UIElementCollection? children = null;
            // Only direct GridCellControl children are collected. Their order decides which bitmap
            // index each cell receives.
            if (_multiImageContainer is Border b && b.Child is Panel bp) children = bp.Children;
            else if (_multiImageContainer is Panel p) children = p.Children;

            _activeCells = children?.OfType<GridCellControl>().ToList() ?? new List<GridCellControl>();

            // 4. Eine sanfte Überblendung der alten Einzelbildanzeige, falls schon eine vorhanden ist
            if (CurrentImage.Source != null)
            {
                // After completion the animation holds Opacity at 0; ShowImmediate removes it.
                var fadeOut = new DoubleAnimation(0, TimeSpan.FromSeconds(0.5));
                fadeOut.Completed += (s, e) =>
                {
                    CurrentImage.Source = null;
                };
                CurrentImage.BeginAnimation(Image.OpacityProperty, fadeOut);
            }

            // 5. Den neuen Container zum Stage hinzufügen
            StageRoot.Children.Insert(StageRoot.Children.IndexOf(NextImage) + 1, _multiImageContainer); // unter den Einblendungen
        }
    }

    /// <summary>
    /// Resets the layout key so the next request rebuilds, and makes the single images visible
    /// again without touching their opacity.
    /// </summary>
    public void ClearMultiImageViews()
    {
        if (_multiImageContainer != null)
        {
            StageRoot.Children.Remove(_multiImageContainer);
            _multiImageContainer = null;
        }
        _activeCells.Clear();
        _currentLayoutKey = string.Empty;
        CurrentImage.Visibility = Visibility.Visible;
        NextImage.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Berechnet das Abmessungspaar, das ein Bild innerhalb des vorhandenen Raums auf der `SlideStage` einnehmen sollte,
    /// gemäß der in den Einstellungen gewählten Seitenverhältniseinstellung.
    /// </summary>
    /// <param name="settings">Aktive Einstellungen</param>
    /// <returns>Breite und Höhe für das gewählte Seitenverhältnis innerhalb der Stage, oder (0,0), wenn die Stage keine Größe hat.</returns>
    public (double Width, double Height) CalculateGridDimensions(AppSettings settings)
    {
        // Zero before the first layout pass, which yields (0, 0).
        double availableWidth = StageRoot.ActualWidth;
        double availableHeight = StageRoot.ActualHeight;

        if (availableWidth <= 0 || availableHeight <= 0)
        {
            return (0, 0);
        }

        // 1. Determine the target aspect ratio from settings.
        double targetRatio;
        switch (settings.GridAspectRatioMode)
        {
            case "Square":
                targetRatio = 1.0;
                break;
            case "Classic":
                targetRatio = 4.0 / 3.0;
                break;
            case "Photo":
                targetRatio = 3.0 / 2.0;
                break;
            case "Widescreen":
                targetRatio = 16.0 / 9.0;
                break;
            // The custom ratio is used as stored.
            case "Custom":
                targetRatio = settings.GridCustomAspectRatio;
                break;
            case "Container":
            default:
                targetRatio = availableWidth / availableHeight;
                break;
        }

        // 2. Calculate the required dimensions to fit the target ratio into the available space.
        double containerRatio = availableWidth / availableHeight;

        double collageWidth, collageHeight;

        // Example: a 1920x1080 stage (1.78) with Classic (1.33) is height-bound, giving 1440x1080.
        // Widescreen on 1024x768 is width-bound, giving 1024x576.
        if (targetRatio > containerRatio)
        {
            // Collage is wider than the container -> width is the constraint.
            collageWidth = availableWidth;
            collageHeight = availableWidth / targetRatio;
        }
        else
        {
            // Collage is taller or the same ratio -> height is the constraint.
            collageHeight = availableHeight;
            collageWidth = availableHeight * targetRatio;
        }

        return (collageWidth, collageHeight);
    }

    /// <summary>
    /// Scale and crop the image before applying the blur effect to extend the blur beyond the image border.
    /// </summary>
    /// <param name="source">Original picture to clip.</param>
    /// <param name="settings">The current settings, containing information about the desired crop grid (e.g. '3x3') and the selected segment ('BlurGridSelection').</param>
    /// <returns>Returns either the clipped part of the source image or the original image source if no cropping is required.</returns>
    public BitmapSource ApplyCrop(BitmapSource source, AppSettings settings)
    {
        // Empty or "1x1" means the whole image is used.
        if (string.IsNullOrEmpty(settings.BlurGridType) || settings.BlurGridType == "1x1")
        {
            return source;
        }

        var dims = settings.BlurGridType.Split('x');
        // Expects "rows x cols" such as "3x3"; anything else returns the source unchanged.
        if (dims.Length != 2 || !int.TryParse(dims[0], out int rows) || !int.TryParse(dims[1], out int cols))
        {
            return source;
        }

        int totalSegments = cols * rows;
        // Clamp selection to available segments (1-based to 0-based for math)
        int segmentIndex = System.Math.Clamp(settings.BlurGridSelection - 1, 0, totalSegments - 1);

        // Segments are numbered row by row from the top left.
        int row = segmentIndex / cols;
        int col = segmentIndex % cols;

        // Example: 1000x750 in 3x3 gives segments of 333.33x250. Selection 6 is index 5, which is
        // row 1, column 2, so x=666, y=250, width 334.
        double segmentWidth = (double)source.PixelWidth / cols;
        double segmentHeight = (double)source.PixelHeight / rows;

        int x = (int)(col * segmentWidth);
        int y = (int)(row * segmentHeight);

        int width = (int)System.Math.Ceiling(segmentWidth);
        int height = (int)System.Math.Ceiling(segmentHeight);

        // Boundary safety
        if (x + width > source.PixelWidth) width = source.PixelWidth - x;
        if (y + height > source.PixelHeight) height = source.PixelHeight - y;

        if (width <= 0 || height <= 0) return source;

        return new CroppedBitmap(source, new Int32Rect(x, y, width, height));
    }
}
