/*
 * Runs a two-phase fade through an overlay. In the first half of duration the current image fades
 * out while a full-size rectangle fades in; in the second half the next image fades in while the
 * rectangle fades out. The rectangle is filled with a VisualBrush of the stage root when the host
 * is a SlideStage with a StageRoot, and with black otherwise. HandlesCompletion is true because
 * the Completed handler registered here removes the overlay, moves the new bitmap into
 * CurrentImage, resets NextImage and completes tcs. The storyboard is not started here.
 */
using SlideImageShow.Models;
using SlideImageShow.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace SlideImageShow.Services.Transitions.Effekte
{
    public class FadeToBackgroundEffect : ITransitionEffect
    {
        public bool HandlesCompletion => true;

        public UIElement Apply(Storyboard sb, TransitionType type,
            ITransitionHost host, List<BitmapSource> bmps,
            TimeSpan duration, TimeSpan beginTime, AppSettings settings,
            TaskCompletionSource<bool> tcs, CancellationToken token)
        {
            var newBmp = bmps.FirstOrDefault();
            if (newBmp == null)
            {
                tcs.TrySetResult(true);
                return null;
            }

            // Each phase lasts half the duration. For 1000 ms, phase one runs from beginTime to
            // beginTime + 500 ms and phase two from there to beginTime + 1000 ms.
            var half = TimeSpan.FromMilliseconds(duration.TotalMilliseconds / 2);

            // Background overlay
            var backgroundOverlay = new Rectangle
            {
                Width = host.ActualWidth,
                Height = host.ActualHeight,
                Opacity = 0
            };
            if (host is SlideStage stage && stage.StageRoot != null)
            {
                // Stretch.None draws the stage root at its own size rather than scaling it to fit
                // the rectangle.
                var brush = new VisualBrush(stage.StageRoot)
                {
                    Stretch = Stretch.None
                };
                backgroundOverlay.Fill = brush;
            }
            else
            {
                backgroundOverlay.Fill = Brushes.Black;
            }

            // The overlay is attached before any animation targets it, and it is also returned to
            // the caller.
            host.AddVisualChild(backgroundOverlay);

            host.NextImage.Source = newBmp;
            host.NextImage.Opacity = 0;

            var fadeOutCurrent = new DoubleAnimation(0, half) { BeginTime = beginTime };
            Storyboard.SetTarget(fadeOutCurrent, host.CurrentImage);
            Storyboard.SetTargetProperty(fadeOutCurrent,
                new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(fadeOutCurrent);

            var fadeInOverlay = new DoubleAnimation(1, half) { BeginTime = beginTime };
            Storyboard.SetTarget(fadeInOverlay, backgroundOverlay);
            Storyboard.SetTargetProperty(fadeInOverlay,
                new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(fadeInOverlay);

            var fadeInNext = new DoubleAnimation(1, half) { BeginTime = beginTime + half };
            Storyboard.SetTarget(fadeInNext, host.NextImage);
            Storyboard.SetTargetProperty(fadeInNext,
                new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(fadeInNext);

            var fadeOutOverlay = new DoubleAnimation(0, half) { BeginTime = beginTime + half };
            Storyboard.SetTarget(fadeOutOverlay, backgroundOverlay);
            Storyboard.SetTargetProperty(fadeOutOverlay,
                new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(fadeOutOverlay);

            sb.Completed += (s, e) =>
            {
                // When cancellation was requested, the handler returns at once and leaves the
                // overlay, both images and tcs as they are.
                if (token.IsCancellationRequested)
                    return;
                host.RemoveVisualChild(backgroundOverlay);
                host.CurrentImage.Source = newBmp;
                host.CurrentImage.Opacity = 1;
                host.NextImage.Source = null;
                host.NextImage.Opacity = 0;
                tcs.TrySetResult(true);
            };

            return backgroundOverlay;
        }
    }
}
