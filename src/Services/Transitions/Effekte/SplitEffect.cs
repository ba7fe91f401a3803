/*
 * Builds a split transition in which a picture is cut into two halves or four quadrants that slide
 * toward or away from each other. Apply picks the bitmap and the variant, and each variant crops
 * either the incoming bitmap (inward) or the image currently shown (outward). The pieces go into a
 * Grid sized by CalculateTargetDimensions and added to the host, and their animations go into the
 * caller's storyboard. Inward variants fade the current image out while the pieces close in;
 * outward variants fade the next image in while the pieces of the old one move apart and fade.
 */
using SlideImageShow.Models;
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


namespace SlideImageShow.Services.Transitions.Effekte

{


    public class SplitEffect : ITransitionEffect
    {
        /// <summary>
        /// Returns false; the only place this class sets the completion source itself is the early
        /// exit in Apply.
        /// </summary>
        public bool HandlesCompletion => false;

        /// <summary>
        /// Only the first bitmap in the list is used; quadrant types go to ApplyQuadrantSplit and
        /// every other type goes to the two-way split.
        /// </summary>
        public UIElement? Apply(Storyboard sb, TransitionType type, ITransitionHost host, List<BitmapSource> bmps, TimeSpan duration, TimeSpan beginTime, AppSettings settings, TaskCompletionSource<bool> tcs, CancellationToken token)
        {
            BitmapSource? bmp = bmps.FirstOrDefault();
            // Outward variants split the image already on screen, so they can still run when no
            // new bitmap was supplied.
            bool isOutward = type == TransitionType.SplitHorizontalOutward || type == TransitionType.SplitVerticalOutward || type == TransitionType.SplitQuadrantOutward;
            if (bmp == null && !isOutward)
            {
                // Nothing can be split here, so the completion source is set at once and no
                // element is added.
                tcs.TrySetResult(true);
                return null;
            }

            if (type == TransitionType.SplitQuadrantInward || type == TransitionType.SplitQuadrantOutward)
            {
                return ApplyQuadrantSplit(sb, type, host, bmp, duration, beginTime);
            }

            return ApplyTwoWaySplit(sb, type, host, bmp, duration, beginTime);
        }

        // Hilfsmethode zur Berechnung der korrekten Bildabmessungen für "Uniform" Darstellung
        private (double width, double height) CalculateTargetDimensions(double hostWidth, double hostHeight, double bmpWidth, double bmpHeight)
        {
            // A zero or negative size anywhere yields a 0×0 result, which leaves the split grid
            // with no visible area.
            if (hostWidth <= 0 || hostHeight <= 0 || bmpWidth <= 0 || bmpHeight <= 0) return (0, 0);

            double hostRatio = hostWidth / hostHeight;
            double bmpRatio = bmpWidth / bmpHeight;
            // Example: a 1920×1080 host (ratio about 1.78) and a 1000×1000 bitmap (ratio 1) take
            // this branch and give 1080×1080, while a 4000×1000 bitmap (ratio 4) goes to the else
            // branch and gives 1920×480.
            if (hostRatio > bmpRatio)
            {
                // Host ist breiter als das Bild, also passt die Höhe genau. Breite wird berechnet.
                return (hostHeight * bmpRatio, hostHeight);
            }
            else
            {
                // Host ist höher oder gleich breit, also passt die Breite genau. Höhe wird berechnet.
                return (hostWidth, hostWidth / bmpRatio);
            }
        }

        /// <summary>
        /// Splits along one axis: horizontal types cut the picture into left and right halves,
        /// vertical types into top and bottom halves. Returns null, adding nothing to the host,
        /// when the source is missing, smaller than 2×2 pixels, or cannot be cropped.
        /// </summary>
        private UIElement? ApplyTwoWaySplit(Storyboard sb, TransitionType type, ITransitionHost host, BitmapSource? bmp, TimeSpan duration, TimeSpan beginTime)
        {
            bool isOutward = type == TransitionType.SplitHorizontalOutward || type == TransitionType.SplitVerticalOutward;
            bool isHorizontal = type == TransitionType.SplitHorizontalInward || type == TransitionType.SplitHorizontalOutward;
            // Outward splits the current picture apart to uncover the new one; inward assembles
            // the new bitmap from its halves.
            BitmapSource? sourceForSplit = isOutward ? host.CurrentImage.Source as BitmapSource : bmp;
            // At least 2 pixels per side keeps each cropped half at least 1 pixel wide or tall.
            if (sourceForSplit == null || sourceForSplit.PixelWidth < 2 || sourceForSplit.PixelHeight < 2) return null;

            if (isOutward)
            {
                // When there is no new bitmap, nothing is faded in behind the halves that move
                // apart.
                if (bmp != null)
                {
                    host.NextImage.Source = bmp;
                    host.NextImage.Opacity = 0;
                    var fadeInNext = new DoubleAnimation(1, duration) { BeginTime = beginTime };
                    Storyboard.SetTarget(fadeInNext, host.NextImage);
                    Storyboard.SetTargetProperty(fadeInNext, new PropertyPath(UIElement.OpacityProperty));
                    sb.Children.Add(fadeInNext);
                }
            }
            else
            {
                // While the halves of the new picture slide in, the old picture fades underneath
                // them.
                var fadeOutCurrent = new DoubleAnimation(0, duration) { BeginTime = beginTime };
                Storyboard.SetTarget(fadeOutCurrent, host.CurrentImage);
                Storyboard.SetTargetProperty(fadeOutCurrent, new PropertyPath(UIElement.OpacityProperty));
                sb.Children.Add(fadeOutCurrent);
            }


            // Grid-Größe explizit setzen
            Grid splitGrid = new ();
            // Sizing the grid to the uniform fit of the split source makes the two cells together
            // cover exactly the area where the whole picture would be drawn.
            var (width, height) = CalculateTargetDimensions(host.ActualWidth, host.ActualHeight, sourceForSplit.PixelWidth, sourceForSplit.PixelHeight);
            splitGrid.Width = width;
            splitGrid.Height = height;

            // UniformToFill fills each half-size cell, and because the cell has roughly the crop's
            // aspect ratio, little is cut off.
            Image image1 = new () { Stretch = Stretch.UniformToFill };
            Image image2 = new () { Stretch = Stretch.UniformToFill };

            try
            {
                if (isHorizontal) // Vertikale Trennlinie
                {
                    // For an odd width such as 5 pixels, splitPoint is 2, so the left crop is 2
                    // pixels and the right crop takes the remaining 3.
                    int splitPoint = sourceForSplit.PixelWidth / 2;
                    image1.Source = new CroppedBitmap(sourceForSplit, new Int32Rect(0, 0, splitPoint, sourceForSplit.PixelHeight));
                    image2.Source = new CroppedBitmap(sourceForSplit, new Int32Rect(splitPoint, 0, sourceForSplit.PixelWidth - splitPoint, sourceForSplit.PixelHeight));
                    splitGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    splitGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    Grid.SetColumn(image1, 0);
                    Grid.SetColumn(image2, 1);
                }
                else // Horizontale Trennlinie
                {
                    int splitPoint = sourceForSplit.PixelHeight / 2;
                    image1.Source = new CroppedBitmap(sourceForSplit, new Int32Rect(0, 0, sourceForSplit.PixelWidth, splitPoint));
                    image2.Source = new CroppedBitmap(sourceForSplit, new Int32Rect(0, splitPoint, sourceForSplit.PixelWidth, sourceForSplit.PixelHeight - splitPoint));
                    splitGrid.RowDefinitions.Add(new RowDefinition());
                    splitGrid.RowDefinitions.Add(new RowDefinition());
                    Grid.SetRow(image1, 0);
                    Grid.SetRow(image2, 1);
                }
            }
            catch
            {
                // A crop failure returns null before anything is added to the host.
                return null;
            }
            splitGrid.Children.Add(image1);
            splitGrid.Children.Add(image2);
            // The grid is added to the host before it is returned, so the storyboard's targets are
            // in the visual tree.
            host.AddVisualChild(splitGrid);

            // Zielwerte für die Animation basieren auf der berechneten Größe
            double startPos1 = isOutward ? 0 : (isHorizontal ? -splitGrid.Width / 2 : -splitGrid.Height / 2);
            // Each half moves by half the grid's width or height. Example: on a 1080-wide grid,
            // outward moves image1 from 0 to -540 and image2 from 0 to 540, and inward runs those
            // offsets back to 0.
            double endPos1 = isOutward ? (isHorizontal ? -splitGrid.Width / 2 : -splitGrid.Height / 2) : 0;
            double startPos2 = isOutward ? 0 : (isHorizontal ? splitGrid.Width / 2 : splitGrid.Height / 2);
            double endPos2 = isOutward ? (isHorizontal ? splitGrid.Width / 2 : splitGrid.Height / 2) : 0;

            // The start offset is applied along the animated axis only; the other axis stays 0.
            image1.RenderTransform = new TranslateTransform(isHorizontal ? startPos1 : 0, isHorizontal ? 0 : startPos1);
            image2.RenderTransform = new TranslateTransform(isHorizontal ? startPos2 : 0, isHorizontal ? 0 : startPos2);

            var path = isHorizontal
            ? new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)")
            : new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)");

            var anim1 = new DoubleAnimation(endPos1, duration) { BeginTime = beginTime };
            var anim2 = new DoubleAnimation(endPos2, duration) { BeginTime = beginTime };

            Storyboard.SetTarget(anim1, image1); Storyboard.SetTarget(anim2, image2);
            Storyboard.SetTargetProperty(anim1, path); Storyboard.SetTargetProperty(anim2, path);
            sb.Children.Add(anim1); sb.Children.Add(anim2);

            if (isOutward)
            {
                // On the way out, the halves also fade so they are gone when they reach their end
                // offsets.
                DoubleAnimation hideSplit = new DoubleAnimation(0, duration) { BeginTime = beginTime };
                Storyboard.SetTarget(hideSplit, splitGrid);
                Storyboard.SetTargetProperty(hideSplit, new PropertyPath(UIElement.OpacityProperty));
                sb.Children.Add(hideSplit);

                // Hidden at once because the grid now shows the same picture in two pieces;
                // otherwise the whole old picture would still show through the gap between them.
                host.CurrentImage.Opacity = 0;
            }

            return splitGrid;
        }

        /// <summary>
        /// Same flow as the two-way split, but the source is cut into four quadrants that move
        /// diagonally along both axes, with the same null returns for a missing or too-small
        /// source.
        /// </summary>
        private UIElement? ApplyQuadrantSplit(Storyboard sb, TransitionType type, ITransitionHost host, BitmapSource? bmp, TimeSpan duration, TimeSpan beginTime)
        {
            bool isOutward = type == TransitionType.SplitQuadrantOutward;
            BitmapSource? sourceForSplit = isOutward ? host.CurrentImage.Source as BitmapSource : bmp;
            if (sourceForSplit == null || sourceForSplit.PixelWidth < 2 || sourceForSplit.PixelHeight < 2) return null;

            if (isOutward)
            {
                if (bmp != null)
                {
                    host.NextImage.Source = bmp;
                    host.NextImage.Opacity = 0;
                    var fadeInNext = new DoubleAnimation(1, duration) { BeginTime = beginTime };
                    Storyboard.SetTarget(fadeInNext, host.NextImage);
                    Storyboard.SetTargetProperty(fadeInNext, new PropertyPath(UIElement.OpacityProperty));
                    sb.Children.Add(fadeInNext);
                }
            }
            else
            {
                var fadeOutCurrent = new DoubleAnimation(0, duration) { BeginTime = beginTime };
                Storyboard.SetTarget(fadeOutCurrent, host.CurrentImage);
                Storyboard.SetTargetProperty(fadeOutCurrent, new PropertyPath(UIElement.OpacityProperty));
                sb.Children.Add(fadeOutCurrent);
            }

            // Grid-Größe explizit setzen
            Grid quadrantGrid = new ();
            var (width, height) = CalculateTargetDimensions(host.ActualWidth, host.ActualHeight, sourceForSplit.PixelWidth, sourceForSplit.PixelHeight);
            quadrantGrid.Width = width;
            quadrantGrid.Height = height;

            quadrantGrid.RowDefinitions.Add(new RowDefinition());
            quadrantGrid.RowDefinitions.Add(new RowDefinition());
            quadrantGrid.ColumnDefinitions.Add(new ColumnDefinition());
            quadrantGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Example for odd sizes: a 5×3 source gives halfW 2 and halfH 1, so the crop widths
            // are 2 and 3 and the crop heights are 1 and 2, and the four rectangles cover every
            // pixel once.
            Image[] images = new Image[4];
            int halfW = sourceForSplit.PixelWidth / 2;
            int halfH = sourceForSplit.PixelHeight / 2;

            Int32Rect[] rects =
            [
                new Int32Rect(0, 0, halfW, halfH),
    new Int32Rect(halfW, 0, sourceForSplit.PixelWidth - halfW, halfH),
    new Int32Rect(0, halfH, halfW, sourceForSplit.PixelHeight - halfH),
    new Int32Rect(halfW, halfH, sourceForSplit.PixelWidth - halfW, sourceForSplit.PixelHeight - halfH),
            ];

            // Each quadrant's offset is half the grid in both axes, pointing toward its own
            // corner. Index 0 is top-left, 1 top-right, 2 bottom-left and 3 bottom-right, matching
            // the crop rectangles.
            double halfGridW = quadrantGrid.Width / 2;
            double halfGridH = quadrantGrid.Height / 2;

            // Startzustände relativ zum Zentrum des Grids
            (double x, double y)[] startPositions =
            [
                (-halfGridW, -halfGridH),
    ( halfGridW, -halfGridH),
    (-halfGridW,  halfGridH),
    ( halfGridW,  halfGridH)
            ];

            // Row i/2 and column i%2 place index 0 at (0,0), 1 at (0,1), 2 at (1,0) and 3 at
            // (1,1), so every piece sits in the cell that matches its crop.
            for (int i = 0; i < 4; i++)
            {
                images[i] = new Image
                {
                    Source = new CroppedBitmap(sourceForSplit, rects[i]),
                    Stretch = Stretch.UniformToFill // Füllt das ZIEL-Rechteck
                };
                Grid.SetRow(images[i], i / 2);
                Grid.SetColumn(images[i], i % 2);
                quadrantGrid.Children.Add(images[i]);

                // Setzt die Anfangsposition basierend auf der Animationsrichtung
                double startX = isOutward ? 0 : startPositions[i].x;
                // Outward starts at rest and ends at the corner offset; inward is the reverse,
                // ending with the quadrants joined at 0.
                double endX = isOutward ? startPositions[i].x : 0;
                double startY = isOutward ? 0 : startPositions[i].y;
                double endY = isOutward ? startPositions[i].y : 0;

                images[i].RenderTransform = new TranslateTransform(startX, startY);

                // Animation der Position von Start nach Ziel
                var animX = new DoubleAnimation(endX, duration) { BeginTime = beginTime };
                var animY = new DoubleAnimation(endY, duration) { BeginTime = beginTime };

                Storyboard.SetTarget(animX, images[i]);
                Storyboard.SetTargetProperty(animX, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
                Storyboard.SetTarget(animY, images[i]);
                Storyboard.SetTargetProperty(animY, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

                sb.Children.Add(animX);
                sb.Children.Add(animY);
            }
            // Unlike the two-way split, cropping here is not wrapped in a try block, so a crop
            // exception leaves the method instead of returning null.
            host.AddVisualChild(quadrantGrid);

            if (isOutward)
            {
                DoubleAnimation hideSplit = new DoubleAnimation(0, duration) { BeginTime = beginTime };
                Storyboard.SetTarget(hideSplit, quadrantGrid);
                Storyboard.SetTargetProperty(hideSplit, new PropertyPath(UIElement.OpacityProperty));
                sb.Children.Add(hideSplit);

                // The old picture is now drawn by the four quadrants, so the original image is
                // hidden at once.
                host.CurrentImage.Opacity = 0;
            }

            return quadrantGrid;
        }
    }
}
