/*
 * Fades through black. During the first half of duration the current image fades to opacity 0
 * while a black Border over the host fades in; during the second half the next image fades in
 * while the Border fades out. Because HandlesCompletion is true, the Completed handler added here
 * removes the Border, makes the new bitmap the current image, clears NextImage and completes tcs.
 * The storyboard is only filled here, not started.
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
    public class FadeToColorEffect : ITransitionEffect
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

            // For a duration of 2 s, half is 1 s: the first pair of animations runs from 0 to 1 s
            // after beginTime and the second pair from 1 to 2 s.
            var half = TimeSpan.FromMilliseconds(duration.TotalMilliseconds / 2);

            // Sized from ActualWidth and ActualHeight at the moment Apply runs, so a resize during
            // the fade does not change the Border's size.
            var colorOverlay = new Border
            {
                Background = Brushes.Black,
                Opacity = 0,
                Width = host.ActualWidth,
                Height = host.ActualHeight
            };
            host.AddVisualChild(colorOverlay);

            host.NextImage.Source = newBmp;
            host.NextImage.Opacity = 0;

            var fadeOut = new DoubleAnimation(0, half) { BeginTime = beginTime };
            Storyboard.SetTarget(fadeOut, host.CurrentImage);
            Storyboard.SetTargetProperty(fadeOut,
                new PropertyPath(UIElement.OpacityProperty));

            var fadeInOverlay = new DoubleAnimation(1, half) { BeginTime = beginTime };
            Storyboard.SetTarget(fadeInOverlay, colorOverlay);
            Storyboard.SetTargetProperty(fadeInOverlay,
                new PropertyPath(UIElement.OpacityProperty));

            sb.Children.Add(fadeOut);
            sb.Children.Add(fadeInOverlay);

            var fadeInNext = new DoubleAnimation(1, half) { BeginTime = beginTime + half };
            Storyboard.SetTarget(fadeInNext, host.NextImage);
            Storyboard.SetTargetProperty(fadeInNext,
                new PropertyPath(UIElement.OpacityProperty));

            var fadeOutOverlay = new DoubleAnimation(0, half) { BeginTime = beginTime + half };
            Storyboard.SetTarget(fadeOutOverlay, colorOverlay);
            Storyboard.SetTargetProperty(fadeOutOverlay,
                new PropertyPath(UIElement.OpacityProperty));

            sb.Children.Add(fadeInNext);
            sb.Children.Add(fadeOutOverlay);

            // A cancelled run skips this cleanup, so the Border stays attached and this handler
            // does not complete tcs.
            sb.Completed += (s, e) =>
            {
                if (token.IsCancellationRequested)
                    return;
                host.RemoveVisualChild(colorOverlay);
                host.CurrentImage.Source = newBmp;
                host.CurrentImage.Opacity = 1;
                host.NextImage.Source = null;
                host.NextImage.Opacity = 0;
                tcs.TrySetResult(true);
            };

            return colorOverlay;
        }
    }
}
