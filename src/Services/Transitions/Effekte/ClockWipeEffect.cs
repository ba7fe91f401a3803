/*
 * Reveals the new picture with a wedge that sweeps clockwise from twelve o'clock, redrawn on a
 * dispatcher timer rather than by a storyboard animation, while the storyboard fades the old
 * picture out. Apply checks the bitmap and starts the asynchronous part without awaiting it. That
 * part starts the storyboard itself, waits for beginTime, then lets the timer grow the wedge until
 * the duration has passed. The timer's final tick swaps the new bitmap into the current image,
 * clears the overlay and completes the task; cancellation completes it as cancelled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SlideImageShow.Models;
using System;

namespace SlideImageShow.Services.Transitions.Effekte
{
    public class ClockWipeEffect : ITransitionEffect
    {
        /// <summary>
        /// True because this effect resolves tcs itself, on the timer's last tick or on
        /// cancellation.
        /// </summary>
        public bool HandlesCompletion => true;

        public UIElement Apply(Storyboard sb, TransitionType type, ITransitionHost host, List<BitmapSource> bmps, TimeSpan duration, TimeSpan beginTime, AppSettings settings, TaskCompletionSource<bool> tcs, CancellationToken token)
        {
            var newBmp = bmps.FirstOrDefault();
            if (newBmp == null)
            {
                tcs.TrySetResult(true);
                return null;
            }

            // Started without awaiting so Apply returns at once; no extra element is created,
            // hence null.
            _ = ApplyAsync(sb, host, newBmp, duration, beginTime, tcs, token);
            return null;
        }

        private async Task ApplyAsync(Storyboard sb, ITransitionHost host, BitmapSource newBmp, TimeSpan duration, TimeSpan beginTime, TaskCompletionSource<bool> tcs, CancellationToken token)
        {
            host.NextImage.Source = newBmp;
            host.NextImage.Opacity = 1;

            double w = host.ActualWidth;
            double h = host.ActualHeight;
            var center = new Point(w / 2, h / 2);
            // Half the diagonal, so the circle reaches the host's corners: 1600x900 gives
            // sqrt(800^2 + 450^2), about 918.
            double radius = Math.Sqrt(Math.Pow(w / 2, 2) + Math.Pow(h / 2, 2));

            // The wedge runs centre to top, along the arc, and back to centre. The arc first ends
            // where it starts, so the clip is empty and the new image begins hidden.
            var figure = new PathFigure { StartPoint = center };
            var arcSegment = new ArcSegment { Point = new Point(center.X, center.Y - radius), Size = new Size(radius, radius), SweepDirection = SweepDirection.Clockwise };
            figure.Segments.Add(new LineSegment(new Point(center.X, center.Y - radius), false));
            figure.Segments.Add(arcSegment);
            figure.Segments.Add(new LineSegment(center, false));
            
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            host.NextImage.Clip = geometry;

            // About 60 ticks per second, raised on the dispatcher of the thread that creates the
            // timer, so the tick handler works on the same thread as the images.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            var startTime = DateTime.Now;
            timer.Tick += (s, e) =>
            {
                if (token.IsCancellationRequested)
                {
                    timer.Stop();
                    tcs.TrySetCanceled();
                    return;
                }
                var elapsed = DateTime.Now - startTime;
                if (elapsed >= duration)
                {
                    timer.Stop();
                    host.CurrentImage.Source = newBmp;
                    host.CurrentImage.BeginAnimation(UIElement.OpacityProperty, null); // Ausblendung des Storyboards entfernen, sonst überdeckt sie den lokalen Wert
                    host.CurrentImage.Opacity = 1;
                    host.NextImage.Source = null;
                    host.NextImage.Opacity = 0;
                    host.NextImage.Clip = null;
                    tcs.TrySetResult(true);
                    return;
                }
                double progress = elapsed.TotalMilliseconds / duration.TotalMilliseconds;
                double angle = 360 * progress;
                // Subtracting 90 degrees puts progress 0 at the top; with y growing downward,
                // progress 0.25 gives 0 radians and the point (centre.X + radius, centre.Y), three
                // o'clock.
                double angleInRadians = (angle - 90) * (Math.PI / 180);
                double x = center.X + radius * Math.Cos(angleInRadians);
                double y = center.Y + radius * Math.Sin(angleInRadians);

                arcSegment.Point = new Point(x, y);
                // Past half a turn the arc must take the long way round, or it would cut back
                // across the circle.
                arcSegment.IsLargeArc = angle > 180;
            };

            var fadeOut = new DoubleAnimation(0, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(fadeOut, host.CurrentImage);
            Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(fadeOut);
            
            var fe = host as FrameworkElement;
            // With a host that is not a FrameworkElement the storyboard is not started here.
            if (fe != null) sb.Begin(fe, true);

            try
            {
                if (beginTime > TimeSpan.Zero)
                {
                    await Task.Delay(beginTime, token);
                }

                if (!tcs.Task.IsCompleted && !token.IsCancellationRequested) 
                {
                    // Timing restarts after the delay so the sweep lines up with the fade, which
                    // has the same beginTime and duration.
                    startTime = DateTime.Now;
                    timer.Start();
                }
            }
            catch (TaskCanceledException) 
            {
                // Cancellation during the delay lands here, before the timer was started.
                tcs.TrySetCanceled();
            }
        }
    }
}
