/*
 * Opens a circular iris from the host's centre to reveal the next bitmap while the current image
 * fades out. NextImage is clipped by a circle whose scale grows from 0 to 1, and at scale 1 the
 * circle reaches every corner. Unlike the other effects, it starts the storyboard itself when the
 * host is a FrameworkElement. Since HandlesCompletion is true, its Completed handler moves the
 * bitmap to CurrentImage, removes the clip, resets both transforms and completes tcs.
 */
using SlideImageShow.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SlideImageShow.Services.Transitions.Effekte
{
    public class IrisEffect : ITransitionEffect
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

            host.NextImage.Source = newBmp;
            host.NextImage.Opacity = 1;

            var w = host.ActualWidth;
            var h = host.ActualHeight;
            var center = new Point(w / 2, h / 2);
            // Half the diagonal, which is the distance from the centre to a corner; for 800x600
            // that is sqrt(400² + 300²) = 500.
            var maxRadius = System.Math.Sqrt(System.Math.Pow(w / 2, 2) + System.Math.Pow(h / 2, 2));
            var geom = new EllipseGeometry
            {
                Center = center,
                RadiusX = maxRadius,
                RadiusY = maxRadius
            };
            // Scaling around the centre keeps the circle centred as it grows. Starting at scale 0
            // hides NextImage completely even though its opacity is 1.
            var st = new ScaleTransform
            {
                ScaleX = 0,
                ScaleY = 0,
                CenterX = center.X,
                CenterY = center.Y
            };
            geom.Transform = st;
            host.NextImage.Clip = geom;

            var animX = new DoubleAnimation(0, 1, duration) { BeginTime = beginTime };
            var animY = new DoubleAnimation(0, 1, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(animX, st);
            Storyboard.SetTargetProperty(animX,
                new PropertyPath(ScaleTransform.ScaleXProperty));
            sb.Children.Add(animX);

            Storyboard.SetTarget(animY, st);
            Storyboard.SetTargetProperty(animY,
                new PropertyPath(ScaleTransform.ScaleYProperty));
            sb.Children.Add(animY);

            var curFade = new DoubleAnimation(0, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(curFade, host.CurrentImage);
            Storyboard.SetTargetProperty(curFade,
                new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(curFade);

            // Subscribed before Begin so the handler is in place when the storyboard completes.
            sb.Completed += (s, e) =>
            {
                if (token.IsCancellationRequested)
                    return;
                host.CurrentImage.Source = newBmp;
                host.CurrentImage.Opacity = 1;
                host.NextImage.Source = null;
                host.NextImage.Opacity = 0;
                host.NextImage.Clip = null;
                host.CurrentImage.RenderTransform = new TranslateTransform();
                host.NextImage.RenderTransform = new TranslateTransform();
                tcs.TrySetResult(true);
            };

            // The second argument makes the storyboard controllable, so it can later be paused,
            // stopped or removed through fe.
            if (host is FrameworkElement fe)
                sb.Begin(fe, true);

            return null;
        }
    }
}
