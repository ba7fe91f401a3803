/*
 * Splits the picture now on screen into a left and a right half and slides them apart horizontally
 * while they fade, uncovering the new picture placed at full opacity beneath them. Apply writes
 * its animations into the storyboard it is given, adds the halves' container to the host and
 * returns it. It completes the task only when there is nothing to animate. When the current image
 * is not a usable bitmap, it falls back to a plain fade of that image.
 */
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
    public class BarnDoorEffect : ITransitionEffect
    {
        /// <summary>
        /// Reports false; on the animated paths Apply leaves tcs unresolved.
        /// </summary>
        public bool HandlesCompletion => false;

        public UIElement Apply(Storyboard sb, TransitionType type, ITransitionHost host, List<BitmapSource> bmps, System.TimeSpan duration, System.TimeSpan beginTime, AppSettings settings, TaskCompletionSource<bool> tcs, CancellationToken token)
        {
            var newBmp = bmps.FirstOrDefault();
            // Without a new bitmap or a current picture there is nothing to reveal or split, so
            // the transition is marked finished at once.
            if (newBmp == null || host.CurrentImage.Source == null)
            {
                tcs.TrySetResult(true);
                return null;
            }

            host.NextImage.Source = newBmp;
            host.NextImage.Opacity = 1;

            var currentBmp = host.CurrentImage.Source as BitmapSource;
            // A source that is not a BitmapSource cannot be cropped, and one narrower than 2
            // pixels would give an empty left half, so the current image just fades out instead.
            if (currentBmp == null || currentBmp.PixelWidth < 2)
            {
                var fadeOut = new DoubleAnimation(0, duration) { BeginTime = beginTime };
                Storyboard.SetTarget(fadeOut, host.CurrentImage);
                Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));
                sb.Children.Add(fadeOut);
                return null;
            }

            // Fits the picture inside the host while keeping its aspect ratio; e.g. host 1600x900
            // and bitmap 800x600 give min(2, 1.5) = 1.5, a 1200x900 container.
            double scale = System.Math.Min(host.ActualWidth / currentBmp.PixelWidth, host.ActualHeight / currentBmp.PixelHeight); // Größe wie das Bild bei "Uniform"
            var container = new Grid { Width = currentBmp.PixelWidth * scale, Height = currentBmp.PixelHeight * scale };
            var leftImage = new Image { Stretch = Stretch.Fill };
            var rightImage = new Image { Stretch = Stretch.Fill };

            // Integer halving puts the odd pixel on the right: 801 pixels wide gives 400 left and
            // 401 right, and each half is stretched to fill one of two equal columns.
            int half = currentBmp.PixelWidth / 2;
            leftImage.Source = new CroppedBitmap(currentBmp, new Int32Rect(0, 0, half, currentBmp.PixelHeight));
            rightImage.Source = new CroppedBitmap(currentBmp, new Int32Rect(half, 0, currentBmp.PixelWidth - half, currentBmp.PixelHeight));
            
            container.ColumnDefinitions.Add(new ColumnDefinition());
            container.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(leftImage, 0);
            Grid.SetColumn(rightImage, 1);
            container.Children.Add(leftImage);
            container.Children.Add(rightImage);

            host.AddVisualChild(container);
            leftImage.RenderTransform = new TranslateTransform();
            rightImage.RenderTransform = new TranslateTransform();

            // Both halves start at offset 0 and move half the host width in opposite directions,
            // over the same window as the container's fade.
            var animLeft = new DoubleAnimation(0, -host.ActualWidth / 2, duration) { BeginTime = beginTime };
            var animRight = new DoubleAnimation(0, host.ActualWidth / 2, duration) { BeginTime = beginTime };

            Storyboard.SetTarget(animLeft, leftImage);
            Storyboard.SetTarget(animRight, rightImage);
            Storyboard.SetTargetProperty(animLeft, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
            Storyboard.SetTargetProperty(animRight, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
            sb.Children.Add(animLeft);
            sb.Children.Add(animRight);

            var fadeContainer = new DoubleAnimation(0, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(fadeContainer, container);
            Storyboard.SetTargetProperty(fadeContainer, new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(fadeContainer);

            // The halves now show the old picture, so the current image is hidden right away and
            // does not show behind them as they part.
            host.CurrentImage.Opacity = 0;
            return container;
        }
    }
}
