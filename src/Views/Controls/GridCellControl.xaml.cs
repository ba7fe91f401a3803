/*
 * Shows one image per grid cell and exposes its CurrentImage and NextImage elements and its size
 * through ITransitionHost, so that TransitionManager.RunAsync can animate the cell.
 * TransitionAsync waits for the given delay, runs the chosen transition with the new bitmap, and
 * then reapplies stretch and zoom to CurrentImage. ShowImmediate sets the image directly with no
 * animation. Extra visuals from a transition are added to or removed from the root Grid, and only
 * when the content is a Grid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media; // Wichtig für Transform
using System.Windows.Media.Imaging;
using SlideImageShow.Models;
using SlideImageShow.Services;
using SlideImageShow.Services.Transitions;

namespace SlideImageShow.Views.Controls
{
    public partial class GridCellControl : UserControl, ITransitionHost
    {
        // --- ITransitionHost Interface ---
        Image ITransitionHost.CurrentImage => this.CurrentImage;
        Image ITransitionHost.NextImage => this.NextImage;
        double ITransitionHost.ActualWidth => this.ActualWidth;
        double ITransitionHost.ActualHeight => this.ActualHeight;

        public GridCellControl()
        {
            InitializeComponent();
        }

        public void AddVisualChild(UIElement child)
        {
            (this.Content as Grid)?.Children.Add(child);
        }

        public void RemoveVisualChild(UIElement child)
        {
            (this.Content as Grid)?.Children.Remove(child);
        }

        /// <summary>
        /// Zeigt ein Bild sofort ohne Effekt an.
        /// </summary>
        public void ShowImmediate(BitmapSource bmp)
        {
            CurrentImage.Source = bmp;
            CurrentImage.Opacity = 1.0;
            // Clearing NextImage and making it fully transparent leaves only CurrentImage visible.
            NextImage.Source = null;
            NextImage.Opacity = 0.0;
        }

        public void ClearMultiImageViews()
        {
            CurrentImage.Source = null;
            NextImage.Source = null;
        }

        /// <summary>
        /// Wendet Stretch-Modus und Zoom aus den Einstellungen auf das Zielbild an.
        /// </summary>
        public void ApplyDisplayState(AppSettings settings, Image targetImage, Stretch? overrideStretch = null)
        {
            if (targetImage == null) return;

            // 1. Stretch eindeutig bestimmen (Priorität: Direkter Wert > Settings String)
            // Wir kapseln das in die Methode, statt den Wert außen reinzugeben
            Stretch stretch = overrideStretch ?? Stretch.Uniform;
            if (!overrideStretch.HasValue)
            {
                // Enum.Parse ignores case, so "uniformtofill" gives UniformToFill; a null or
                // unknown mode string throws, and the catch falls back to Uniform.
                try { stretch = (Stretch)Enum.Parse(typeof(Stretch), settings.GridImageStretchMode, true); }
                catch { stretch = Stretch.Uniform; }
            }

            if (targetImage.Stretch != stretch)
                targetImage.Stretch = stretch;
            // 2. Transform nur anlegen, wenn notwendig
            if (overrideStretch == null && stretch == Stretch.UniformToFill)
            {
                // The zoom percent is added on top of 100%: 20 gives a scale of 1.2, and -10 gives
                // 0.9.
                double scaleFactor = 1.0 + (settings.GridDisplayZoomPercent / 100.0); 
                targetImage.RenderTransform = new ScaleTransform(scaleFactor, scaleFactor);
                // A centered origin makes the zoom grow evenly from the middle instead of from the
                // top-left corner.
                targetImage.RenderTransformOrigin = new Point(0.5, 0.5);
            }
            else
            {
                // Every other case, including any override, removes an earlier zoom transform.
                targetImage.RenderTransform = null;
            }
        }
        // Asynchrone Transition-Methode
        public async Task TransitionAsync(
            BitmapSource newImage, 
            AppSettings settings, 
            TransitionType transition, 
            TimeSpan delay,
            CancellationToken token,
            Stretch? overrideStretch = null)
        {
            // On cancellation Task.Delay throws TaskCanceledException, which the catch below
            // swallows; other exceptions reach the caller.
            try
            {
                // Wartezeit (Stagger + Delay)
                await Task.Delay(delay, token);

                // Animation durchführen
                var duration = TimeSpan.FromSeconds(settings.TransitionDuration);
                // The transition API takes a list of bitmaps, and a cell passes only its single
                // new image.
                var images = new List<BitmapSource> { newImage };
                
                await TransitionManager.RunAsync(transition, this, images, duration, settings, token);
                // If cancellation is seen after RunAsync returns, the method ends without the
                // final formatting.
                if (token.IsCancellationRequested) return;
                // WICHTIG: Am Ende muss sichergestellt werden, dass das Bild korrekt formatiert ist!
                ApplyDisplayState(settings, CurrentImage, overrideStretch);
            }
            catch (TaskCanceledException)
            {
                // Abbruch ist ok
            }
        }
    }
}
