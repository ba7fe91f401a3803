/*
 * Cuts a picture into a grid of cells and animates each cell on its own schedule, giving blinds
 * that slide out, slide in or flip, and checkerboards that fade cell by cell. For the two slide-in
 * types the cells come from the new bitmap and move into place while the current image fades out.
 * For every other type the cells are cut from the current image and animated away while the new
 * bitmap fades in underneath. Apply puts all animations into the given storyboard, adds the cell
 * grid to the host and returns it, completing the task itself only when no usable source bitmap
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SlideImageShow.Models;

namespace SlideImageShow.Services.Transitions.Effekte
{
    public class BlindsAndCheckerboardEffect : ITransitionEffect
    {
        public bool HandlesCompletion => false;

        public UIElement Apply(Storyboard sb, TransitionType type, ITransitionHost host, List<BitmapSource> bmps, TimeSpan duration, TimeSpan beginTime, AppSettings settings, TaskCompletionSource<bool> tcs, CancellationToken token)
        {
            // True for every type except the two slide-in blinds: the cells then replace the old
            // picture rather than build up the new one.
            bool isReplacement = type != TransitionType.BlindsHorizontalSlideIn && type != TransitionType.BlindsVerticalSlideIn;
            
            BitmapSource sourceForCells = isReplacement
                ? host.CurrentImage.Source as BitmapSource
                : bmps.FirstOrDefault();

            // A source under 2 pixels in either direction is not split into cells, and the
            // transition is completed at once.
            if (sourceForCells == null || sourceForCells.PixelWidth < 2 || sourceForCells.PixelHeight < 2)
            {
                tcs.TrySetResult(true);
                return null;
            }

            if (isReplacement)
            {
                var newBackgroundBmp = bmps.FirstOrDefault();
                // The incoming picture starts invisible and fades in over the same window as the
                // cells leave; with no new bitmap only the cells are animated.
                if (newBackgroundBmp != null)
                {
                    host.NextImage.Source = newBackgroundBmp;
                    host.NextImage.Opacity = 0;
                    var fadeNextIn = new DoubleAnimation(1, duration) { BeginTime = beginTime };
                    Storyboard.SetTarget(fadeNextIn, host.NextImage);
                    Storyboard.SetTargetProperty(fadeNextIn, new PropertyPath(UIElement.OpacityProperty));
                    sb.Children.Add(fadeNextIn);
                }
            }
            else
            {
                // For slide-in the sliding cells form the new picture, so the old image only fades
                // out beneath them.
                var fadeOut = new DoubleAnimation(0, duration) { BeginTime = beginTime };
                Storyboard.SetTarget(fadeOut, host.CurrentImage);
                Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));
                sb.Children.Add(fadeOut);
            }

            // Both calls compute the same uniform-fit size; see CalculateTargetDimensions for the
            // rule and an example.
            var container = new Grid { Width = CalculateTargetDimensions(host.ActualWidth, host.ActualHeight, sourceForCells.PixelWidth, sourceForCells.PixelHeight).width, Height = CalculateTargetDimensions(host.ActualWidth, host.ActualHeight, sourceForCells.PixelWidth, sourceForCells.PixelHeight).height };
            host.AddVisualChild(container);

            int rows, cols;
            switch (type)
            {
                case TransitionType.BlindsHorizontalSlideOut:
                case TransitionType.BlindsHorizontalSlideIn:
                case TransitionType.BlindsHorizontalFlip:
                    rows = 10; cols = 1; break;
                case TransitionType.BlindsVerticalSlideOut:
                case TransitionType.BlindsVerticalSlideIn:
                case TransitionType.BlindsVerticalFlip:
                    rows = 1; cols = 12; break;
                case TransitionType.CheckerboardRandom:
                case TransitionType.CheckerboardSequential:
                    rows = 8; cols = 8; break;
                // Any other type returns null here, after the container and the background fade
                // have already been added.
                default: return null;
            }
            for (int i = 0; i < rows; i++) container.RowDefinitions.Add(new RowDefinition());
            for (int c = 0; c < cols; c++) container.ColumnDefinitions.Add(new ColumnDefinition());

            // Cell sizes stay fractional in source pixels; the grid's equal rows and columns give
            // each cell the same share of the container.
            double cellWidth = sourceForCells.PixelWidth / (double)cols;
            double cellHeight = sourceForCells.PixelHeight / (double)rows;
            var slideDuration = duration;
            var random = new Random();
            // Delay step for the sequential checkerboard: each diagonal r + c starts one step
            // later, so with 8x8 cells the last diagonal (14) starts a full duration after
            // beginTime and ends two durations after it.
            double checkerboardStagger = (duration.TotalMilliseconds / (rows + cols - 2));

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // Origins are truncated and sizes rounded up, so neighbouring cells may
                    // overlap by a pixel and the last one ends exactly at the edge: 1000 pixels
                    // over 12 columns gives 83.33, and column 11 starts at 916 with width 84,
                    // reaching 1000.
                    var cellRect = new Int32Rect((int)(c * cellWidth), (int)(r * cellHeight), (int)Math.Ceiling(cellWidth), (int)Math.Ceiling(cellHeight));
                    var cellBmp = new CroppedBitmap(sourceForCells, cellRect);
                    var cell = new Image { Source = cellBmp, Stretch = Stretch.Fill };
                    Grid.SetRow(cell, r);
                    Grid.SetColumn(cell, c);
                    container.Children.Add(cell);

                    var cellBeginTime = beginTime;
                    // Blinds start in reading order; e.g. 10 cells and 1000 ms give a step of 1000
                    // / 15 = 66.7 ms, so the last cell starts at 600 ms and finishes at 1600 ms.
                    double blindsStagger = (r * cols + c) * (duration.TotalMilliseconds / (rows * cols * 1.5));
                    
                    switch (type)
                    {
                        case TransitionType.BlindsHorizontalSlideOut:
                        case TransitionType.BlindsVerticalSlideOut:
                        case TransitionType.BlindsHorizontalSlideIn:
                        case TransitionType.BlindsVerticalSlideIn:
                        case TransitionType.BlindsHorizontalFlip:
                        case TransitionType.BlindsVerticalFlip:
                            cellBeginTime += TimeSpan.FromMilliseconds(blindsStagger);
                            break;
                        case TransitionType.CheckerboardSequential:
                            cellBeginTime += TimeSpan.FromMilliseconds((r + c) * checkerboardStagger);
                            break;
                        case TransitionType.CheckerboardRandom:
                            // A random start anywhere in the first 70% of the duration, so every
                            // cell has finished by 1.7 durations after beginTime.
                            cellBeginTime += TimeSpan.FromMilliseconds(random.NextDouble() * (duration.TotalMilliseconds * 0.7));
                            break;
                    }
                    
                    switch (type)
                    {
                        case TransitionType.BlindsHorizontalSlideIn:
                            // Slide-in cells start a full container height away, even rows above
                            // and odd rows below, and animate back to offset 0; the one-value
                            // DoubleAnimation runs from the current value.
                            cell.RenderTransform = new TranslateTransform(0, r % 2 == 0 ? -container.Height : container.Height);
                            var slideY = new DoubleAnimation(0, slideDuration) { BeginTime = cellBeginTime };
                            Storyboard.SetTarget(slideY, cell); Storyboard.SetTargetProperty(slideY, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)")); sb.Children.Add(slideY);
                            break;

                        case TransitionType.BlindsVerticalSlideIn:
                            // The same along X: even columns come in from the left, odd ones from
                            // the right.
                            cell.RenderTransform = new TranslateTransform(c % 2 == 0 ? -container.Width : container.Width, 0);
                            var slideX = new DoubleAnimation(0, slideDuration) { BeginTime = cellBeginTime };
                            Storyboard.SetTarget(slideX, cell); Storyboard.SetTargetProperty(slideX, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)")); sb.Children.Add(slideX);
                            break;

                        case TransitionType.BlindsHorizontalSlideOut:
                            cell.RenderTransform = new TranslateTransform();
                            // Slide-out reverses this: cells start in place and leave by a full
                            // container height, alternating direction by row.
                            var exitY = new DoubleAnimation(0, r % 2 == 0 ? -container.Height : container.Height, slideDuration) { BeginTime = cellBeginTime };
                            Storyboard.SetTarget(exitY, cell); Storyboard.SetTargetProperty(exitY, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)")); sb.Children.Add(exitY);
                            break;

                        case TransitionType.BlindsVerticalSlideOut:
                            cell.RenderTransform = new TranslateTransform();
                            var exitX = new DoubleAnimation(0, c % 2 == 0 ? -container.Width : container.Width, slideDuration) { BeginTime = cellBeginTime };
                            Storyboard.SetTarget(exitX, cell); Storyboard.SetTargetProperty(exitX, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)")); sb.Children.Add(exitX);
                            break;

                        case TransitionType.BlindsHorizontalFlip:
                            // Scaling about the cell's centre makes it fold toward its middle line
                            // rather than toward its top or left edge.
                            cell.RenderTransformOrigin = new Point(0.5, 0.5);
                            cell.RenderTransform = new ScaleTransform();
                            var flipH = new DoubleAnimation(1.0, 0.0, slideDuration) { BeginTime = cellBeginTime };
                            Storyboard.SetTarget(flipH, cell);
                            Storyboard.SetTargetProperty(flipH, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));
                            sb.Children.Add(flipH);
                            break;

                        case TransitionType.BlindsVerticalFlip:
                            cell.RenderTransformOrigin = new Point(0.5, 0.5);
                            cell.RenderTransform = new ScaleTransform();
                            var flipV = new DoubleAnimation(1.0, 0.0, slideDuration) { BeginTime = cellBeginTime };
                            Storyboard.SetTarget(flipV, cell);
                            Storyboard.SetTargetProperty(flipV, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));
                            sb.Children.Add(flipV);
                            break;
                        
                        case TransitionType.CheckerboardRandom:
                        case TransitionType.CheckerboardSequential:
                            // Checkerboard cells fade from fully visible to invisible.
                            var fadeOut = new DoubleAnimation(1.0, 0.0, slideDuration) { BeginTime = cellBeginTime };
                            Storyboard.SetTarget(fadeOut, cell);
                            Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));
                            sb.Children.Add(fadeOut);
                            break;
                    }
                    
                    // Flipping and checkerboard cells also get a fade to 0 on the same schedule;
                    // slide types rely on movement alone.
                    if(type == TransitionType.BlindsHorizontalFlip || type == TransitionType.BlindsVerticalFlip || type == TransitionType.CheckerboardRandom || type == TransitionType.CheckerboardSequential)
                    {
                        var fadeCellOut = new DoubleAnimation(0.0, slideDuration) { BeginTime = cellBeginTime };
                        Storyboard.SetTarget(fadeCellOut, cell);
                        Storyboard.SetTargetProperty(fadeCellOut, new PropertyPath(UIElement.OpacityProperty));
                        sb.Children.Add(fadeCellOut);
                    }
                }
            }
            
            if (isReplacement)
            {
                // In replacement mode the cells now show the old picture, so the image itself is
                // hidden; for slide-in it is left to its fade.
                host.CurrentImage.Opacity = 0;
            }
            
            return container;
        }

        /// <summary>
        /// Returns the size of a bitmap fitted inside the host at its aspect ratio, or (0, 0) when
        /// any input is not positive. A host wider in ratio than the bitmap is filled by height:
        /// 1600x900 (1.78) with 800x600 (1.33) gives (900 x 1.33, 900) = (1200, 900); otherwise it
        /// is filled by width.
        /// </summary>
        private (double width, double height) CalculateTargetDimensions(double hostWidth, double hostHeight, double bmpWidth, double bmpHeight)
        {
            if (hostWidth <= 0 || hostHeight <= 0 || bmpWidth <= 0 || bmpHeight <= 0) 
                return (0, 0);

            double hostRatio = hostWidth / hostHeight;
            double bmpRatio = bmpWidth / bmpHeight;
            if (hostRatio > bmpRatio)
            {
                return (hostHeight * bmpRatio, hostHeight);
            }
            else
            {
                return (hostWidth, hostWidth / bmpRatio);
            }
        }
    }
}
